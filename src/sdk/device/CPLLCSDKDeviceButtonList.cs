/*
 * Keeps the configured rows of one button list and connects them to a UI button list and to the
 * owner extension. Rows come from the owner as comma-separated text through RetrieveAttributes
 * into Values, and handleInitialization labels the UI buttons from them. updateUI and
 * updateUIInitialize hand the labels to the UI list's onChanged, which establishEvents points at
 * the owner's property. A press goes from the owner's command (establishActions) to the UI list's
 * press, then through Link to pressed and onButtonPressed. Presses and label updates reach only as
 * far as Link and establishEvents have been called, and Dispose cuts both links again.
 */
namespace SOLNOTEC.SDK.Device
{
    using System;
    using System.Collections.Generic;
    using BaseClass;
    using Crestron.DeviceDrivers.SDK.EntityModel;

    // A list of up to 'number' buttons, one for each configured row; the rows are the configuration
    // items "<item>1".."<item><number>", each a comma separated text of the Parameters.
    public class CPLLCSDKDeviceButtonList : IDisposable
    {
        readonly ICPLLCOwner owner;
        readonly SOLNOTECListButtonsDevice device;
        readonly string item;
        readonly int number;

        /// <summary>
        /// Built in the constructor by the virtual newList, so an override runs before a subclass
        /// constructor body has run.
        /// </summary>
        protected Extension.CPLLCSDKExtensionUIButtonList _list;

        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public Action<int> onButtonPressed;
        /// <summary>
        /// Parameters and Example only feed the row descriptions in establishAttributes, so set
        /// them before calling it.
        /// </summary>
        public string[] Parameters = new string[0];
        public string Example = string.Empty;

        /// <summary>
        /// number sizes both the UI labels array and the count of configuration rows.
        /// </summary>
        public CPLLCSDKDeviceButtonList(ICPLLCOwner owner, SOLNOTECListButtonsDevice device, string item, int number = 10)
        {
            this.owner = owner;
            this.device = device;
            this.item = item;
            this.number = number;
            _list = newList(item, number);
        }

        // one row a configuration item, each an array of the row's values
        public List<string[]> Values { get; private set; } = new List<string[]>();

        protected string Name => device.Name;

        protected Action<string> consoleOutput()
        {
            return message => onConsole?.Invoke(message);
        }

        protected CPLLCSDKDeviceSettings deviceSettings()
        {
            return owner.Settings;
        }

        protected virtual Extension.CPLLCSDKExtensionUIButtonList newList(string item, int number)
        {
            // onConsole is still null when the constructor calls this, so this message is not
            // written then.
            onConsole?.Invoke($"CPLLCSDKDeviceButtonList.newList({Name}, {item})");
            // The UI list cuts labels longer than 100 characters to 100, and the cover type comes
            // from the owner's settings.
            return new Extension.CPLLCSDKExtensionUIButtonList(consoleOutput(), deviceSettings().coverType, 100, item, number);
        }

        string rowItem(int row)
        {
            // Lowercased, so item "Presets" row 3 is the configuration item "presets3", while the
            // property and command keep "Presets".
            return $"{item.ToLowerInvariant()}{row}";
        }

        public string[] getValues(int button)
        {
            // Buttons are 1-based, so button 0, or button 11 when Values holds ten rows, gives an
            // empty array, as does any button before RetrieveAttributes fills Values.
            return button >= 1 && button <= Values.Count ? Values[button - 1] : new string[0];
        }

        public void establishAttributes(DataDrivenConfigurationController.ApplyConfigurationItemsHandler apply)
        {
            onConsole?.Invoke($"CPLLCSDKDeviceButtonList.establishAttributes({Name}, {item})");
            for (int row = 1; row <= number; row++)
            {
                owner.AddConfigurationItem(rowItem(row), $"{item} {row}: {string.Join(", ", Parameters)} ({Example})", apply);
            }
        }

        public void establishProperties()
        {
            onConsole?.Invoke($"CPLLCSDKDeviceButtonList.establishProperties({Name}, {item})");
            // Labels hands over a copy, so later setButton calls don't reach the owner until an
            // Update raises onChanged.
            owner.SetProperty(item, _list.Labels);
        }

        public void Link()
        {
            onConsole?.Invoke($"CPLLCSDKDeviceButtonList.Link({Name}, {item})");
            // Until this runs, a press stops at the UI list because its onPressed is null.
            _list.onPressed = pressed;
        }

        public void establishActions()
        {
            onConsole?.Invoke($"CPLLCSDKDeviceButtonList.establishActions({Name}, {item})");
            owner.AddCommand(item, _list.press);
        }

        public void establishEvents()
        {
            onConsole?.Invoke($"CPLLCSDKDeviceButtonList.establishEvents({Name}, {item})");
            _list.onChanged = labels => owner.SetProperty(item, labels);
        }

        public void RetrieveAttributes()
        {
            onConsole?.Invoke($"CPLLCSDKDeviceButtonList.RetrieveAttributes({Name}, {item})");
            var values = new List<string[]>();
            for (int row = 1; row <= number; row++)
            {
                string text = owner.getValue(rowItem(row));
                // A blank or whitespace-only row becomes an empty array; otherwise every comma
                // splits and each part is trimmed, so " Den PC , blue,AA " gives "Den PC", "blue",
                // "AA", and an empty field stays an empty string.
                values.Add(text.Trim().Length == 0 ? new string[0] : Array.ConvertAll(text.Split(','), value => value.Trim()));
            }
            // Values is replaced as a whole, with one entry for every row, empty or not.
            Values = values;
        }

        // each button is labelled with its row's first value, and shown when that is not empty
        public void handleInitialization()
        {
            onConsole?.Invoke($"CPLLCSDKDeviceButtonList.handleInitialization({Name}, {item})");
            for (int button = 1; button <= number; button++)
            {
                string[] values = getValues(button);
                string label = values.Length > 0 ? values[0] : string.Empty;
                // setButton marks the list changed only when the shown text differs, so running
                // this again on the same rows leaves the next updateUI silent.
                _list.setButton(button, label, label.Length > 0);
            }
        }

        public void updateUIInitialize()
        {
            onConsole?.Invoke($"CPLLCSDKDeviceButtonList.updateUIInitialize({Name}, {item})");
            // true hands the labels on even when none changed.
            _list.Update(true);
        }

        public void updateUI()
        {
            onConsole?.Invoke($"CPLLCSDKDeviceButtonList.updateUI({Name}, {item})");
            _list.Update(false);
        }

        void pressed(int button)
        {
            onConsole?.Invoke($"CPLLCSDKDeviceButtonList.pressed({Name}, {item}, {button})");
            try
            {
                // Exceptions from the handler go to onException and do not reach the caller of the
                // owner's command.
                onButtonPressed?.Invoke(button);
            }
            catch (Exception ex)
            {
                onException?.Invoke($"CPLLCSDKDeviceButtonList.pressed({Name}, {item}, {button})", ex);
            }
        }

        public void Dispose()
        {
            onConsole?.Invoke($"CPLLCSDKDeviceButtonList.Dispose({Name}, {item})");
            // The owner's command still calls _list.press, which now only logs, and label updates
            // no longer reach the owner.
            _list.onPressed = null;
            _list.onChanged = null;
            // Emptied so getValues returns an empty array for every button afterwards.
            Values = new List<string[]>();
        }
    }
}
