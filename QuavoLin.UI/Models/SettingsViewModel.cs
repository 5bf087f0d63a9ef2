/*
 * Holds bindable application settings: a record hotkey and an activation hotkey, each with its own
 * modifier list and listening flag, plus several on/off options. Each boolean setter stores its
 * value and raises PropertyChanged under its own name through CallerMemberName. The two key
 * strings are derived text. They refresh only when their modifier lists are reassigned, because
 * RecordKey and ActivationKey are plain auto-properties that raise no notification.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using QuavoLin.Core.Enums;
using QuavoLin.CSInputs.Enums;

namespace QuavoLin.UI.Models
{
    class SettingsViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Listening flags are only stored and announced here; this class does not act on them.
        /// </summary>
        private bool isListeningForRecordKey = false;

        private List<EModifierKeys> recordKeyModifiers;
        private bool isListeningForActivationKey = false;

        private List<EModifierKeys> activationKeyModifiers;
        private bool enableOnStart = false;
        private bool playOnOffAudio = false;
        private bool loadLastMacroOnStart = false;
        private bool hideToTrayWhenMinimized = false;
        private bool precisionBoost = false;
        private bool runAsAdmin = false;
        public bool IsListeningForRecordKey
        {
            get => isListeningForRecordKey;
            set
            {
                isListeningForRecordKey = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Returns "Click here to set key" whenever RecordKey is None, even if modifiers are set.
        /// Otherwise, modifiers M1 and M2 with key K give "M1 + M2 + K".
        /// </summary>
        public string RecordKeyString
        {
            get
            {
                if (RecordKey == KeyboardKeys.None) return "Click here to set key";
                string modifierString = string.Empty;
                // Checks the backing field; a null list gives the key name alone.
                if (recordKeyModifiers != null)
                    for (int i = 0; i < RecordKeyModifiers.Count; i++)
                    {
                        modifierString += RecordKeyModifiers[i].ToString() + " + ";
                    }
                if (RecordKey != KeyboardKeys.None) modifierString += RecordKey.ToString();
                return modifierString;
            }
        }
        /// <summary>
        /// Reassigning the list notifies RecordKeyString, not RecordKeyModifiers itself. Changing
        /// the list in place raises nothing.
        /// </summary>
        public List<EModifierKeys> RecordKeyModifiers
        {
            get => recordKeyModifiers;
            set
            {
                recordKeyModifiers = value;
                OnPropertyChanged(nameof(RecordKeyString));
            }
        }

        /// <summary>
        /// Setting RecordKey alone leaves RecordKeyString stale until RecordKeyModifiers is next
        /// assigned.
        /// </summary>
        public KeyboardKeys RecordKey { get; set; }

        public bool IsListeningForActivationKey
        {
            get => isListeningForActivationKey;
            set
            {
                isListeningForActivationKey = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Uses the same format and placeholder rule as RecordKeyString, applied to the activation
        /// key and its modifiers.
        /// </summary>
        public string ActivationKeyString
        {
            get
            {
                if (ActivationKey == KeyboardKeys.None) return "Click here to set key";
                string modifierString = string.Empty;
                if (activationKeyModifiers != null)
                    for (int i = 0; i < ActivationKeyModifiers.Count; i++)
                    {
                        modifierString += ActivationKeyModifiers[i].ToString() + " + ";
                    }
                if (ActivationKey != KeyboardKeys.None) modifierString += ActivationKey.ToString();
                return modifierString;
            }
        }
        /// <summary>
        /// Like RecordKeyModifiers, only reassigning the list refreshes ActivationKeyString.
        /// </summary>
        public List<EModifierKeys> ActivationKeyModifiers
        {
            get => activationKeyModifiers;
            set
            {
                activationKeyModifiers = value;
                OnPropertyChanged(nameof(ActivationKeyString));
            }
        }

        /// <summary>
        /// Raises no notification, so set ActivationKeyModifiers afterwards to refresh the
        /// displayed text.
        /// </summary>
        public KeyboardKeys ActivationKey { get; set; }

        /// <summary>
        /// This and the options below are plain stored flags with no validation or side effects in
        /// this class.
        /// </summary>
        public bool EnableOnStart
        {
            get => enableOnStart;
            set
            {
                enableOnStart = value;
                OnPropertyChanged();
            }
        }

        public bool PlayOnOffAudio
        {
            get => playOnOffAudio;
            set
            {
                playOnOffAudio = value;
                OnPropertyChanged();
            }
        }

        public bool LoadLastMacroOnStart
        {
            get => loadLastMacroOnStart;
            set
            {
                loadLastMacroOnStart = value;
                OnPropertyChanged();
            }
        }

        public bool HideToTrayWhenMinimized
        {
            get => hideToTrayWhenMinimized;
            set
            {
                hideToTrayWhenMinimized = value;
                OnPropertyChanged();
            }
        }

        public bool PrecisionBoost { get => precisionBoost;
            set
            {
                precisionBoost = value;
                OnPropertyChanged();
            }
        }

        public bool RunAsAdmin
        {
            get => runAsAdmin;
            set
            {
                runAsAdmin = value;
                OnPropertyChanged();
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Property names passed explicitly, as for the key strings, override the caller's name.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
