namespace SOLNOTEC.SDK.Extension
{
    using System;

    // The UI side of a button list: the buttons' labels and visibility, and their presses.
    public class CPLLCSDKExtensionUIButtonList
    {
        protected readonly Action<string> console;
        protected readonly string item;
        readonly int maxLength;
        readonly string[] labels;  // null: the button is hidden
        bool changed;

        public readonly int coverType;
        public Action<int> onPressed;
        public Action<string[]> onChanged;

        public CPLLCSDKExtensionUIButtonList(Action<string> console, int coverType, int maxLength, string item, int number)
        {
            this.console = console;
            this.coverType = coverType;
            this.maxLength = maxLength;
            this.item = item;
            labels = new string[number];
        }

        // the buttons as the UI shows them: each label, null for a hidden button
        public string[] Labels => (string[])labels.Clone();

        protected string label(int button)
        {
            return button >= 1 && button <= labels.Length ? labels[button - 1] : null;
        }

        public void setButton(int button, string text, bool visible)
        {
            string shown = visible ? (text.Length > maxLength ? text.Substring(0, maxLength) : text) : null;
            if (labels[button - 1] != shown)
            {
                labels[button - 1] = shown;
                changed = true;
            }
        }

        // hands the labels on when they changed since the last update, or always when 'all'
        public void Update(bool all)
        {
            console($"CPLLCSDKExtensionUIButtonList.Update({item}, {all}, {changed})");
            if (all || changed)
            {
                changed = false;
                onChanged?.Invoke(Labels);
            }
        }

        public virtual void press(int button)
        {
            console($"CPLLCSDKExtensionUIButtonList.press({item}, {button})");
            onPressed?.Invoke(button);
        }
    }
}
