/*
 * Keeps a ushort level between Min and Max and changes it three ways: by held raise/lower presses,
 * by a timed ramp to a target, or by direct updates. Each change is reported through onAnalog.
 * Every change happens under analogSync and bumps analogSequence. postAnalogChanges then reports
 * the newest value outside the lock, so listeners may skip intermediate values but end on the
 * latest. Timers capture pressGeneration when created; Stop, a new press or a new Ramp increments
 * it and disposes the timer, so stale callbacks do nothing. Static helpers convert between
 * percentages and the 0..65535 scale.
 */
using System;
using System.Timers;

namespace SOLNOTEC.Support {

   public delegate void SOLNOTECAnalogChanged(ushort value);

   public class SOLNOTECAnalog : IDisposable {

      public event SOLNOTECAnalogChanged onAnalog;

      public const ushort Crestron0Percent   =     0;
      /// <summary>
      /// One percent on the 0..65535 scale; ToCrestron multiplies by it, so 99 gives 65142 and only
      /// 100 or more gives the full 65535.
      /// </summary>
      public const ushort Crestron1Percent   =   658;
      public const ushort Crestron99Percent  = 65142;
      public const ushort Crestron100Percent = 65535;

      ushort analogMin;
      ushort analogMax;
      ushort timerIncrement;
      ushort timerStart;

      ushort analogValue = Crestron0Percent;  // 0..65535

      Timer timer;  

      /// <summary>
      /// Bumped by every press, Stop and Ramp; timer callbacks compare it with their captured copy
      /// to tell whether they are still current.
      /// </summary>
      int pressGeneration;
      int analogSequence;         // state sequence that has been queued for onAnalog
      int analogReported;         // last sequence for which an onAnalog post was claimed
      /// <summary>
      /// Interlocked flag that is 1 while one thread is delivering onAnalog callbacks, so
      /// deliveries never overlap.
      /// </summary>
      int reporting;
      readonly object analogSync = new object();
      public Action<string, Exception> onException;

      /// <summary>
      /// Defaults make the level a 0..100 count whose first repeat comes 250 ms into a hold, then
      /// one step every 100 ms.
      /// </summary>
      public SOLNOTECAnalog() {
         Min = 0;
         Max = 100;
         incrementTimer = 100;
         startTimer = 250;
      }

      public override string ToString() {
         return string.Format(Strings.Instance, base.ToString(), uShortValue);
      }

      public void Raise(bool press) {
         if (press) {
            startStepping(true);
         } else {
            Stop();
         }
      }

      public void Lower(bool press) {
         if (press) {
            startStepping(false);
         } else {
            Stop();
         }
      }

      /// <summary>
      /// Sets the level directly without cancelling a running press or ramp; the report is posted
      /// after the lock is released, so handlers never run under analogSync.
      /// </summary>
      public void updateAnalog(ushort analog) {
         lock (analogSync) {
            advanceAnalog(analog);
         }
         postAnalogChanges();
      }

      public void Stop() {
         lock (analogSync) {
            advancePressGeneration();
         }
      }

      public void Dispose() {
         Stop();
      }

      public ushort Min { get { return analogMin; } set { analogMin = value; } }
      public ushort Max { get { return analogMax; } set { analogMax = value; } }
      public ushort incrementTimer { get { return timerIncrement; } set { timerIncrement = value; } }
      public ushort startTimer { get { return timerStart; } set { timerStart = value; } }

      public ushort uShortValue {
         get { 
            lock (analogSync) {
               return analogValue; 
            }
         }
         set { 
            lock (analogSync) { 
               analogValue = value; 
            } 
         }
      }

      /// <summary>
      /// Moves toward target in about two seconds: the period is 2000 ms divided by the distance,
      /// floored at 150 ms with several steps per tick. From 0 to 100 the period would be 20 ms, so
      /// it becomes 150 ms with Math.Round(7.5)+1 = 9 steps per tick; from 0 to 10 it stays 200 ms
      /// with one step.
      /// </summary>
      public void Ramp(ushort target) {
         bool unchanged;

         lock (analogSync) {

            advancePressGeneration();

            ushort current = analogValue;

            unchanged = target == current;
            if (unchanged) {
               // Still bumps the sequence so onAnalog fires once even when nothing moves.
               advanceAnalog(target);
            } else {
               double periodMs = (2000.0 / Math.Abs(target - current));

               int repeatSteps = 1;
               if (periodMs < 150.0) {
                  repeatSteps = (int)Math.Round(150.0 / periodMs) + 1;
                  periodMs = 150.0;
               }

               bool up = target > current;

               int generation = pressGeneration;

               timer = new Timer(periodMs) { AutoReset = true };
               timer.Elapsed += (sender, e) => {
                  int steps = repeatSteps;
                  if (generation != pressGeneration) {
                     return;
                  }
                  while (steps-- > 0) {
                     // Ends the ramp, disposing this timer, when Min/Max is reached or the target
                     // is hit.
                     if (tryAdvanceValue(up) == false || analogValue == target) {
                        advancePressGeneration();
                        break;
                     }
                  }
                  postAnalogChanges();
               };
               timer.Start();
            }
         }

         // The moving case reports from the timer instead.
         if (unchanged) {
            postAnalogChanges();
         }
      }

      /// <summary>
      /// Takes one step at once; if room remains, a one-shot timer waits startTimer (at least 1 ms)
      /// before the first repeat.
      /// </summary>
      void startStepping(bool up) {
         lock (analogSync) {
            advancePressGeneration();
            int generation = pressGeneration;

            if (tryAdvanceValue(up)) {
               timer = new Timer(Math.Max(timerStart, (ushort)1)) { AutoReset = false };
               timer.Elapsed += (sender, e) => {
                  if (generation != pressGeneration) 
                     return;
                  if (tryAdvanceValue(up) == false) {
                     advancePressGeneration();
                     postAnalogChanges();
                     return;
                  }
                  // Turns the one-shot initial delay into a steady auto-reset repeat at
                  // incrementTimer.
                  timer.Interval = timerIncrement;
                  timer.AutoReset = true;
                  postAnalogChanges();
               };
               timer.Start();
            }
         }
         postAnalogChanges();
      }

      /// <summary>
      /// Steps one unit clamped to Min/Max and returns whether another step is still possible; with
      /// Max 100, stepping up from 99 sets 100 and returns false.
      /// </summary>
      bool tryAdvanceValue(bool up) {
         ushort current = analogValue;
         ushort next;

         if (up) {
            next = current < Max ? (ushort)(current + 1) : Max;
         } else {
            next = current > Min ? (ushort)(current - 1) : Min;
         }

         advanceAnalog(next);
         return up ? next < Max : next > Min;
      }

      void advanceAnalog(ushort value) {
         analogValue = value;
         analogSequence++;
      }

      void advancePressGeneration() {
         pressGeneration++;

         if (timer == null) {
            return;
         }

         timer.Stop();
         timer.Dispose();
         timer = null;
      }

      /// <summary>
      /// Only one thread delivers at a time; others return at once and leave their change to the
      /// delivering loop, which keeps reporting while analogSequence differs from analogReported.
      /// </summary>
      void postAnalogChanges() {
         while (true) {
            if (System.Threading.Interlocked.CompareExchange(ref reporting, 1, 0) != 0) {
               return;
            }

            try {
               while (true) {
                  ushort value;
                  lock (analogSync) {
                     if (analogSequence == analogReported) {
                        break;
                     }
                     analogReported = analogSequence;
                     value = analogValue;
                  }
                  try {
                     onAnalog?.Invoke(value);
                  } catch (Exception ex) {
                     onException?.Invoke(Strings.Instance + Strings.exception + Strings.onAnalog, ex);
                  }
               }
            } finally {
               System.Threading.Volatile.Write(ref reporting, 0);
            }

            // Checked again after releasing the flag, because a change posted while the flag was
            // held was turned away.
            lock (analogSync) {
               if (analogSequence == analogReported) {
                  return;
               }
            }
         }
      }

      public static ushort ToCrestron(int percentage) {
         if (percentage <= 0) {
            return Crestron0Percent;
         }

         if (percentage >= 100) {
            return Crestron100Percent;
         }

         return (ushort)(percentage * Crestron1Percent);
      }

      /// <summary>
      /// Rounds to the nearest percent: 32900 / 658 = 50.0, plus 0.5, truncates to 50; 65535 maps
      /// straight to 100.
      /// </summary>
      public static ushort FromCrestron(ushort percentage) {
         if (percentage == Crestron100Percent) {
            return 100;
         }
         return (ushort)((percentage / (float)Crestron1Percent) + 0.5f);
      }

      /// <summary>
      /// Linear map between ranges; Scale(5, 0, 10, 0, 100) gives 50, and an empty input range
      /// returns outLow instead of dividing by zero.
      /// </summary>
      public static short Scale(short value, short inLow, short inHigh, short outLow, short outHigh) {
         if (inHigh == inLow) {
            return outLow;
         } else {
            return (short)(((value - inLow) / (float)(inHigh - inLow)) * (outHigh - outLow) + outLow);
         }
      }

      /// <summary>
      /// Adds one only while below Max; otherwise the input comes back unchanged.
      /// </summary>
      public ushort IncrementCrestron(ushort percentage) {
         if (percentage < Max) {
            percentage++;
         }
         return percentage;
      }

      public ushort DecrementCrestron(ushort percentage) {
         if (percentage > Min) {
            percentage--;
         }
         return percentage;
      }
   }
}
