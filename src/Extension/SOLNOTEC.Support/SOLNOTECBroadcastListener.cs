/*
 * Receives UDP datagrams on one port from any IPv4 interface and passes each one, decoded as
 * ASCII, to callbacks on a dedicated background thread. Start binds the socket and launches the
 * thread. Stop clears the running flag, closes the socket to release the blocked Receive, and
 * waits briefly for the thread to end. The socket field is shared between these calls under
 * broadcastSync, and isRunning is volatile so the receive thread sees changes made by Stop.
 * Callbacks run on the receive thread, and errors go to onException instead of being thrown.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SOLNOTEC.Support {
   public class SOLNOTECBroadcastListener : IDisposable {

      private int broadcastPort;
      private UdpClient broadcastSock;
      private Thread receiveThread;
      private volatile bool isRunning;

      readonly object broadcastSync = new object();

      public Action<string> onMessageReceived;
      public Action<IPEndPoint, string> onMessageReceivedFrom;
      public Action<string> onConsole;
      public Action<string, Exception> onException;

      public bool IsRunning {
         get { return isRunning; }
      }

      public SOLNOTECBroadcastListener(int port) {
         broadcastPort = port;
      }

      public void Dispose() {
         onConsole?.Invoke(Strings.Instance + Strings.Dispose + Strings.SOLNOTECBroadcastListener + Strings.dot);
         Stop();
      }

      public void Start() {

         // Declared outside the try so the catch block can close a socket whose setup or Bind
         // failed.
         UdpClient broadcastListen = null;
         try {
            // A second Start while running returns without doing anything.
            if (isRunning) {
               return;
            }

            onConsole?.Invoke(string.Format(Strings.Instance, broadcastPort));

            broadcastListen = new UdpClient(AddressFamily.InterNetwork);
            // Address reuse must be set before Bind so other sockets on this machine can bind the
            // same port alongside this one.
            broadcastListen.ExclusiveAddressUse = false;
            broadcastListen.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            broadcastListen.Client.Bind(new IPEndPoint(IPAddress.Any, broadcastPort));

            lock (broadcastSync) {
               broadcastSock = broadcastListen;
            }

            isRunning = true;

            // The lambda captures this socket instance, so the loop keeps using it after Stop
            // nulls the field; a background thread does not keep the process alive.
            receiveThread =
               new Thread(() => ReceiveLoop(broadcastListen)) {
                  IsBackground = true,
                  Name = string.Format(Strings.Instance, broadcastPort)
               };
            receiveThread.Start();

         } catch (Exception ex) {
            isRunning = false;
            lock (broadcastSync) {
               // Clears the field only if it still holds the socket from this failed attempt.
               if (broadcastSock == broadcastListen) {
                  broadcastSock = null;
               }
            }
            try {
               broadcastListen?.Close();
            } catch {
            }
            onException?.Invoke(Strings.Instance + Strings.Start + Strings.CPLLCUDP + Strings.Server + SOLNOTEC.Strings.Broadcast + Strings.period, ex);
         }
      }

      public void Stop() {
         try {
            // Returns early once stopped, so Dispose after Stop does nothing further.
            if (isRunning == false && broadcastSock == null) {
               return;
            }

            onConsole?.Invoke(Strings.Instance + Strings.Stop + Strings.CPLLCUDP + Strings.Server + SOLNOTEC.Strings.Broadcast + Strings.dot);

            // The flag is cleared before Close so that the receive thread, woken by the close,
            // exits without reporting an error.
            isRunning = false;

            UdpClient sock;
            lock (broadcastSync) {
               sock = broadcastSock;
               broadcastSock = null;
            }
            try {
               sock?.Close();
            } catch {
            }

            Thread thread = receiveThread;
            receiveThread = null;
            // Skips the join when Stop runs on the receive thread itself, for example from a
            // callback, because that thread would wait on itself; otherwise it waits at most 1500
            // ms and logs if the thread is still alive.
            if (thread != null && thread != Thread.CurrentThread && thread.IsAlive && thread.Join(1500) == false) {
               onConsole?.Invoke(Strings.Instance + Strings.Server + SOLNOTEC.Strings.Broadcast + Strings.will_exit);
            }

         } catch (Exception ex) {
            onException?.Invoke(Strings.Instance + Strings.Stop + Strings.CPLLCUDP + Strings.Server + SOLNOTEC.Strings.Broadcast + Strings.dot, ex);
         }
      }

      void ReceiveLoop(UdpClient sock) {
         onConsole?.Invoke(string.Format(Strings.Instance, broadcastPort));

         try {
            while (isRunning) {
               // Receive overwrites this endpoint with the sender's address and port.
               var remote = new IPEndPoint(IPAddress.Any, 0);
               byte[] datagram;
               try {
                  datagram = sock.Receive(ref remote);
               } catch (ObjectDisposedException) {
                  // A Close from Stop ends a pending Receive with either ObjectDisposedException
                  // or a SocketException.
                  break;
               } catch (SocketException ex) {
                  if (isRunning == false) {
                     break;
                  }
                  // ConnectionReset is skipped without being reported.
                  if (ex.SocketErrorCode == SocketError.ConnectionReset) {
                     continue;
                  }
                  onException?.Invoke(Strings.Instance + Strings.port + Strings.Receive, ex);
                  // Other socket errors are reported and retried after a 250 ms pause, so a
                  // persistent error does not spin the loop.
                  Thread.Sleep(250);
                  continue;
               }

               // Handler exceptions are caught for each datagram, so one failing callback does not
               // end the loop.
               try { 
                  string message = Encoding.ASCII.GetString(datagram);
                  onConsole?.Invoke(string.Format(Strings.Instance, message, remote));
                  onMessageReceived?.Invoke(message);
                  onMessageReceivedFrom?.Invoke(remote, message);
               } catch (Exception ex) {
                  onException?.Invoke(Strings.Instance + Strings.dispatch + SOLNOTEC.Strings.SOLNOTECBroadcast 
                     + Strings.required + SOLNOTEC.Strings.exception + Strings.dot, ex);
               }
            }
         } catch (Exception ex) {
            // Errors that happen during shutdown are not reported.
            if (isRunning) {
               onException?.Invoke(Strings.Instance + Strings.Receive + SOLNOTEC.Strings.Loop + Strings.exception + Strings.period, ex);
            }
         } finally {
            onConsole?.Invoke(string.Format(Strings.Instance, broadcastPort));
         }
      }
   }
}
