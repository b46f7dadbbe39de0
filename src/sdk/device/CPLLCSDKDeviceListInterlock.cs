/*
 * Wraps the button-list device so its list is an interlock list, exposing that list's current
 * value and mode switching.
 */
namespace SOLNOTEC.SDK.Device
{
    using BaseClass;

    public class CPLLCSDKDeviceListInterlock : CPLLCSDKDeviceButtonList
    {
        public CPLLCSDKDeviceListInterlock(ICPLLCOwner owner, SOLNOTECListButtonsDevice device, string item, int number = 10) : base(owner, device, item, number)
        {
        }
        protected override Extension.CPLLCSDKExtensionUIButtonList newList(string item, int number)
        {
            onConsole?.Invoke($"CPLLCSDKDeviceListInterlock.newList({Name}, {item})");
            // Builds the interlock list from the device settings' cover type and a fixed 100,
            // passing item and number through.
            return new Extension.CPLLCSDKExtensionUIListInterlock(consoleOutput(), deviceSettings().coverType, 100, item, number);
        }
        public string Current
        {
            get
            {
                // Returns an empty string if _list is null, is not an interlock list, or has a
                // null Current.
                return (_list as Extension.CPLLCSDKExtensionUIListInterlock)?.Current ?? string.Empty;
            }
        }
        /// <summary>
        /// Always logs the call, but skips forwarding the mode when _list is not an interlock list.
        /// </summary>
        public void setMode(string mode)
        {
            onConsole?.Invoke($"CPLLCSDKDeviceListInterlock.setMode({Name}, {mode})");
            (_list as Extension.CPLLCSDKExtensionUIListInterlock)?.setMode(mode);
        }
    }
}
