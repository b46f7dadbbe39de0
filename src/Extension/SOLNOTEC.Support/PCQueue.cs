using System;
using System.Collections.Concurrent;
using System.Threading;

namespace SOLNOTEC.Support {
   // Producer-consumer queue: items enqueued by any thread are handed to onDequeued, one at a time,
   // on the queue's own thread.
   public class PCQueue<T> : IDisposable {

      readonly BlockingCollection<T> queue;
      readonly Thread worker;
      readonly string queueName;

      public Action<T> onDequeued;
      public Action<string, Exception> onException;

      public PCQueue(string name, ThreadPriority priority, int capacity) {
         queueName = name;
         queue = new BlockingCollection<T>(capacity);
         worker = new Thread(consume) { IsBackground = true, Name = name, Priority = priority };
         worker.Start();
      }

      // false when the queue is full or disposed
      public bool TryEnqueue(T item) {
         try {
            return queue.TryAdd(item);
         } catch (InvalidOperationException) {
            return false;
         }
      }

      void consume() {
         foreach (T item in queue.GetConsumingEnumerable()) {
            try {
               onDequeued?.Invoke(item);
            } catch (Exception ex) {
               onException?.Invoke(Strings.Instance + Strings.PCQueue + queueName + Strings.SpaceSymbol + Strings.exception, ex);
            }
         }
      }

      // hands on what is queued, then stops the thread
      public void Dispose() {
         queue.CompleteAdding();
         if (worker != Thread.CurrentThread) {
            worker.Join();
         }
      }
   }
}
