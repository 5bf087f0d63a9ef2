/*
 * Holds one macro's editable settings for data binding: an enabled flag, legacy mode, an input
 * limit and a toggle key with modifiers. It also has a flag for whether the editor is waiting for
 * a key press. Each settable property that notifies raises PropertyChanged on every set, even when
 * the value is unchanged.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using QuavoLin.Core.Enums;
using QuavoLin.CSInputs.Enums;

namespace QuavoLin.UI.Models
{
    public class MacroSettingsViewModel : INotifyPropertyChanged
    {
        private bool enable;

        public bool Enable
        {
            get { return enable; }
            set
            {
                enable = value;
                OnPropertyChanged();
            }
        }

        private bool legacyMode;

        public bool LegacyMode
        {
            get { return legacyMode; }
            set
            {
                legacyMode = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Starts at 120; the setter accepts any int without a range check.
        /// </summary>
        private int inputLimit = 120;
        public int InputLimit
        {
            get { return inputLimit; }
            set { inputLimit = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Example: modifiers [M1, M2] with key K give "M1 + M2 + K"; null modifiers give just "K";
        /// EnableKey None gives "No key selected" whatever the modifiers.
        /// </summary>
        public string EnableKeyString
        {
            get
            {
                if (EnableKey == KeyboardKeys.None)
                    return "No key selected";
                else
                {
                    string finalString = string.Empty;
                    if (enableKeyModifiers != null)
                    {
                        for (int i = 0; i < EnableKeyModifiers.Count; i++)
                        {
                            finalString += EnableKeyModifiers[i].ToString() + " + ";
                        }
                    }
                    if (EnableKey != KeyboardKeys.None) finalString += EnableKey.ToString();
                    return finalString;
                }
            }
        }

        private List<EModifierKeys> enableKeyModifiers;
        public List<EModifierKeys> EnableKeyModifiers
        {
            get { return enableKeyModifiers; }
            // Only this setter announces EnableKeyString. EnableKey raises nothing, so set
            // EnableKey before the modifiers, or the displayed text stays stale.
            set { enableKeyModifiers = value; OnPropertyChanged(nameof(EnableKeyString)); }
        }
        public KeyboardKeys EnableKey { get; set; }

        private bool isListeningForKey = false;
        public bool IsListeningForKey
        {
            get { return isListeningForKey; }
            set { isListeningForKey = value; OnPropertyChanged(); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
