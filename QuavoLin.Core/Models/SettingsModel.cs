using QuavoLin.Core.Enums;
using QuavoLin.CSInputs.Enums;

namespace QuavoLin.Core.Models
{
    public class SettingsModel
    {
        public string Version { get; set; }
        public bool EnableOnStart { get; set; }
        public bool LoadLastMacroOnStart { get; set; }
        public string LastProjectPath { get; set; }
        public bool HideToTrayWhenMinimized { get; set; }
        public bool PlayOnOffAudio { get; set; }
        public bool PrecisionBoost { get; set; }
        public bool LegacyMode { get; set; }
        public bool RunAsAdmin { get; set; }
        /// <summary>
        /// Inputs sent a second at the most; 0 turns the limit off.
        /// </summary>
        public int InputLimit { get; set; } = 120;
        public KeyboardKeys ActivationKey { get; set; }
        public EModifierKeys[] ActivationKeyModifiers { get; set; }
        public KeyboardKeys RecordKey { get; set; }
        public EModifierKeys[] RecordKeyModifiers { get; set; }
        /// <summary>
        /// Largest width and height of the search area selector.
        /// </summary>
        public int[] SearchAreaSelectorMaxSize { get; set; } = { 1920, 1080 };
    }
}
