using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using Microsoft.Win32;
using QuavoLin.Core.Abstracts;
using QuavoLin.Core.Enums;
using QuavoLin.Core.MacroActions;
using QuavoLin.Core.Models;
using QuavoLin.CSInputs.Enums;
using QuavoLin.CSInputs.ReadInput;

namespace QuavoLin.Core
{
    public static class Utilities
    {
        #region Settings

        /// <summary>
        /// Loads the settings file at AppSettings.SettingsPath. Returns false when there was no
        /// file yet, which is the first launch.
        /// </summary>
        public static bool LoadSettings(string version)
        {
            if (!File.Exists(AppSettings.SettingsPath))
            {
                AppSettings.Settings = new SettingsModel { Version = version };
                return false;
            }
            try
            {
                AppSettings.Settings = AppSettings.JavaScriptSerializer.Deserialize<SettingsModel>(File.ReadAllText(AppSettings.SettingsPath))
                    ?? new SettingsModel();
            }
            catch (Exception)
            {
                // An unreadable file falls back to the defaults; it is rewritten on the next save.
                AppSettings.Settings = new SettingsModel();
            }
            AppSettings.Settings.Version = version;
            return true;
        }

        /// <summary>
        /// Returns false when the file cannot be written.
        /// </summary>
        public static bool SaveSettings()
        {
            try
            {
                File.WriteAllText(AppSettings.SettingsPath, PrettifyJson(AppSettings.JavaScriptSerializer.Serialize(AppSettings.Settings)));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Indents compact JSON by four spaces a level. Strings are copied as they are.
        /// </summary>
        public static string PrettifyJson(string json)
        {
            var sb = new StringBuilder();
            int indent = 0;
            bool inString = false;
            for (int i = 0; i < json.Length; i++)
            {
                char c = json[i];
                if (inString)
                {
                    sb.Append(c);
                    if (c == '\\') sb.Append(json[++i]);
                    else if (c == '"') inString = false;
                    continue;
                }
                switch (c)
                {
                    case '"':
                        inString = true;
                        sb.Append(c);
                        break;
                    case '{':
                    case '[':
                        sb.Append(c).AppendLine().Append(' ', ++indent * 4);
                        break;
                    case '}':
                    case ']':
                        sb.AppendLine().Append(' ', --indent * 4).Append(c);
                        break;
                    case ',':
                        sb.Append(c).AppendLine().Append(' ', indent * 4);
                        break;
                    case ':':
                        sb.Append(": ");
                        break;
                    default:
                        if (!char.IsWhiteSpace(c)) sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }

        #endregion

        #region Colors and keys

        public static string ColorToHex(Color color) => $"#{color.R:X2}{color.G:X2}{color.B:X2}";

        public static Color GetColorAt(int x, int y)
        {
            IntPtr dc = NativeMethods.GetDC(IntPtr.Zero);
            try
            {
                uint pixel = NativeMethods.GetPixel(dc, x, y);
                return Color.FromArgb((int)(pixel & 0xFF), (int)(pixel >> 8) & 0xFF, (int)(pixel >> 16) & 0xFF);
            }
            finally
            {
                NativeMethods.ReleaseDC(IntPtr.Zero, dc);
            }
        }

        /// <summary>
        /// The modifiers held, in Alt, Ctrl, Shift, Win order. A modifier that is the key itself is
        /// left out, so pressing Shift alone gives no modifiers.
        /// </summary>
        public static EModifierKeys[] GetEModifierKeys(ref ModifierKey modifierKey, KeyboardKeys key)
        {
            var modifiers = new List<EModifierKeys>();
            if (modifierKey.Alt && key != KeyboardKeys.Menu && key != KeyboardKeys.LMenu && key != KeyboardKeys.RMenu)
                modifiers.Add(EModifierKeys.Alt);
            if (modifierKey.Ctrl && key != KeyboardKeys.ControlKey && key != KeyboardKeys.LControlKey && key != KeyboardKeys.RControlKey)
                modifiers.Add(EModifierKeys.Ctrl);
            if (modifierKey.Shift && key != KeyboardKeys.ShiftKey && key != KeyboardKeys.LShiftKey && key != KeyboardKeys.RShiftKey)
                modifiers.Add(EModifierKeys.Shift);
            if (modifierKey.Win && key != KeyboardKeys.LWin && key != KeyboardKeys.RWin)
                modifiers.Add(EModifierKeys.Win);
            return modifiers.ToArray();
        }

        /// <summary>
        /// Whether the modifiers held are exactly the wanted ones, in any order; null wants none.
        /// </summary>
        public static bool ModifiersMatch(EModifierKeys[] held, EModifierKeys[] wanted) =>
            new HashSet<EModifierKeys>(held).SetEquals(wanted ?? new EModifierKeys[0]);

        /// <summary>
        /// Whether no colour channel differs by more than tolerance percent of 255 (a tolerance of 5
        /// needs a 95% match).
        /// </summary>
        public static bool ColorMatches(Color a, Color b, int tolerance) =>
            Math.Abs(a.R - b.R) * 100 <= tolerance * 255
            && Math.Abs(a.G - b.G) * 100 <= tolerance * 255
            && Math.Abs(a.B - b.B) * 100 <= tolerance * 255;

        #endregion

        #region Timing

        /// <summary>
        /// Raises the system timer resolution to 1 ms for the rest of the process when the
        /// PrecisionBoost setting is on. The app calls it once at start, after loading the settings.
        /// </summary>
        public static void ApplyPrecisionBoost()
        {
            if (AppSettings.Settings.PrecisionBoost) NativeMethods.timeBeginPeriod(1);
        }

        #endregion

        #region AMC scripts

        /// <summary>
        /// Reads an AMC script, one command a line; header lines ("[...]", "key=value") are
        /// skipped. The count after a key or button command repeats it. A line that cannot be read
        /// throws a FormatException naming its line number.
        /// </summary>
        public static IMacroAction[] AMCToMacroAction(string path)
        {
            var actions = new List<IMacroAction>();
            string[] lines = File.ReadAllLines(path);
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i].Trim();
                if (line.Length == 0 || line.StartsWith("[") || line.Contains("=")) continue;

                string[] parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    AMCLineToActions(parts, actions);
                }
                catch (Exception ex) when (ex is FormatException || ex is IndexOutOfRangeException || ex is OverflowException)
                {
                    throw new FormatException($"Line {i + 1} of the AMC script could not be read: {line}", ex);
                }
            }
            return actions.ToArray();
        }

        private static void AMCLineToActions(string[] parts, List<IMacroAction> actions)
        {
            int Number(int index) => int.Parse(parts[index], CultureInfo.InvariantCulture);

            switch (parts[0].ToLowerInvariant())
            {
                case "keydown":
                case "keyup":
                    var keyAction = new KeyboardKeyAction
                    {
                        KeyboardKey = (KeyboardKeys)checked((ushort)Number(1)),
                        KeyMethod = parts[0].ToLowerInvariant() == "keydown" ? EKeyPressMethods.Down : EKeyPressMethods.Up
                    };
                    Repeat(keyAction, Number(2), actions);
                    break;
                case "leftdown": MouseButton(MouseKeys.MouseLeft, EKeyPressMethods.Down, Number(1), actions); break;
                case "leftup": MouseButton(MouseKeys.MouseLeft, EKeyPressMethods.Up, Number(1), actions); break;
                case "rightdown": MouseButton(MouseKeys.MouseRight, EKeyPressMethods.Down, Number(1), actions); break;
                case "rightup": MouseButton(MouseKeys.MouseRight, EKeyPressMethods.Up, Number(1), actions); break;
                case "middledown": MouseButton(MouseKeys.MouseMiddle, EKeyPressMethods.Down, Number(1), actions); break;
                case "middleup": MouseButton(MouseKeys.MouseMiddle, EKeyPressMethods.Up, Number(1), actions); break;
                case "wheelup": MouseButton(MouseKeys.MouseWheelUp, EKeyPressMethods.Press, Number(1), actions); break;
                case "wheeldown": MouseButton(MouseKeys.MouseWheelDown, EKeyPressMethods.Press, Number(1), actions); break;
                case "mover":
                case "moveto":
                    if (parts.Length != 3) throw new FormatException();
                    actions.Add(new MouseMoveAction
                    {
                        MouseMoveMethod = parts[0].ToLowerInvariant() == "mover" ? MousePositioning.Relative : MousePositioning.Absolute,
                        MousePos = new Point(Number(1), Number(2))
                    });
                    break;
                case "delay":
                    if (parts.Length != 3 || parts[2].ToLowerInvariant() != "ms") throw new FormatException();
                    actions.Add(new WaitAction { SleepAmount = Number(1) });
                    break;
                default:
                    throw new FormatException();
            }
        }

        private static void MouseButton(MouseKeys key, EKeyPressMethods method, int count, List<IMacroAction> actions) =>
            Repeat(new MouseKeyAction { MouseKey = key, KeyMethod = method, ScrollAmount = 120 }, count, actions);

        private static void Repeat(IMacroAction action, int count, List<IMacroAction> actions)
        {
            if (count < 1) throw new FormatException();
            for (int i = 0; i < count; i++) actions.Add((IMacroAction)action.Clone());
        }

        #endregion

        #region File associations

        /// <summary>
        /// Registers the extension for the current user (HKCU\Software\Classes), opening it with
        /// the executable.
        /// </summary>
        public static void AssociateFileType(string extension, string description, string progId, string exePath)
        {
            using (var ext = Registry.CurrentUser.CreateSubKey(@"Software\Classes\" + extension))
                ext.SetValue("", progId);
            using (var prog = Registry.CurrentUser.CreateSubKey(@"Software\Classes\" + progId))
            {
                prog.SetValue("", description);
                using (var icon = prog.CreateSubKey("DefaultIcon"))
                    icon.SetValue("", "\"" + exePath + "\",0");
                using (var command = prog.CreateSubKey(@"shell\open\command"))
                    command.SetValue("", "\"" + exePath + "\" \"%1\"");
            }
        }

        /// <summary>
        /// Tells the shell that file associations changed.
        /// </summary>
        public static void RefreshAssociations()
        {
            const int SHCNE_ASSOCCHANGED = 0x08000000;
            const uint SHCNF_IDLIST = 0;
            NativeMethods.SHChangeNotify(SHCNE_ASSOCCHANGED, SHCNF_IDLIST, IntPtr.Zero, IntPtr.Zero);
        }

        #endregion
    }
}
