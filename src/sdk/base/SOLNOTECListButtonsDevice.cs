/*
 * A button-list device: CPLLCSDKDevice with a Name and URL added.
 */
namespace SOLNOTEC.BaseClass
{
    using SDK.Device;

    public class SOLNOTECListButtonsDevice : CPLLCSDKDevice
    {
        public string Name;
        public string URL;
    }
}
