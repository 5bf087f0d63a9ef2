using System;
using System.IO;
using System.Web.Script.Serialization;
using QuavoLin.Core.MacroActions;
using QuavoLin.Core.Models;
using QuavoLin.CSInputs.ReadInput;

namespace QuavoLin.Core
{
    public static class AppSettings
    {
        public static SettingsModel Settings { get; set; } = new SettingsModel();

        public static string SettingsPath { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settings.json");

        public static InputListener InputListener { get; } = new InputListener();

        private static bool isEnable;

        /// <summary>
        /// The global macro switch: no trigger fires while it is off, and switching it off stops
        /// every run.
        /// </summary>
        public static bool IsEnable
        {
            get { return isEnable; }
            set
            {
                if (isEnable == value) return;
                isEnable = value;
                IsEnableChanged?.Invoke(value);
            }
        }

        /// <summary>
        /// Raised with the new value each time IsEnable changes.
        /// </summary>
        public static event Action<bool> IsEnableChanged;

        /// <summary>
        /// Largest height of the action editor; the app sets it to the screen's work area.
        /// </summary>
        public static double MaxHeight { get; set; } = double.PositiveInfinity;

        /// <summary>
        /// The action type a new action starts with.
        /// </summary>
        public static Type LastActionType { get; set; } = typeof(KeyboardKeyAction);

        public static JavaScriptSerializer JavaScriptSerializer { get; } = new JavaScriptSerializer();
    }
}
