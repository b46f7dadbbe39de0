namespace SOLNOTEC.SDK.Extension
{
    using System;

    // A button list of which exactly one button is current.
    public class CPLLCSDKExtensionUIListInterlock : CPLLCSDKExtensionUIButtonList
    {
        public CPLLCSDKExtensionUIListInterlock(Action<string> console, int coverType, int maxLength, string item, int number)
            : base(console, coverType, maxLength, item, number)
        {
        }

        // the name of the current button, empty before any
        public string Current { get; private set; } = string.Empty;

        public override void press(int button)
        {
            Current = label(button) ?? string.Empty;
            base.press(button);
        }

        public void setMode(string mode)
        {
            console($"CPLLCSDKExtensionUIListInterlock.setMode({item}, {mode})");
            if (Array.IndexOf(Labels, mode) >= 0)
            {
                Current = mode;
            }
        }
    }
}
