namespace SOLNOTEC.SDK.Device
{
    public class CPLLCSDKDevice
    {
        // cover type: the extension's screen holds its full controls
        public const int FULL_CONTROL = 1;
    }
}
