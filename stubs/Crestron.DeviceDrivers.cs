// Stand-in for the Crestron Home SDK (Crestron.DeviceDrivers.*), which no package registry serves.
// It holds the types the SOLNOTEC extension calls and the few members by which the host drives an
// extension: apply a configuration (item id -> value) and get the errors back, read the extension's
// UI state, press a button, hear that the definition changed. No rendering, processor or licensing.
using System;
using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;

namespace Crestron.DeviceDrivers.EntityModel.Data
{
    // One configuration value as the host hands it to the extension.
    public struct DriverEntityValue
    {
        public DriverEntityValue(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }
}

namespace Crestron.DeviceDrivers.EntityModel
{
    // Configuration item id -> error message, returned to the host by an apply that failed.
    public class ConfigurationItemErrors : Dictionary<string, string>
    {
        public ConfigurationItemErrors(IDictionary<string, string> errors) : base(errors)
        {
        }
    }
}

namespace Crestron.DeviceDrivers.SDK.EntityModel
{
    public static class DataDrivenConfigurationController
    {
        public enum ApplyConfigurationAction
        {
            Apply
        }

        public delegate ConfigurationItemErrors ApplyConfigurationItemsHandler(ApplyConfigurationAction action, string stepId,
            IDictionary<string, DriverEntityValue?> values);
    }
}

namespace Crestron.DeviceDrivers.SDK
{
    // What the host hands an extension when it creates it.
    public class DriverControllerCreationArgs
    {
    }

    public class DriverImplementationResources
    {
        // The host's log.
        public Action<string> Log { get; set; }
    }

    // The host's base class of an extension.
    public abstract class ExtensionDriver : IDisposable
    {
        readonly OrderedDictionary<string, string> configurationItems = new OrderedDictionary<string, string>();
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        readonly Dictionary<string, Action<int>> commands = new Dictionary<string, Action<int>>();
        DataDrivenConfigurationController.ApplyConfigurationItemsHandler applyHandler;

        public event EventHandler DefinitionChanged;

        // Configuration item id -> description, in the order the extension added them.
        public IReadOnlyDictionary<string, string> ConfigurationItems => configurationItems;

        // The extension's UI state: property id -> value.
        public IReadOnlyDictionary<string, object> Properties => properties;

        public void AddConfigurationItem(string id, string description, DataDrivenConfigurationController.ApplyConfigurationItemsHandler apply)
        {
            configurationItems[id] = description;
            applyHandler = apply;
        }

        public void SetProperty(string id, object value)
        {
            properties[id] = value;
        }

        public void AddCommand(string id, Action<int> command)
        {
            commands[id] = command;
        }

        // Host side: returns null when the configuration was accepted.
        public ConfigurationItemErrors ApplyConfiguration(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId,
            IDictionary<string, DriverEntityValue?> values)
        {
            return applyHandler?.Invoke(action, stepId, values);
        }

        // Host side: a press of button 'argument' of command 'id' in the UI.
        public void ExecuteCommand(string id, int argument)
        {
            if (commands.TryGetValue(id, out var command))
            {
                command(argument);
            }
        }

        protected void RaiseDefinitionChangedEvent()
        {
            DefinitionChanged?.Invoke(this, EventArgs.Empty);
        }

        public abstract void Dispose();
    }
}
