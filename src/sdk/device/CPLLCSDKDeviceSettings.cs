/*
 * A plain bag of fields that an extension exposes through ICPLLCOwner.Settings. Nothing here sets
 * defaults, so every flag starts false, every string null and coverType 0.
 */
namespace SOLNOTEC.SDK.Device
{
    public class CPLLCSDKDeviceSettings
    {
        public bool isExtension;
        public bool isDevice;
        public string licenseKey;
        public string licenseBundle;
        public bool useSaveState;
        /// <summary>
        /// CPLLCSDKDevice.FULL_CONTROL, which is 1, is one value for this field.
        /// </summary>
        public int coverType;
        public string uiTitle;
        public string iconClose;
        public bool promptScreen;
        public bool promptClick;
        public bool promptFields;
        public bool promptPin;
        public bool promptAuto;
        public bool promptFeedback;
        public bool promptTileOnly;
        public bool promptPolling;
        public bool promptIcons;
        public bool defClick;
        public bool defFeedback;
        public bool defHome;
        public bool defRoom;
        public bool defTileOnly;
    }
}
