using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using QuavoLin.Core;
using QuavoLin.Core.Abstracts;
using QuavoLin.Core.Enums;
using QuavoLin.Core.MacroActions;
using QuavoLin.CSInputs.Enums;
using QuavoLin.CSInputs.ReadInput;
using QuavoLin.CSInputs.Structs;
using QuavoLin.UI.CustomControls;
using QuavoLin.UI.Helpers;
using QuavoLin.UI.Models;

namespace QuavoLin.UI.Windows
{
    /// <summary>
    /// Interaction logic for MacroEditor.xaml
    /// </summary>
    public partial class MacroEditor : TGWindow
    {
        /// <summary>
        /// The macro built by Save; set only when the dialog returns true.
        /// </summary>
        public MacroModel Macro { get; private set; }

        private readonly MacroEditorViewModel model;

        /// <summary>
        /// The macro being edited, or null for a new one. It is left untouched.
        /// </summary>
        private readonly MacroModel oldMacro;

        public MacroEditor(MacroModel macro = null)
        {
            InitializeComponent();

            oldMacro = macro;
            model = new MacroEditorViewModel(macro);

            // The method combo boxes are filled here and read back on Save: both kinds share
            // TriggerMethod, which has no change notification.
            cbKeyMethod.SelectedIndex = model.TriggerType == 0 ? model.TriggerMethod : 0;
            cbPixelMethod.SelectedIndex = model.TriggerType == 1 ? model.TriggerMethod : 0;

            // Clones, so Cancel leaves the macro's own actions as they were. Null actions (types
            // this version cannot read) are dropped.
            if (macro != null)
                foreach (IMacroAction action in macro.MacroTrigger.MacroActions.Where(t => t != null))
                    lstActions.ItemData.Add((IMacroAction)action.Clone());

            DataContext = model;

            AppSettings.InputListener.KeyboardInputs += KeyboardHookForColorAndPosition;
            AppSettings.InputListener.KeyboardInputs += RecordKeyboardListener;
            AppSettings.InputListener.MouseInputs += RecordMouseListener;
            Closed += (s, e) =>
            {
                RemoveListeners();
                AppSettings.InputListener.KeyboardInputs -= KeyboardHookForColorAndPosition;
                AppSettings.InputListener.KeyboardInputs -= RecordKeyboardListener;
                AppSettings.InputListener.MouseInputs -= RecordMouseListener;
                model.IsRecording = false;
            };
        }

        #region Key capture

        /// <summary>
        /// Clicking again cancels the capture. The button takes no focus, so Space and Enter are
        /// captured instead of clicking it.
        /// </summary>
        private void SetListening(bool listening)
        {
            model.IsListeningForKeys = listening;
            btnCapture.Content = listening ? "Cancel" : "Capture Key";
            RemoveListeners();
            if (listening)
            {
                AppSettings.InputListener.KeyboardInputs += keyboardInputListener;
                AppSettings.InputListener.MouseInputs += mouseInputListener;
            }
        }

        private void RemoveListeners()
        {
            AppSettings.InputListener.KeyboardInputs -= keyboardInputListener;
            AppSettings.InputListener.MouseInputs -= mouseInputListener;
        }

        /// <summary>
        /// Takes the key on key up. The key is set before KeyModifiers, whose setter is what
        /// refreshes KeyString.
        /// </summary>
        private void keyboardInputListener(KeyboardData data, ref ModifierKey modifierKey)
        {
            if (data.Flags != KeyFlags.KeyUp) return;

            var modifiers = Utilities.GetEModifierKeys(ref modifierKey, data.Key);
            SetListening(false);
            model.MouseKey = MouseKeys.None;
            model.KeyboardKey = data.Key;
            model.KeyModifiers = modifiers.ToList();
        }

        private void mouseInputListener(MouseData data, ref ModifierKey modifierKey)
        {
            // The click that cancels the capture is not a key.
            if (btnCapture.IsMouseOver && data.Key == MouseKeys.MouseLeft) return;
            if (data.Flags != KeyFlags.KeyUp) return;

            var modifiers = Utilities.GetEModifierKeys(ref modifierKey, KeyboardKeys.None);
            SetListening(false);
            model.KeyboardKey = KeyboardKeys.None;
            model.MouseKey = data.Key;
            model.KeyModifiers = modifiers.ToList();
        }

        /// <summary>
        /// Alt+X takes the cursor position for the pixel trigger, Alt+C the position and its
        /// colour. Not while a window opened from here (the action selector) takes them itself.
        /// </summary>
        private void KeyboardHookForColorAndPosition(KeyboardData data, ref ModifierKey modifierKey)
        {
            if (model.TriggerType != 1 || OwnedWindows.Count > 0 || !modifierKey.Alt || data.Flags != KeyFlags.KeyDown) return;
            if (data.Key != KeyboardKeys.X && data.Key != KeyboardKeys.C) return;

            var cursorPosition = NativeMethods.GetMousePosition();
            model.PositionX = cursorPosition.X;
            model.PositionY = cursorPosition.Y;
            if (data.Key == KeyboardKeys.C)
                model.ColorString = Utilities.ColorToHex(Utilities.GetColorAt(cursorPosition.X, cursorPosition.Y));
        }

        #endregion

        #region Recording

        /// <summary>
        /// Time since the previous recorded input; stopped until the first one.
        /// </summary>
        private readonly Stopwatch recordTimer = new Stopwatch();

        /// <summary>
        /// Set while the record key that switched recording is held, so its key up is not
        /// recorded either.
        /// </summary>
        private bool recordKeyHeld;

        /// <summary>
        /// The keys and buttons whose Down was recorded and whose Up was not yet.
        /// </summary>
        private readonly HashSet<object> recordedDowns = new HashSet<object>();

        private static readonly KeyboardKeys[] modifierKeys =
        {
            KeyboardKeys.Menu, KeyboardKeys.LMenu, KeyboardKeys.RMenu, KeyboardKeys.ControlKey, KeyboardKeys.LControlKey, KeyboardKeys.RControlKey,
            KeyboardKeys.ShiftKey, KeyboardKeys.LShiftKey, KeyboardKeys.RShiftKey, KeyboardKeys.LWin, KeyboardKeys.RWin
        };

        private void SetRecording(bool recording)
        {
            model.IsRecording = recording;
            btnRecord.Content = recording ? "Stop Recording" : "Record";
            recordTimer.Reset();
            recordedDowns.Clear();
        }

        /// <summary>
        /// The record key, on key down, switches recording from anywhere; other keys are recorded
        /// while it is on.
        /// </summary>
        private void RecordKeyboardListener(KeyboardData data, ref ModifierKey modifierKey)
        {
            KeyboardKeys recordKey = AppSettings.Settings.RecordKey;
            if (recordKey != KeyboardKeys.None && data.Key == recordKey)
            {
                if (data.Flags == KeyFlags.KeyDown && Utilities.ModifiersMatch(Utilities.GetEModifierKeys(ref modifierKey, recordKey), AppSettings.Settings.RecordKeyModifiers))
                {
                    recordKeyHeld = true;
                    // The record key's modifiers, pressed just before it, are dropped with the waits
                    // before them.
                    var items = lstActions.ItemData;
                    while (model.IsRecording && items.LastOrDefault() is KeyboardKeyAction last
                        && last.KeyMethod == EKeyPressMethods.Down && modifierKeys.Contains(last.KeyboardKey))
                    {
                        items.RemoveAt(items.Count - 1);
                        if (items.LastOrDefault() is WaitAction) items.RemoveAt(items.Count - 1);
                    }
                    SetRecording(!model.IsRecording);
                    return;
                }
                if (data.Flags == KeyFlags.KeyUp && recordKeyHeld)
                {
                    recordKeyHeld = false;
                    return;
                }
            }

            if (model.IsRecording)
                Record(new KeyboardKeyAction { KeyboardKey = data.Key, KeyMethod = data.Flags == KeyFlags.KeyDown ? EKeyPressMethods.Down : EKeyPressMethods.Up }, data.Key, data.Flags);
        }

        /// <summary>
        /// Mouse buttons are recorded at the cursor. The clicks on the record button that switch
        /// recording are not.
        /// </summary>
        private void RecordMouseListener(MouseData data, ref ModifierKey modifierKey)
        {
            if (!model.IsRecording || btnRecord.IsMouseOver) return;

            Record(new MouseKeyAction
            {
                MouseKey = data.Key,
                KeyMethod = data.Flags == KeyFlags.KeyDown ? EKeyPressMethods.Down : EKeyPressMethods.Up,
                // One wheel notch; only the wheel keys use it.
                ScrollAmount = 120,
                MouseMoveMethod = MousePositioning.Absolute,
                MousePos = NativeMethods.GetMousePosition()
            }, data.Key, data.Flags);
        }

        /// <summary>
        /// Appends the action after a wait for the time since the previous recorded input. An Up is
        /// recorded only after its Down.
        /// </summary>
        private void Record(IMacroAction action, object key, KeyFlags flags)
        {
            if (flags == KeyFlags.KeyDown) recordedDowns.Add(key);
            else if (!recordedDowns.Remove(key)) return;

            if (recordTimer.IsRunning && recordTimer.ElapsedMilliseconds > 0)
                lstActions.ItemData.Add(new WaitAction { SleepAmount = (int)recordTimer.ElapsedMilliseconds });
            recordTimer.Restart();

            lstActions.ItemData.Add(action);
            lstActions.IsSaved = false;
            lstActions.RefreshList();
        }

        #endregion

        #region Events

        private void RecordClick(object sender, RoutedEventArgs e)
        {
            SetRecording(!model.IsRecording);
        }

        private void TriggerTypeChanged(object sender, SelectionChangedEventArgs e)
        {
            pnlKeyTrigger.Visibility = cbTriggerType.SelectedIndex == 0 ? Visibility.Visible : Visibility.Collapsed;
            pnlPixelTrigger.Visibility = cbTriggerType.SelectedIndex == 1 ? Visibility.Visible : Visibility.Collapsed;
        }

        private void CaptureKeyClick(object sender, RoutedEventArgs e)
        {
            SetListening(!model.IsListeningForKeys);
        }

        private void ColorToleranceInfoClick(object sender, RoutedEventArgs e)
        {
            MessageHelper.ShowColorToleranceInfoMessage();
        }

        private void SaveClick(object sender, RoutedEventArgs e)
        {
            if (model.TriggerType == 0 && model.KeyboardKey == KeyboardKeys.None && model.MouseKey == MouseKeys.None)
            {
                Messenger.New("Please select a keyboard or mouse key to trigger the macro.", "No Key Selected");
                return;
            }
            // A macro saved without actions cannot be loaded back.
            if (lstActions.ItemData.Count < 1)
            {
                Messenger.New("Please add at least one action to the macro.", "No Actions");
                return;
            }

            IMacroAction[] actions = lstActions.ItemData.ToArray();
            ActionHelper.GetInvalidActions(actions);
            lstActions.RefreshList();
            if (actions.Any(t => !string.IsNullOrEmpty((t as KeyboardKeyAction)?.Error ?? (t as MouseKeyAction)?.Error))
                && !Messenger.New("Some actions have errors (see the marked actions). Do you want to save the macro anyway?", "Warning", "Yes", "No"))
                return;

            model.TriggerMethod = model.TriggerType == 0 ? cbKeyMethod.SelectedIndex : cbPixelMethod.SelectedIndex;
            try
            {
                Macro = model.ModelToMacroTrigger();
            }
            catch (Exception)
            {
                // ColorTranslator.FromHtml throws on a colour it cannot read.
                Messenger.New("Please enter a valid color, e.g. #FF0000.", "Invalid Color");
                return;
            }
            Macro.MacroTrigger.MacroActions.AddRange(actions);
            Macro.IsEnable = oldMacro?.IsEnable ?? true;

            DialogResult = true;
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        #endregion
    }
}
