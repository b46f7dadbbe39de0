// Does the host's part for the Wake-on-LAN extension: creates it, applies the rows given as arguments
// ("Name,Tile,MAC,Address" each), shows its preset buttons, then reads lines: a button number presses
// it, "debug on" / "debug off" switch debugging. The end of input unloads the wakeOnLan.
using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.SDK.WakeOnLan;

var wakeOnLan = new Extension(new DriverControllerCreationArgs(), new DriverImplementationResources { Log = Console.WriteLine });
wakeOnLan.DefinitionChanged += (sender, e) => Console.WriteLine("definition changed");

var items = wakeOnLan.ConfigurationItems.Keys.ToList();
var values = new Dictionary<string, DriverEntityValue?>();
for (int i = 0; i < args.Length && i < items.Count; i++) {
   values[items[i]] = new DriverEntityValue(args[i]);
}
var errors = wakeOnLan.ApplyConfiguration(DataDrivenConfigurationController.ApplyConfigurationAction.Apply, "presets", values);
if (errors != null) {
   foreach (var error in errors) {
      Console.WriteLine($"error {error.Key}: {error.Value}");
   }
}

string list = null;
foreach (var property in wakeOnLan.Properties) {
   if (property.Value is string[] labels) {
      list = property.Key;
      for (int i = 0; i < labels.Length; i++) {
         if (labels[i] != null) {
            Console.WriteLine($"[{i + 1}] {labels[i]}");
         }
      }
   }
}

string line;
while ((line = Console.ReadLine()) != null) {
   line = line.Trim();
   if (line == "debug on" || line == "debug off") {
      wakeOnLan.isTesting = line == "debug on";
   } else if (int.TryParse(line, out int button) && list != null) {
      wakeOnLan.ExecuteCommand(list, button);
   }
}
wakeOnLan.Dispose();
Console.WriteLine("unloaded");
