// The library parts that other SOLNOTEC extensions call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Device;
using SOLNOTEC.SDK.WakeOnLan;
using SOLNOTEC.Support;
using Xunit;
using static Crestron.DeviceDrivers.SDK.EntityModel.DataDrivenConfigurationController;

public class LibraryTests {
   /// <summary>
   /// Polls up to 100 times, 50 ms apart, about five seconds, then asserts so a timeout fails
   /// instead of hanging.
   /// </summary>
   static void waitFor(Func<bool> done) {
      for (int i = 0; i < 100 && !done(); i++) {
         Thread.Sleep(50);
      }
      Assert.True(done());
   }

   [Fact]
   public void InterlockedButtonList() {
      using var owner = new Extension(new DriverControllerCreationArgs(), new DriverImplementationResources());
      // Three buttons under item "Modes", so the rows are modes1 to modes3 and the command is
      // "Modes".
      var modes = new CPLLCSDKDeviceListInterlock(owner, (SOLNOTECListButtonsDevice)owner.Device, "Modes", 3);
      Assert.Equal(string.Empty, modes.Current);

      // Keys are lowercase to match the row item names the list reads.
      owner.ApplyConfiguration(ApplyConfigurationAction.Apply, "modes", new Dictionary<string, DriverEntityValue?> {
         ["modes1"] = new DriverEntityValue("Cool"), ["modes2"] = new DriverEntityValue("Heat")
      });
      // Rows must be read and buttons labelled before a press, so that the current mode comes from
      // button 2's label.
      modes.RetrieveAttributes();
      modes.handleInitialization();
      modes.Link();
      modes.establishActions();
      int pressed = 0;
      modes.onButtonPressed = button => pressed = button;

      owner.ExecuteCommand("Modes", 2);
      // Current takes the pressed button's label.
      Assert.Equal("Heat", modes.Current);
      Assert.Equal(2, pressed);
      modes.setMode("Cool");
      Assert.Equal("Cool", modes.Current);
      modes.setMode("Fan");
      // "Fan" is no label, so Current stays "Cool".
      Assert.Equal("Cool", modes.Current);
   }

   [Fact]
   public void AnalogRampsBetweenMinAndMax() {
      using var analog = new SOLNOTECAnalog { startTimer = 1, incrementTimer = 1 };
      var seen = new List<ushort>();
      analog.onAnalog += value => { lock (seen) seen.Add(value); };

      analog.Raise(true);
      waitFor(() => analog.uShortValue == 100);
      Thread.Sleep(100);
      Assert.Equal(100, analog.uShortValue);
      // While raising, every value seen is no lower than the one before, and the ramp ends at 100.
      lock (seen) Assert.Equal(seen.OrderBy(value => value), seen);
      lock (seen) Assert.Equal(100, seen.Last());

      analog.Lower(true);
      Thread.Sleep(20);
      analog.Lower(false);
      ushort stopped = analog.uShortValue;
      Thread.Sleep(100);
      Assert.InRange(stopped, 1, 99);
      // After Lower(false) the value stays where it stopped, inside the range.
      Assert.Equal(stopped, analog.uShortValue);

      analog.updateAnalog(10);
      analog.Ramp(60);
      waitFor(() => analog.uShortValue == 60);
      // Waits past the target to check the ramp stops at 60 and does not overshoot.
      Thread.Sleep(400);
      Assert.Equal(60, analog.uShortValue);
      lock (seen) Assert.Equal(60, seen.Last());
   }

   [Fact]
   public void AnalogConversions() {
      // Values below 0 give 0, and 100 gives the full 65535.
      Assert.Equal(0, SOLNOTECAnalog.ToCrestron(-5));
      Assert.Equal(32900, SOLNOTECAnalog.ToCrestron(50));
      Assert.Equal(65535, SOLNOTECAnalog.ToCrestron(100));
      Assert.Equal(0, SOLNOTECAnalog.FromCrestron(0));
      Assert.Equal(50, SOLNOTECAnalog.FromCrestron(32900));
      Assert.Equal(100, SOLNOTECAnalog.FromCrestron(65535));
      Assert.Equal(50, SOLNOTECAnalog.Scale(5, 0, 10, 0, 100));
      // With equal input bounds (4 and 4) the expected result is the output minimum, 7.
      Assert.Equal(7, SOLNOTECAnalog.Scale(3, 4, 4, 7, 9));
   }

   [Fact]
   public void BroadcastReachesTheListener() {
      const int port = 47471;
      using var listener = new SOLNOTECBroadcastListener(port);
      string received = null;
      IPEndPoint sender = null;
      listener.onMessageReceivedFrom = (remote, message) => { sender = remote; received = message; };
      listener.Start();

      var broadcast = new SOLNOTECBroadcast(port);
      broadcast.Send("hello");
      waitFor(() => received != null);
      Assert.Equal("hello", received);
      Assert.NotNull(sender);

      Exception failure = null;
      broadcast.onException = (message, ex) => failure = ex;
      // After Dispose, Send reports ObjectDisposedException through onException instead of
      // throwing.
      broadcast.Dispose();
      broadcast.Send("late");
      Assert.IsType<ObjectDisposedException>(failure);
   }

   [Fact]
   public void BytesAndHex() {
      string text = "\0A\u00ff";
      // Characters 0, 'A' and 0xFF survive the round trip through bytes.
      Assert.Equal(text, SOLNOTECCopy.BytesToString(SOLNOTECCopy.StringToBytes(text)));
      // A backslash, x and two hex digits become that character; escapes with bad or too few
      // digits stay as written.
      Assert.Equal("aA\u00ffb\\xZZ\\x4", SOLNOTECCopy.ToBinaryString("a\\x41\\xFFb\\xZZ\\x4"));

      byte[] data = Enumerable.Range(0, 21).Select(i => (byte)i).ToArray();
      // Twenty bytes a line as lowercase two-digit hex behind the prefix, then CRLF; the 21st
      // byte, 14, starts the next line without the prefix.
      Assert.Equal("> " + string.Join(" ", data.Take(20).Select(b => b.ToString("x2"))) + "\r\n14", SOLNOTECDump.Hex("> ", data));
      // Empty data gives the prefix alone.
      Assert.Equal("> ", SOLNOTECDump.Hex("> ", new byte[0]));
   }

   [Fact]
   public void Files() {
      // A fresh directory for each run, removed in finally.
      string directory = SOLNOTECFile.getSOLNOTECDirectory + Guid.NewGuid().ToString("N") + "/";
      try {
         SOLNOTECFile.WriteAtomic(directory, "b.txt", "one");
         SOLNOTECFile.WriteAtomic(directory, "b.txt", "two");
         Assert.Equal("two", File.ReadAllText(directory + "b.txt"));

         SOLNOTECFile.SetFlag(directory, "a.flag", true);
         File.WriteAllText(directory + "c.txt" + SOLNOTECFile.tempExtension, "partial");
         // The file ending in tempExtension is left out of the list.
         Assert.Equal(new[] { "a.flag", "b.txt" }, SOLNOTECFile.List(directory));

         SOLNOTECFile.SetFlag(directory, "a.flag", false);
         SOLNOTECFile.Delete(directory, "b.txt");
         // SetFlag false removes the flag file.
         Assert.False(SOLNOTECFile.Exists(directory, "a.flag") || SOLNOTECFile.Exists(directory, "b.txt"));
      } finally {
         Directory.Delete(directory, true);
      }

      // ToString gives only the change's name.
      Assert.Equal("Created", new SOLNOTECFileEvent { change = SOLNOTECFileChange.Created, relativePath = "a" }.ToString());
      Assert.Equal("Renamed", new SOLNOTECFileEvent { change = SOLNOTECFileChange.Renamed, oldRelativePath = "a", relativePath = "b" }.ToString());
   }
}
