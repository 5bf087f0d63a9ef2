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

        /// <summary>
        /// The global macro switch: no trigger fires while it is off.
        /// </summary>
        public static bool IsEnable { get; set; }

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
