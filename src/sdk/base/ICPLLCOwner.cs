namespace SOLNOTEC.BaseClass
{
    using System;
    using Crestron.DeviceDrivers.SDK.EntityModel;
    using SDK.Device;

    // What a device list needs of its owner, the extension, to reach the host.
    public interface ICPLLCOwner
    {
        CPLLCSDKDeviceSettings Settings { get; }

        // the value of a configuration item as last applied, empty when none
        string getValue(string item);

        void AddConfigurationItem(string id, string description, DataDrivenConfigurationController.ApplyConfigurationItemsHandler apply);

        void SetProperty(string id, object value);

        void AddCommand(string id, Action<int> command);
    }
}
