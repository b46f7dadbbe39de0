// The Wake-on-LAN extension as the host drives it. Pressing a preset broadcasts: run these only inside
// a private network namespace (.ci/run), where the broadcasts come back to this machine on port 9.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using SOLNOTEC.SDK.WakeOnLan;
using SOLNOTEC.Support;
using Xunit;
using static Crestron.DeviceDrivers.SDK.EntityModel.DataDrivenConfigurationController;

/// <summary>
/// Each test builds its own extension in the constructor and disposes it afterwards.
/// </summary>
public class ExtensionTests : IDisposable {
   const string office = "Office PC,white,00:11:22:33:44:55,127.0.0.1";
   /// <summary>
   /// The office row's MAC as bytes, used to build the expected magic packet.
   /// </summary>
   static readonly byte[] officeMac = { 0x00, 0x11, 0x22, 0x33, 0x44, 0x55 };

   readonly List<string> log = new List<string>();
   readonly Extension wakeOnLan;
   int definitionChanged;

   public ExtensionTests() {
      wakeOnLan = new Extension(new DriverControllerCreationArgs(),
         new DriverImplementationResources { Log = line => { lock (log) log.Add(line); } });
      wakeOnLan.DefinitionChanged += (sender, e) => definitionChanged++;
   }

   public void Dispose() {
      wakeOnLan.Dispose();
   }

   /// <summary>
   /// Rows become the items presets1, presets2 and so on in order; items past the given rows are
   /// left out of the dictionary.
   /// </summary>
   ConfigurationItemErrors apply(string stepId, params string[] rows) {
      var values = new Dictionary<string, DriverEntityValue?>();
      for (int i = 0; i < rows.Length; i++) {
         values["presets" + (i + 1)] = new DriverEntityValue(rows[i]);
      }
      return wakeOnLan.ApplyConfiguration(ApplyConfigurationAction.Apply, stepId, values);
   }

   /// <summary>
   /// The property holds the labels array, null for a hidden button.
   /// </summary>
   string[] presets => (string[])wakeOnLan.Properties["Presets"];

   // what arrives on UDP port 9 while the button is pressed, until a second passes without a packet
   List<byte[]> press(int button) {
      using var listener = new UdpClient(AddressFamily.InterNetwork);
      listener.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
      // Bound before the press so no packet sent early is missed; ReuseAddress lets the socket
      // share port 9.
      listener.Client.Bind(new IPEndPoint(IPAddress.Any, 9));
      // A second without a packet makes Receive throw SocketException, which ends the loop.
      listener.Client.ReceiveTimeout = 1000;
      wakeOnLan.ExecuteCommand("Presets", button);
      var packets = new List<byte[]>();
      try {
         while (true) {
            var remote = new IPEndPoint(IPAddress.Any, 0);
            packets.Add(listener.Receive(ref remote));
         }
      } catch (SocketException) {
      }
      return packets;
   }

   /// <summary>
   /// How many broadcast targets the list for port 9 holds on this machine.
   /// </summary>
   static int broadcasts => SOLNOTECUdp.broadcastTargets(9, null, null).Count;

   [Fact]
   public void ConfigurePresets() {
      // The second row's MAC has only five parts, so the apply fails with one error keyed by the
      // step id, no label is shown and the definition does not change.
      var errors = apply("presets", office, "Attic PC,red,00:11:22:33:44");
      Assert.Equal(new[] { "presets" }, errors.Keys);
      Assert.All(presets, Assert.Null);
      Assert.Equal(0, definitionChanged);

      Assert.Null(apply("presets", office));

      // For the runtimeConfig step the test expects no error despite the bad MAC, labels still
      // from the presets apply, and one definition change.
      Assert.Null(apply("runtimeConfig", "Den PC,blue,bad mac"));
      Assert.Equal("Office PC", presets[0]);
      Assert.Equal(1, definitionChanged);
   }

   [Fact]
   public void MacFormsAcceptedAndRefused() {
      // Colon, dash and dotted four-digit MAC forms are accepted, and so is a row with an empty
      // name.
      Assert.Null(apply("presets", "A,t,00:11:22:33:44:55", "B,t,00-11-22-33-44-55", "C,t,0011.2233.4455", ",t,no mac"));
      Assert.NotNull(apply("presets", "A,t,00:11:22:33:44:zz"));
      Assert.NotNull(apply("presets", "A,t,00:11:22:33:44"));
      Assert.NotNull(apply("presets", "A,t"));
   }

   [Fact]
   public void ShowPresets() {
      apply("presets", office, "", "Den PC,blue,AA-BB-CC-DD-EE-FF");
      // An empty row gives a hidden button, and all ten buttons are listed.
      Assert.Equal(new[] { "Office PC", null, "Den PC", null, null, null, null, null, null, null }, presets);

      apply("presets", "", "Attic PC,red,0011.2233.4455", "");
      Assert.Equal(new[] { null, "Attic PC", null }, presets.Take(3));
      // Two accepted applies, two definition changes.
      Assert.Equal(2, definitionChanged);
   }

   [Fact]
   public void WakeAPc() {
      apply("presets", office);
      var packets = press(1);

      // The Wake-on-LAN magic packet: six 0xFF bytes, then the MAC sixteen times, 102 bytes in
      // all.
      byte[] magic = Enumerable.Repeat((byte)0xFF, 6).Concat(Enumerable.Repeat(officeMac, 16).SelectMany(mac => mac)).ToArray();
      // Three copies to each broadcast target and to the row's own address.
      Assert.Equal(3 * (broadcasts + 1), packets.Count);
      Assert.All(packets, packet => Assert.Equal(magic, packet));
   }

   [Fact]
   public void PressWithoutAGoodMacSendsNothing() {
      apply("presets", office);
      // Button 7 has no row, so nothing is sent.
      Assert.Empty(press(7));
   }

   [Fact]
   public void UnresolvedAddressStillBroadcasts() {
      apply("presets", "Office PC,white,00:11:22:33:44:55,no such pc");
      // With the address unresolved, only the broadcast targets get their three copies.
      Assert.Equal(3 * broadcasts, press(1).Count);
   }

   [Fact]
   public void DebuggingOnAndOff() {
      apply("presets", office);
      wakeOnLan.isTesting = true;
      press(1);
      Assert.Contains(log, line => line.Contains("SOLNOTECUdp Send 127.0.0.1:9"));

      wakeOnLan.isTesting = false;
      log.Clear();
      press(1);
      // With debugging off, nothing about the sends is logged.
      Assert.DoesNotContain(log, line => line.Contains("SOLNOTECUdp"));
   }

   [Fact]
   public void Unload() {
      apply("presets", office);
      wakeOnLan.Dispose();
      // After Dispose a press sends nothing.
      Assert.Empty(press(1));
   }
}
