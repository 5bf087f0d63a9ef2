/*
 * A settings dialog that copies the shared AppSettings.Settings into a SettingsViewModel, binds
 * the window to it, and writes the values back when Save is pressed. The record and activation
 * hotkeys are captured by subscribing a handler to the global AppSettings.InputListener keyboard
 * event. The handler unsubscribes after the first key release, and closing the window unsubscribes
 * it as well. Saving persists the values through Utilities.SaveSettings and offers a restart when
 * Precision Boost differs from its value when the window opened.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using QuavoLin.Core;
using QuavoLin.Core.Enums;
using QuavoLin.Core.Models;
using QuavoLin.CSInputs.ReadInput;
using QuavoLin.UI.CustomControls;
using QuavoLin.UI.Helpers;
using QuavoLin.UI.Models;

namespace QuavoLin.UI.Windows
{
    /// <summary>
    /// Interaction logic for Settings.xaml
    /// </summary>
    public partial class Settings : TGWindow
    {
        /// <summary>
        /// Precision Boost as it was when the window opened; SaveSettings compares against it to
        /// decide whether to offer a restart.
        /// </summary>
        private bool currentBoostSettings = false;

        private SettingsViewModel model = new SettingsViewModel();
        public Settings()
        {
            InitializeComponent();

            // The model is filled before DataContext is set, so the first binding pass already
            // shows the stored values.
            settingsToViewModel();

            // Set checked event now
            cbAssociateFiles.Checked += (object s, RoutedEventArgs e) =>
            {
                // Fail to associate
                if (!IOHelper.AssociateQuavoLinProjects()) cbAssociateFiles.IsChecked = false;
            };

            currentBoostSettings = model.PrecisionBoost;

            DataContext = model;

           btnHelp.Click += BtnHelp_Click;
            // A capture still waiting for its key ends with the window.
            Closed += (s, e) => RemoveListeners();
        }

        /// <summary>
        /// Only shows an explanatory message and changes no setting.
        /// </summary>
        private void BtnHelp_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Messenger.New("What is Precision Boost?\r\n\r\nPrecision Boost increases QuavoLin's execution speed by up to 7 times, making inputs faster and more consistent." + "\r\n\r\nHowever, some games may miss very rapid inputs, especially if they're not optimized to handle fast key or mouse events.\r\n\r\nTo avoid issues, add small WaitActions between actions when needed.", "Precision Boost", "Got it!");
        }

        /// <summary>
        /// Modifier arrays become lists for the model, and a null array stays null.
        /// </summary>
        private void settingsToViewModel()
        {
            model.EnableOnStart = AppSettings.Settings.EnableOnStart;
            model.LoadLastMacroOnStart = AppSettings.Settings.LoadLastMacroOnStart;
            model.HideToTrayWhenMinimized = AppSettings.Settings.HideToTrayWhenMinimized;
            model.PlayOnOffAudio = AppSettings.Settings.PlayOnOffAudio;
            model.ActivationKey = AppSettings.Settings.ActivationKey;
            model.ActivationKeyModifiers = AppSettings.Settings.ActivationKeyModifiers?.ToList();
            model.PrecisionBoost = AppSettings.Settings.PrecisionBoost;
            model.RecordKey = AppSettings.Settings.RecordKey;
            model.RecordKeyModifiers = AppSettings.Settings.RecordKeyModifiers?.ToList();
            model.RunAsAdmin = AppSettings.Settings.RunAsAdmin;
        }

        /// <summary>
        /// This is the reverse of settingsToViewModel. It changes only the in-memory shared
        /// settings; SaveSettings writes them to storage afterwards.
        /// </summary>
        private void ViewModelToSettings()
        {
            AppSettings.Settings.EnableOnStart = model.EnableOnStart;
            AppSettings.Settings.LoadLastMacroOnStart = model.LoadLastMacroOnStart;
            AppSettings.Settings.PlayOnOffAudio = model.PlayOnOffAudio;
            AppSettings.Settings.HideToTrayWhenMinimized = model.HideToTrayWhenMinimized;
            AppSettings.Settings.PrecisionBoost = model.PrecisionBoost;
            AppSettings.Settings.ActivationKeyModifiers = model.ActivationKeyModifiers?.ToArray();
            AppSettings.Settings.ActivationKey = model.ActivationKey;
            AppSettings.Settings.RecordKeyModifiers = model.RecordKeyModifiers?.ToArray();
            AppSettings.Settings.RecordKey = model.RecordKey;
            AppSettings.Settings.RunAsAdmin = model.RunAsAdmin;
        }

        #region Events
        /// <summary>
        /// Toggles capture of the record key. Starting a capture clears the activation flag, so at
        /// most one flag is set when the listener fires. Stopping a capture unsubscribes the
        /// handler.
        /// </summary>
        private void recordInputClick(object sender, RoutedEventArgs e)
        {
            model.IsListeningForRecordKey = !model.IsListeningForRecordKey;
            if (model.IsListeningForRecordKey)
            {
                model.IsListeningForActivationKey = false;
                AppSettings.InputListener.KeyboardInputs += keyboardInputListener;
            }
            else
                RemoveListeners();
        }

        private void activationInputClick(object sender, RoutedEventArgs e)
        {
            model.IsListeningForActivationKey = !model.IsListeningForActivationKey;
            if (model.IsListeningForActivationKey)
            {
                model.IsListeningForRecordKey = false;
                AppSettings.InputListener.KeyboardInputs += keyboardInputListener;
            }
            else
                RemoveListeners();
        }
        private void RemoveListeners()
        {
            AppSettings.InputListener.KeyboardInputs -= keyboardInputListener;
        }

        /// <summary>
        /// Acts only on a key release, taking the released key plus the modifiers held at that
        /// moment. The handler unsubscribes first, so a single release ends the capture whichever
        /// branch follows.
        /// </summary>
        private void keyboardInputListener(CSInputs.Structs.KeyboardData data, ref ModifierKey modifierKey)
        {
            if (data.Flags != CSInputs.Enums.KeyFlags.KeyUp) return;
            RemoveListeners();
            var modifiers = Utilities.GetEModifierKeys(ref modifierKey, CSInputs.Enums.KeyboardKeys.None);

            if (model.IsListeningForRecordKey)
            {
                model.IsListeningForRecordKey = false;
                // Only the key is compared, not the modifiers, so the same key with different
                // modifiers is still refused. After a refusal the previous record key stays in
                // place.
                if (data.Key == model.ActivationKey)
                {
                    Messenger.New("The record key cannot use the same keys as the activation key.", "Warning", "OK");
                    return;
                }
                model.RecordKey = data.Key;
                model.RecordKeyModifiers = modifiers.ToList();
            }
            if (model.IsListeningForActivationKey)
            {
                model.IsListeningForActivationKey = false;
                if (data.Key == model.RecordKey)
                {
                    Messenger.New("The activation key cannot use the same keys as the record key.", "Warning", "OK");
                    return;
                }
                model.ActivationKey = data.Key;
                model.ActivationKeyModifiers = modifiers.ToList();
            }
        }

        /// <summary>
        /// The shared settings are overwritten before the write is attempted. After a failed write
        /// they already hold the new values, and the window stays open for another try.
        /// </summary>
        private void SaveSettings(object sender, RoutedEventArgs e)
        {
            ViewModelToSettings();
            if (!Utilities.SaveSettings())
            {
                Messenger.New("Failed to save settings. \r\nPlease check if \"settings\" file is read-only or if you have permission to write to it.", "Error", "OK");
                return;
            }
            // The restart question is asked only when the boost option differs from its value at
            // open, because && skips the message box otherwise.
            if (currentBoostSettings != model.PrecisionBoost
                && Messenger.New("QuavoLin needs to be restarted for changes in the 'Precision Boost' option to take effect.\r\n\r\nWould you like to restart now?", "Restart?", "Yes", "No"))
            {
                // Restart launches a new instance, and Shutdown then closes this WPF application.
                System.Windows.Forms.Application.Restart();
                System.Windows.Application.Current.Shutdown();
            }
            DialogResult = true;
        }

        /// <summary>
        /// Replaces the shared settings object immediately, before any Save, and then reloads the
        /// model from the new defaults.
        /// </summary>
        private void LoadDefaultSettings(object sender, RoutedEventArgs e)
        {
            AppSettings.Settings = new SettingsModel();
            settingsToViewModel();
        }
        #endregion
    }
}
