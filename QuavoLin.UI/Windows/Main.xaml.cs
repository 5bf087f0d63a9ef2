using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using QuavoLin.Core;
using QuavoLin.CSInputs.Enums;
using QuavoLin.CSInputs.ReadInput;
using QuavoLin.CSInputs.Structs;
using QuavoLin.UI.CustomControls;
using QuavoLin.UI.Helpers;
using QuavoLin.UI.Models;

namespace QuavoLin.UI.Windows
{
    /// <summary>
    /// Interaction logic for Main.xaml
    /// </summary>
    public partial class Main : TGWindow
    {
        private const string ProjectFilter = "QuavoLin Project (*.tgm)|*.tgm";

        /// <summary>
        /// The macros of the open project. Every model here is disposed when it leaves the list.
        /// </summary>
        private readonly ObservableCollection<MacroModel> macros = new ObservableCollection<MacroModel>();

        /// <summary>
        /// The project last opened or saved, offered again by the save dialog.
        /// </summary>
        private string currentProjectPath;

        public Main(string projectPath = null)
        {
            InitializeComponent();

            lstMacros.ItemsSource = macros;
            Closed += MainClosed;
            StateChanged += MainStateChanged;

            if (AppSettings.Settings.EnableOnStart) AppSettings.IsEnable = true;
            SetupMacroSystem();

            // A path from the command line comes first; else the last project, when asked for.
            if (string.IsNullOrEmpty(projectPath) && AppSettings.Settings.LoadLastMacroOnStart
                && File.Exists(AppSettings.Settings.LastProjectPath))
                projectPath = AppSettings.Settings.LastProjectPath;
            if (!string.IsNullOrEmpty(projectPath)) LoadProject(projectPath);
        }

        #region Macro system

        private readonly MacroSettingsViewModel macroSettings = new MacroSettingsViewModel();

        private void SetupMacroSystem()
        {
            macroSettings.Enable = AppSettings.IsEnable;
            SettingsToMacroSystem();
            pnlMacroSystem.DataContext = macroSettings;

            macroSettings.PropertyChanged += MacroSettingsChanged;
            AppSettings.IsEnableChanged += IsEnableChanged;
            AppSettings.InputListener.KeyboardInputs += ActivationKeyListener;
        }

        /// <summary>
        /// Run again after the Settings window closes, which may change the activation key or
        /// load the defaults. The key is set before its modifiers, whose setter refreshes
        /// EnableKeyString.
        /// </summary>
        private void SettingsToMacroSystem()
        {
            macroSettings.LegacyMode = AppSettings.Settings.LegacyMode;
            macroSettings.InputLimit = AppSettings.Settings.InputLimit;
            macroSettings.EnableKey = AppSettings.Settings.ActivationKey;
            macroSettings.EnableKeyModifiers = AppSettings.Settings.ActivationKeyModifiers?.ToList();
        }

        /// <summary>
        /// Enable is the global switch; LegacyMode and InputLimit are saved when they differ from
        /// the stored values, so filling the panel from the settings writes nothing.
        /// </summary>
        private void MacroSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(MacroSettingsViewModel.Enable):
                    AppSettings.IsEnable = macroSettings.Enable;
                    break;
                case nameof(MacroSettingsViewModel.LegacyMode):
                    if (AppSettings.Settings.LegacyMode == macroSettings.LegacyMode) return;
                    AppSettings.Settings.LegacyMode = macroSettings.LegacyMode;
                    Utilities.SaveSettings();
                    break;
                case nameof(MacroSettingsViewModel.InputLimit):
                    // Kept within 0..999; the corrected value comes back through here.
                    int limit = Math.Min(Math.Max(macroSettings.InputLimit, 0), 999);
                    if (limit != macroSettings.InputLimit) macroSettings.InputLimit = limit;
                    else if (AppSettings.Settings.InputLimit != limit)
                    {
                        AppSettings.Settings.InputLimit = limit;
                        Utilities.SaveSettings();
                    }
                    break;
            }
        }

        /// <summary>
        /// The panel follows the switch when it changes elsewhere, on whatever thread.
        /// </summary>
        private void IsEnableChanged(bool isEnable)
        {
            if (Dispatcher.CheckAccess()) macroSettings.Enable = isEnable;
            else Dispatcher.BeginInvoke(new Action(() => macroSettings.Enable = AppSettings.IsEnable));
        }

        /// <summary>
        /// The activation key toggles the macro system from anywhere, on key down. Not while the
        /// Settings window is open, where the key may be being captured.
        /// </summary>
        private void ActivationKeyListener(KeyboardData data, ref ModifierKey modifierKey)
        {
            KeyboardKeys key = AppSettings.Settings.ActivationKey;
            if (key == KeyboardKeys.None || data.Key != key || data.Flags != KeyFlags.KeyDown) return;
            if (!Utilities.ModifiersMatch(Utilities.GetEModifierKeys(ref modifierKey, key), AppSettings.Settings.ActivationKeyModifiers)) return;
            if (Application.Current.Windows.OfType<Settings>().Any()) return;

            AppSettings.IsEnable = !AppSettings.IsEnable;
            if (AppSettings.Settings.PlayOnOffAudio)
                (AppSettings.IsEnable ? SystemSounds.Asterisk : SystemSounds.Hand).Play();
        }

        private void LegacyModeInfoClick(object sender, RoutedEventArgs e)
        {
            MessageHelper.ShowLegacyModeInfoMessage();
        }

        private void InputLimitInfoClick(object sender, RoutedEventArgs e)
        {
            MessageHelper.ShowInputLimitInfoMessage();
        }

        #endregion

        #region Tray

        private System.Windows.Forms.NotifyIcon trayIcon;

        /// <summary>
        /// With HideToTrayWhenMinimized, a minimized Main leaves the taskbar for a tray icon.
        /// </summary>
        private void MainStateChanged(object sender, EventArgs e)
        {
            if (WindowState != WindowState.Minimized || !AppSettings.Settings.HideToTrayWhenMinimized) return;

            if (trayIcon == null)
            {
                trayIcon = new System.Windows.Forms.NotifyIcon
                {
                    Icon = IOHelper.GetIconFromResource("pack://application:,,,/QuavoLin;component/Images/app_icon_48.png")
                };
                trayIcon.Click += TrayIconClick;
            }
            Hide();
            trayIcon.Visible = true;
        }

        private void TrayIconClick(object sender, EventArgs e)
        {
            Show();
            WindowState = WindowState.Normal;
            Activate();
            trayIcon.Visible = false;
        }

        #endregion

        #region Project

        /// <summary>
        /// A file that does not load leaves the current macros in place; IOHelper has already
        /// told the user why.
        /// </summary>
        private void LoadProject(string path)
        {
            MacroModel[] loaded = IOHelper.LoadProject(path);
            if (loaded.Length < 1) return;

            foreach (MacroModel macro in macros) macro.Dispose();
            macros.Clear();
            foreach (MacroModel macro in loaded) macros.Add(macro);

            RememberProject(path);
        }

        /// <summary>
        /// Kept in the settings for LoadLastMacroOnStart.
        /// </summary>
        private void RememberProject(string path)
        {
            currentProjectPath = path;
            AppSettings.Settings.LastProjectPath = path;
            Utilities.SaveSettings();
        }

        private void OpenProjectClick(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog { Title = "Open Project", Filter = ProjectFilter };
            if (dialog.ShowDialog(this) == true) LoadProject(dialog.FileName);
        }

        private void SaveProjectClick(object sender, RoutedEventArgs e)
        {
            // A project without macros cannot be loaded back.
            if (macros.Count < 1)
            {
                Messenger.New("There is no macro to save.", "Warning", "OK");
                return;
            }

            var dialog = new SaveFileDialog { Title = "Save Project", Filter = ProjectFilter, DefaultExt = ".tgm" };
            if (currentProjectPath != null)
            {
                dialog.InitialDirectory = Path.GetDirectoryName(currentProjectPath);
                dialog.FileName = Path.GetFileName(currentProjectPath);
            }

            if (dialog.ShowDialog(this) == true && IOHelper.SaveProject(dialog.FileName, macros, UIHelper.Version))
                RememberProject(dialog.FileName);
        }

        #endregion

        #region Macros

        private void NewMacroClick(object sender, RoutedEventArgs e)
        {
            var editor = new MacroEditor();
            if (editor.ShowDialog() != true) return;

            macros.Add(editor.Macro);
            lstMacros.SelectedItem = editor.Macro;
        }

        /// <summary>
        /// The editor builds a new model, so the edited one is replaced in place and disposed.
        /// </summary>
        private void EditMacro(MacroModel macro)
        {
            if (macro == null) return;

            var editor = new MacroEditor(macro);
            if (editor.ShowDialog() != true) return;

            macros[macros.IndexOf(macro)] = editor.Macro;
            macro.Dispose();
            lstMacros.SelectedItem = editor.Macro;
        }

        private void EditMacroClick(object sender, RoutedEventArgs e)
        {
            EditMacro(lstMacros.SelectedItem as MacroModel);
        }

        private void MacroDoubleClick(object sender, MouseButtonEventArgs e)
        {
            EditMacro((sender as ListViewItem)?.DataContext as MacroModel);
        }

        private void DeleteMacroClick(object sender, RoutedEventArgs e)
        {
            if (!(lstMacros.SelectedItem is MacroModel macro)) return;
            if (!Messenger.New($"Do you want to delete the macro \"{macro.MacroName}\"?", "Delete Macro", "Yes", "No")) return;

            macros.Remove(macro);
            macro.Dispose();
        }

        #endregion

        #region Events

        private void SettingsClick(object sender, RoutedEventArgs e)
        {
            new Settings().ShowDialog();
            SettingsToMacroSystem();
        }

        private void AboutClick(object sender, RoutedEventArgs e)
        {
            new About().ShowDialog();
        }

        /// <summary>
        /// Main is the program: closing it stops every macro, and the app ends with its main
        /// window (App sets ShutdownMode).
        /// </summary>
        private void MainClosed(object sender, EventArgs e)
        {
            foreach (MacroModel macro in macros) macro.Dispose();
            AppSettings.IsEnableChanged -= IsEnableChanged;
            AppSettings.InputListener.KeyboardInputs -= ActivationKeyListener;
            trayIcon?.Dispose();
        }

        #endregion
    }
}
