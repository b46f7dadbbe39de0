/*
 * An abstract base that keeps the configuration values of the last apply and reads them back
 * through getValue. It collects per-item errors in eDict and turns them into the host's error
 * result. A subclass calls onEnd after a good apply: the first call runs onInitialize and each
 * later call runs onUpdate. isTesting switches onConsole between toConsole and null and tells
 * debuggingChanged of each switch.
 */
namespace SOLNOTEC.SDK.Host
{
    using System;
    using System.Collections.Generic;
    using BaseClass;
    using Crestron.DeviceDrivers.EntityModel;
    using Crestron.DeviceDrivers.EntityModel.Data;
    using Crestron.DeviceDrivers.SDK;
    using Crestron.DeviceDrivers.SDK.EntityModel;
    using Device;

    // The base of every SOLNOTEC extension.
    public abstract class CPLLCSDKExtension : ExtensionDriver, ICPLLCOwner
    {
        public const string Extension = "extension ";

        readonly DriverImplementationResources resources;
        readonly string className;
        /// <summary>
        /// Holds only the latest apply; each apply replaces it wholesale.
        /// </summary>
        readonly Dictionary<string, DriverEntityValue?> configuration = new Dictionary<string, DriverEntityValue?>();
        /// <summary>
        /// Nothing resets this, not even Dispose, so onInitialize runs at most once per instance.
        /// </summary>
        bool initialized;
        bool testing;

        public Action<string> onConsole;

        // configuration item -> error message of the running apply
        protected readonly Dictionary<string, string> eDict = new Dictionary<string, string>();

        protected CPLLCSDKExtension(DriverControllerCreationArgs args, DriverImplementationResources resources,
            CPLLCSDKDevice device, CPLLCSDKDeviceSettings settings, string className)
        {
            this.resources = resources;
            this.className = className;
            Device = device;
            Settings = settings;
        }

        public CPLLCSDKDevice Device { get; }

        public CPLLCSDKDeviceSettings Settings { get; }

        // debugging: console output on, and debuggingChanged told of each switch
        public bool isTesting
        {
            get { return testing; }
            set
            {
                // The early return means "debug on" sent twice calls debuggingChanged only once.
                if (testing == value)
                {
                    return;
                }
                testing = value;
                // Assigning here replaces any handler set on onConsole from outside.
                onConsole = value ? toConsole : null;
                debuggingChanged(value);
            }
        }

        public void toConsole(string message)
        {
            // toConsole logs whatever isTesting is, so exceptions passed to onException are logged
            // even with debugging off; a null resources or Log drops the message.
            resources?.Log?.Invoke(message);
        }

        public void onException(string message, Exception ex)
        {
            toConsole($"{className} {message}: {ex.Message}");
        }

        public string getValue(string item)
        {
            // A missing key, a null entry or a null inner value all give an empty string.
            return configuration.TryGetValue(item, out var value) && value.HasValue ? value.Value.Value ?? string.Empty : string.Empty;
        }

        protected virtual ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId,
            IDictionary<string, DriverEntityValue?> values)
        {
            onConsole?.Invoke($"CPLLCSDKExtension.ApplyConfigurationItems({className}, {stepId}, {values.Count})");
            // Clearing first keeps errors from the previous apply out of this result. Called
            // alone, this method returns null, since eDict is still empty when it is checked.
            eDict.Clear();
            // Items left out of 'values' read back as empty through getValue.
            configuration.Clear();
            foreach (var value in values)
            {
                configuration[value.Key] = value.Value;
            }
            return handleApplyConfigurationItemsReturn();
        }

        protected ConfigurationItemErrors handleApplyConfigurationItemsReturn()
        {
            // null tells the host the apply succeeded; otherwise it gets every recorded item with
            // its message.
            return eDict.Count == 0 ? null : new ConfigurationItemErrors(eDict);
        }

        // end of a good apply: the first initializes the UI, the later ones update it
        protected void onEnd()
        {
            onConsole?.Invoke($"CPLLCSDKExtension.onEnd({className}, {initialized})");
            if (initialized)
            {
                onUpdate();
                return;
            }
            initialized = true;
            onInitialize();
        }

        public abstract void debuggingChanged(bool on);

        public abstract void onInitialize();

        public abstract void onUpdate();

        public override void Dispose()
        {
            onConsole?.Invoke($"CPLLCSDKExtension.Dispose({className})");
            // Only the values are cleared; initialized and testing keep their state.
            configuration.Clear();
        }
    }
}
