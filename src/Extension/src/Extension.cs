/*
 * Runs a Wake-on-LAN extension configured as a list of up to ten preset buttons with name, tile,
 * MAC and address columns. onButtonPressed queues a press, and onPreset handles it later. onPreset
 * parses the row's MAC and builds the magic packet. It sends that packet three times over UDP port
 * 9 to every broadcast target plus an optional resolved address. ApplyConfigurationItems lets the
 * base class check values, then validateValues records rows whose MAC does not parse. Only when
 * eDict holds no errors are the button actions and events created and setup finished.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Threading;

using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;

using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Device;

namespace SOLNOTEC.SDK.WakeOnLan {
   using host = SOLNOTEC.SDK.Host.CPLLCSDKExtension;

   public class Extension : Host.CPLLCSDKExtension {
      /// <summary>
      /// Both broadcast and explicit targets use this port.
      /// </summary>
      const int port = 9;
      const string uiListButtons = "Presets";
      const int maxList = 10;
      const string className = "Wake On LAN";

      Device.CPLLCSDKDeviceButtonList uiButtons;
      Support.SOLNOTECUdp udpClient;
      /// <summary>
      /// Decouples UI presses from sending; onPreset runs when an entry is dequeued.
      /// </summary>
      Support.PCQueue<int> presses;  // button presses

      public Extension(DriverControllerCreationArgs args, DriverImplementationResources resources)
         : base(args, resources, createDevice(), createSettings(), className) {

         // Construction failures are reported through onException rather than thrown.
         try {
            onConsole?.Invoke(string.Format(Strings.Instance, className, isTesting));

            udpClient = new Support.SOLNOTECUdp(IPAddress.Broadcast.ToString(), port, false, false, true, true);
            udpClient.onConsole = isTesting ? toConsole : null;
            udpClient.onException = onException;

            presses = new Support.PCQueue<int>(className, ThreadPriority.Normal, 100);
            presses.onDequeued = onPreset;
            presses.onException = onException;

            uiButtons = new CPLLCSDKDeviceButtonList(this, 
               (SOLNOTECListButtonsDevice)Device, uiListButtons, maxList);
            uiButtons.onConsole = toConsole;
            uiButtons.onException = onException;
            // Column order fixes the indices read elsewhere: 0 name, 2 MAC, 3 address.
            uiButtons.Parameters = new string[] { "Name", "Tile", "MAC", "Address" };
            uiButtons.Example = "for example Living Room, while text, 00:11:22:33:44:55";
            uiButtons.onButtonPressed = onButtonPressed;

            // Configuration changes are routed back into ApplyConfigurationItems.
            uiButtons.establishAttributes(ApplyConfigurationItems);
            uiButtons.establishProperties();
            uiButtons.Link();

         } catch (Exception ex) {
            onException(string.Format(Strings.Instance, Strings.extension, className), ex);
         }

      }

      public override void Dispose() {
         onConsole?.Invoke(Strings.Instance + Strings.Dispose + host.Extension + typeof(Extension).Name);

         // The press queue is disposed before the UDP client it sends through.
         presses?.Dispose();
         udpClient?.Dispose();
         uiButtons?.Dispose();

         base.Dispose();
      }

      /// <summary>
      /// UDP console output follows the debugging switch; the other components keep their handlers.
      /// </summary>
      public override void debuggingChanged(bool on) {
         onConsole?.Invoke(string.Format(Strings.Instance, className, on));

         if (udpClient != null) {
            udpClient.onConsole = on ? toConsole : null;
         }
      }

      static SOLNOTECListButtonsDevice createDevice() {
         return new SOLNOTECListButtonsDevice {
            Name = className,
            URL = Strings.Instance + SOLNOTEC.Strings.Server + Strings.WOLServer
         };
      }

      static CPLLCSDKDeviceSettings createSettings() {
         return new CPLLCSDKDeviceSettings {
            isExtension = true,
            licenseKey = Strings.WOLLicense,
            licenseBundle = SOLNOTEC.Strings.SOLNOTECLicenses,
            isDevice = false,
            useSaveState = false,
            coverType = CPLLCSDKDevice.FULL_CONTROL,
            uiTitle = className,
            iconClose = Strings.Instance + SOLNOTEC.Strings.Server + Strings.Icon + Strings.WOLIcon + Strings.Instance,
            promptScreen = true,
            promptClick = false,
            promptFields = false,
            promptPin = true,
            promptAuto = false,
            promptFeedback = false,
            promptTileOnly = false,
            promptPolling = false,
            promptIcons = true,
            defClick = false,
            defFeedback = false,
            defHome = false,
            defRoom = true,
            defTileOnly = false
         };
      }

      /// <summary>
      /// A press the queue refuses is only logged and otherwise dropped.
      /// </summary>
      void onButtonPressed(int button) {
         onConsole?.Invoke(string.Format(Strings.Instance, className, button));
         if (!presses.TryEnqueue(button)) {
            onConsole?.Invoke(string.Format(Strings.Instance, className, button));
         }
      }

      void onPreset(int button) {
         onConsole?.Invoke(string.Format(Strings.Instance, className, button));

         // Rows may be short, so each column is read only if present; a missing or unparsable MAC
         // stops the send.
         string[] values = uiButtons.getValues(button);
         string name = values.Length > 0 ? values[0] : string.Empty;
         byte[] mac = values.Length > 2 ? ParseMac(values[2]) : null;

         if (mac == null) {
            onConsole?.Invoke(Strings.Instance + name + Strings.invalid_mac);
            return;
         }

         // The broadcast target list is extended in place with the explicit address when one
         // resolves.
         var targets = Support.SOLNOTECUdp.broadcastTargets(port, isTesting ? toConsole : null, onException);

         // An empty address column means broadcast only; an address that fails to resolve is
         // logged and the broadcasts still go out.
         string addrText = values.Length > 3 ? values[3].Trim() : string.Empty;
         if (addrText.Length > 0) {
            var explicitAddr = ResolveEndpoint(addrText, port);
            if (explicitAddr == null) {
               onConsole?.Invoke(Strings.Instance + name + Strings.unable_to_resolve + addrText + Strings.dot);
            } else {
               targets.Add(explicitAddr);
            }
         }

         byte[] magic = BuildMagic(mac);

         // Each packet goes out three times per target.
         for (int repeat = 0; repeat < 3; repeat++) {
            foreach (var target in targets) {
               udpClient.Send(magic, target);
            }
         }

         onConsole?.Invoke(string.Format(Strings.Instance, className, name,
            Support.SOLNOTECDump.Hex(string.Empty, mac), targets.Count));
      }

      /// <summary>
      /// Six 0xFF bytes followed by the MAC sixteen times: 6 + 16 × 6 = 102. Offset 6 takes mac[0],
      /// 11 takes mac[5], 12 wraps to mac[0].
      /// </summary>
      static byte[] BuildMagic(byte[] mac) {
         const int WakeOnLANLength = 102;
         byte[] buffer = new byte[WakeOnLANLength];
         for (int i = 0; i < 6; i++) {
            buffer[i] = 0xFF;
         }
         for (int o = 6; o < buffer.Length; o++) {
            buffer[o] = mac[(o - 6) % 6];
         }
         return buffer;
      }

      /// <summary>
      /// Strips hyphens, colons, dots and spaces, then needs exactly 12 hex digits.
      /// "00:11:22:33:44:55" and "0011.2233.4455" both become 001122334455 and six bytes; any other
      /// length or a non-hex pair returns null.
      /// </summary>
      static byte[] ParseMac(string text) {
         const int length = 6;
         string compact = (text ?? string.Empty).Replace(SOLNOTEC.Strings.HyphenSymbol, string.Empty).Replace(SOLNOTEC.Strings.ColonSymbol, string.Empty).Replace(Strings.dot, string.Empty).Replace(SOLNOTEC.Strings.SpaceSymbol, string.Empty);
         if (compact.Length != 12) {
            return null;
         }
         byte[] mac = new byte[length];
         for (int i = 0; i < length; i++) {
            if (!byte.TryParse(compact.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out mac[i])) {
               return null;
            }
         }
         return mac;
      }

      /// <summary>
      /// A literal IP is used as is; otherwise the first IPv4 address from DNS is taken. It returns
      /// null when there is none or lookup throws.
      /// </summary>
      IPEndPoint ResolveEndpoint(string host, int port) {
         onConsole?.Invoke(Strings.Instance + Strings.resolve + host);
         IPAddress literal;
         if (IPAddress.TryParse(host, out literal)) {
            return new IPEndPoint(literal, port);
         }
         try {
            foreach (var address in Dns.GetHostAddresses(host)) {
               if (address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork) {
                  return new IPEndPoint(address, port);
               }
            }
         } catch (Exception ex) {
            onConsole?.Invoke(Strings.Instance + Strings.resolve + host + Strings.unable_to_resolve + ex.Message);
         }
         return null;
      }

      protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId,
         IDictionary<string, DriverEntityValue?> values) {
         try {
            onConsole?.Invoke(string.Format(Strings.Instance, className, action, stepId));

            // The runtime step needs no validation and ends with no errors.
            if (stepId == Strings.runtimeConfig) {
               return null;
            }

            base.ApplyConfigurationItems(action, stepId, values);

            // Buttons are read back and checked only if the base class found no errors.
            if (eDict.Count == 0) {
               uiButtons.RetrieveAttributes();

               validateValues();
            }

            // Tested again because validateValues may have added errors; actions, events and
            // initialization are set up only on a clean configuration.
            if (eDict.Count == 0) {

               uiButtons.establishActions();
               uiButtons.establishEvents();

               uiButtons.handleInitialization();

               RaiseDefinitionChangedEvent();

               onEnd();

               onConsole?.Invoke(Strings.Instance + Strings.onEnd + className + Strings.regular + Strings.dot);
            }
         } catch (Exception ex) {
            onException(Strings.Instance + Strings.exception + Strings.apply + className, ex);
         }

         return handleApplyConfigurationItemsReturn();
      }

      /// <summary>
      /// Rows without a name are skipped. A named row without a parsable MAC gets one error, keyed
      /// by the list name and its 1-based row, so the first row is reported as entry 1.
      /// </summary>
      void validateValues() {
         onConsole?.Invoke(Strings.Instance + Strings.rebinding + Strings.dot);

         List<string[]> items = uiButtons.Values;
         if (items == null)
            return;

         for (int i = 0; i < items.Count; i++) {
            string[] row = items[i];
            if (row.Length == 0 || string.IsNullOrEmpty(row[0]))
               continue;
            bool hasMacField = row.Length > 2 && !string.IsNullOrEmpty(row[2]);
            bool hasValidMac = hasMacField && ParseMac(row[2]) != null;
            if (!hasValidMac) {
               string key = string.Format(Strings.Instance,
                  uiListButtons.ToLowerInvariant(), i + 1);
               if (!eDict.ContainsKey(key))
                  eDict.Add(key, Strings.expected + row[0]);
            }
         }
      }

      /// <summary>
      /// Pushes the initial button state to the UI.
      /// </summary>
      public override void onInitialize() {
         onConsole?.Invoke(Strings.Instance + Strings.onInitialize + typeof(Extension).Name + Strings.dot);
         uiButtons.updateUIInitialize();
      }

      public override void onUpdate() {
         onConsole?.Invoke(Strings.Instance + Strings.onUpdate + typeof(Extension).Name + Strings.dot);
         uiButtons.updateUI();
      }

   }
}
