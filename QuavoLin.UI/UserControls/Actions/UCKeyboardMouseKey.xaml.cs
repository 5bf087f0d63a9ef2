/*
 * Edits one macro step that presses a single keyboard key or mouse button, optionally with
 * modifier keys and, for mouse buttons, a cursor move. The key comes from one of two places: live
 * capture, where the capture button subscribes two global input handlers that each unsubscribe
 * themselves on the first key-up they accept, or a keyboard key picked in a combo box. Both paths
 * write the same bound properties and clear the other key type, so KeyString shows a single
 * choice. SaveAction turns those properties into a MouseKeyAction or KeyboardKeyAction. LoadAction
 * fills them back from a saved action and reads a relative move of 0,0 as no cursor move.
 */
using QuavoLin.CSInputs.Enums;
using QuavoLin.CSInputs.ReadInput;
using QuavoLin.CSInputs.Structs;
using QuavoLin.Core;
using QuavoLin.Core.Abstracts;
using QuavoLin.Core.Enums;
using QuavoLin.Core.MacroActions;
using QuavoLin.UI.CustomControls;
using QuavoLin.UI.Helpers;
using QuavoLin.UI.Windows;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Point = System.Drawing.Point;

namespace QuavoLin.UI.UserControls.Actions
{
    /// <summary>
    /// Keyboard/Mouse Key Macro UserControl
    /// </summary>
    public partial class UCKeyboardMouseKey : MacroActionUIBase
    {
        /// <summary>
        /// Matches any run of characters other than digits and '-', or any run of '-' that is not
        /// at the start of the tested text. So "-12" and "7" pass, while "1-2" and "x" match and
        /// are rejected. Only the tested string is checked, so each typed character is judged on
        /// its own.
        /// </summary>
        private Regex regex = new Regex("[^0-9-]+|(?<!^)-+"); //regex that matches disallowed text

        public override Type ActionType => typeof(KeyboardKeyAction);

        private bool isListeningForKeys;

        public bool IsListeningForKeys
        {
            get { return isListeningForKeys; }
            set
            {
                isListeningForKeys = value;
                // Locks the parent window's action list during capture and unlocks it when capture
                // ends. The cast in ParentWindow requires the control to sit inside an
                // ActionSelector window, so setting this while the control is not hosted fails.
                ParentWindow.lstActions.IsEnabled = !value;
                OnPropertyChanged(nameof(IsListeningForKeys));
            }
        }

        private KeyboardKeys keyboardKey;

        public KeyboardKeys KeyboardKey
        {
            get { return keyboardKey; }
            set
            {
                keyboardKey = value;
                // Raises only KeyString, because the label depends on the key; bindings to
                // KeyboardKey itself get no change notice.
                OnPropertyChanged(nameof(KeyString));
            }
        }

        private int keyPressMethod;

        public int KeyPressMethod
        {
            get { return keyPressMethod; }
            set
            {
                keyPressMethod = value;
                OnPropertyChanged(nameof(KeyPressMethod));
            }
        }

        private MouseKeys mouseKey;

        public MouseKeys MouseKey
        {
            get { return mouseKey; }
            set
            {
                mouseKey = value;
                OnPropertyChanged(nameof(KeyString));
            }
        }

        private int mouseMoveMethod;

        public int MouseMoveMethod
        {
            get { return mouseMoveMethod; }
            set
            {
                mouseMoveMethod = value;
                OnPropertyChanged(nameof(MouseMoveMethod));
            }
        }

        private int mouseX = 0;

        public int MouseX
        {
            get { return mouseX; }
            set
            {
                mouseX = value;
                OnPropertyChanged(nameof(MouseX));
            }
        }

        private int mouseY = 0;

        public int MouseY
        {
            get { return mouseY; }
            set
            {
                mouseY = value;
                OnPropertyChanged(nameof(MouseY));
            }
        }

        private bool alsoMoveMouse;

        public bool AlsoMoveMouse
        {
            get { return alsoMoveMouse; }
            set
            {
                alsoMoveMouse = value;
                OnPropertyChanged(nameof(AlsoMoveMouse));
            }
        }

        /// <summary>
        /// Default scroll amount, copied unchanged into MouseKeyAction when a mouse action is
        /// saved.
        /// </summary>
        private short scrollAmount = 60;

        public short ScrollAmount
        {
            get { return scrollAmount; }
            set
            {
                scrollAmount = value;
                OnPropertyChanged(nameof(ScrollAmount));
            }
        }

        /// <summary>
        /// Null until a key is captured or an action with modifiers is loaded; KeyString and
        /// SaveAction both allow null.
        /// </summary>
        private List<EModifierKeys> keyModifiers;

        public List<EModifierKeys> KeyModifiers
        {
            get { return keyModifiers; }
            set
            {
                keyModifiers = value;
                OnPropertyChanged(nameof(KeyString));
            }
        }

        /// <summary>
        /// shows the final chosen key string
        /// </summary>
        public string KeyString
        {
            get
            {
                // Appends each modifier followed by " + ", then the mouse key name, then the
                // keyboard key name. With two modifiers M1 and M2 and keyboard key K, the result
                // is "M1 + M2 + K". The capture and selection paths clear the other key, so
                // normally only one key name appears.
                if (MouseKey == MouseKeys.None && KeyboardKey == KeyboardKeys.None)
                    return "No Key Selected";
                else
                {
                    string finalString = string.Empty;
                    if (keyModifiers != null)
                        for (int i = 0; i < KeyModifiers.Count; i++)
                            finalString += KeyModifiers[i].ToString() + " + ";
                    if (MouseKey != MouseKeys.None)
                        finalString += MouseKey.ToString();
                    if (KeyboardKey != KeyboardKeys.None)
                        finalString += KeyboardKey.ToString();
                    return finalString;
                }
            }
        }

        /// <summary>
        /// Parent Window's instance reference
        /// </summary>
        private ActionSelector ParentWindow => (ActionSelector)Window.GetWindow(this);

        public override string ActionName => "Mouse / Keyboard Key";

        public override string ActionIcon => "/Images/Actions/keyboard_mouse_48.png";

        public override string ActionDescription => "Sends keyboard or mouse inputs to the active window.";

        /// <summary>
        /// Mouse / Keyboard Key Macro UserControl
        /// </summary>
        public UCKeyboardMouseKey()
        {
            // Binding to itself makes the XAML bind directly to this control's properties.
            this.DataContext = this;

            InitializeComponent();

            // Sorts None first, since its predicate is false and false orders before true, then
            // the remaining keys alphabetically by name, so index 0 below selects None.
            var keys = EnumHelper.ToKeyValueList<KeyboardKeys>().OrderBy(t => t.Key != KeyboardKeys.None.ToString()).ThenBy(t => t.Key).ToList();
            cbManuelKey.ItemsSource = keys;
            cbManuelKey.DisplayMemberPath = "Key";
            cbManuelKey.SelectedValuePath = "Value";
            cbManuelKey.SelectedIndex = 0;
            // Drops the global input handlers when the control is unloaded, so an unfinished
            // capture does not leave this control subscribed.
            Unloaded += (s, e) => RemoveListeners();
        }

        public override void CursorPositionReceived(Point position)
        {
            // Received cursor positions fill the target coordinates only when the mouse action is
            // set to also move the cursor.
            if (!AlsoMoveMouse)
                return;

            MouseX = position.X;
            MouseY = position.Y;
        }

        /// <summary>
        /// Event fired when the key capture is requested
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancelCaptureClick(object sender, RoutedEventArgs e)
        {
            // The same button starts and cancels capture; toggling first lets the new state decide
            // whether to subscribe or unsubscribe.
            IsListeningForKeys = !IsListeningForKeys;
            if (IsListeningForKeys)
            {
                AppSettings.InputListener.KeyboardInputs += keyboardInputListener;
                AppSettings.InputListener.MouseInputs += mouseInputListener;
            }
            else
                RemoveListeners();
        }

        private void mouseInputListener(MouseData data, ref ModifierKey modifierKey)
        {
            if (!IsListeningForKeys) return;
            // Ignores the left-button release over the capture button itself, so clicking it to
            // cancel is not recorded as the captured key.
            if (btnCancelCapture.IsMouseOver && data.Key == MouseKeys.MouseLeft) return;
            if (data.Flags != KeyFlags.KeyUp) // only trigger on keyup, it's easier to track
                return;

            // Unsubscribing before updating state makes this the only input accepted in this
            // capture.
            RemoveListeners();
            // Converts the modifier keys held at release into the EModifierKeys list that
            // KeyString and SaveAction use.
            var keyMods = Utilities.GetEModifierKeys(ref modifierKey, KeyboardKeys.None);
            KeyboardKey = KeyboardKeys.None;

            MouseKey = data.Key;
            KeyModifiers = keyMods.ToList();
            IsListeningForKeys = false;
            // The move-mouse option applies only to mouse buttons, so it is shown here and
            // collapsed by the keyboard and manual-selection paths.
            cbMoveMouse.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Keyboard listener
        /// </summary>
        /// <param name="data"></param>
        /// <param name="modifierKey"></param>
        private void keyboardInputListener(KeyboardData data, ref ModifierKey modifierKey)
        {
            if (!IsListeningForKeys) return;
            if (data.Flags != KeyFlags.KeyUp) // only trigger on keyup, it's easier to track
                return;

            RemoveListeners();

            var keyMods = Utilities.GetEModifierKeys(ref modifierKey, KeyboardKeys.None);

            // Clears the mouse key so that SaveAction, which checks the mouse key first, produces
            // a keyboard action.
            MouseKey = MouseKeys.None;
            KeyboardKey = data.Key;
            KeyModifiers = keyMods.ToList();
            IsListeningForKeys = false;

            cbMoveMouse.Visibility = Visibility.Collapsed;
        }

        private void RemoveListeners()
        {
            AppSettings.InputListener.KeyboardInputs -= keyboardInputListener;
            AppSettings.InputListener.MouseInputs -= mouseInputListener;
        }

        /// <summary>
        /// Only allow digits on input
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NumberValidationOnPreview(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled drops the typed text when the regex finds a disallowed run.
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// Only allow digits on paste event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NumberValidationOnPaste(object sender, DataObjectPastingEventArgs e)
        {
            // Non-text pastes are left alone; a text paste is cancelled whole if any part of it is
            // disallowed.
            if (!e.DataObject.GetDataPresent(DataFormats.Text))
                return;

            if (regex.IsMatch((String)e.DataObject.GetData(DataFormats.Text)))
                e.CancelCommand();
        }

        /// <summary>
        /// Check and fix if the value entered makes sense
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NumberTextLoseFocus(object sender, RoutedEventArgs e)
        {
            // The sender must be a TextBox whose Tag, if set, holds the minimum. Empty text
            // becomes the Tag or 0, and a parsable value below the minimum is raised to it: with
            // Tag "-100", "-250" becomes "-100". Text that does not parse as int is left as typed.
            var senderTB = (TextBox)sender;

            //set to tag (min value) or 0 if empty
            if (string.IsNullOrEmpty(senderTB.Text))
                senderTB.Text = senderTB.Tag == null ? "0" : senderTB.Tag.ToString();

            if (int.TryParse(senderTB.Text, out int value))
            {
                //get the tag if exists
                if (senderTB.Tag != null)
                {
                    //if minimum limit exists (start locations can go down/negative)
                    int minimum = 0;
                    if (int.TryParse(senderTB.Tag.ToString(), out minimum))
                    {
                        if (value < minimum)
                            value = minimum;
                    }
                }

                //assign back to textbox if no minimum limit exists or value is within the limits
                senderTB.Text = value.ToString();
            }
        }

        /// <summary>
        /// Fired when a user selects a key from the list, which means they do 
        /// not want to record a key by pressing on their keyboard
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ManuelKeySelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = sender as ComboBox;

            if (cb.SelectedValue == null) return; //no selection

            // A manual pick replaces any captured key: modifiers are cleared in place and the
            // mouse key is reset. Clear raises no notice, but the MouseKey assignment after it
            // raises KeyString again, so the label drops the old modifiers.
            KeyboardKey = (KeyboardKeys)cb.SelectedValue;
            KeyModifiers?.Clear();
            MouseKey = MouseKeys.None;
            AlsoMoveMouse = false;

            cbMoveMouse.Visibility = Visibility.Collapsed;
        }

        public override IMacroAction SaveAction()
        {
            // With no key chosen, a message is shown and null is returned, so callers must handle
            // a null action.
            if (MouseKey == MouseKeys.None && KeyboardKey == KeyboardKeys.None)
            {
                Messenger.New("Please select a keyboard or mouse key.", "No Key Selected");
                return null;
            }
            else if (MouseKey != MouseKeys.None)
            {
                // A mouse key wins if both keys were set. Without a cursor move, the action stores
                // a relative 0,0 move, the marker that LoadAction reads back as no move.
                MouseKeyAction action = new MouseKeyAction()
                {
                    MouseKey = MouseKey,
                    ModifierKeys = KeyModifiers?.ToArray(),
                    KeyMethod = (QuavoLin.Core.Enums.EKeyPressMethods)KeyPressMethod,
                    ScrollAmount = ScrollAmount,
                    MouseMoveMethod = AlsoMoveMouse ? (QuavoLin.CSInputs.Enums.MousePositioning)MouseMoveMethod : QuavoLin.CSInputs.Enums.MousePositioning.Relative,
                    MousePos = AlsoMoveMouse ? new Point(MouseX, MouseY) : new Point(0, 0)
                };
                return action;
            }
            else if (KeyboardKey != KeyboardKeys.None)
            {
                // Keyboard actions carry no scroll or cursor data.
                KeyboardKeyAction action = new KeyboardKeyAction()
                {
                    KeyboardKey = KeyboardKey,
                    ModifierKeys = KeyModifiers?.ToArray(),
                    KeyMethod = (QuavoLin.Core.Enums.EKeyPressMethods)KeyPressMethod
                };
                return action;
            }
            else
                return null;
        }

        public override void LoadAction(IMacroAction action)
        {
            // Each branch resets the other key type so only the loaded key shows; an action of
            // neither type changes nothing.
            if (action is KeyboardKeyAction keyboardKeyAction)
            {
                KeyboardKey = keyboardKeyAction.KeyboardKey;
                MouseKey = MouseKeys.None;
                KeyModifiers = keyboardKeyAction.ModifierKeys?.ToList();
                KeyPressMethod = (int)keyboardKeyAction.KeyMethod;
                AlsoMoveMouse = false;
            }

            if (action is MouseKeyAction mouseKeyAction)
            {
                // Any absolute move, or a relative move other than 0,0, counts as a cursor move;
                // relative 0,0 matches what SaveAction writes when moving is off.
                AlsoMoveMouse = !(mouseKeyAction.MouseMoveMethod == MousePositioning.Relative && mouseKeyAction.MousePos.X == 0 && mouseKeyAction.MousePos.Y == 0);
                cbMoveMouse.Visibility = Visibility.Visible;

                MouseKey = mouseKeyAction.MouseKey;
                KeyboardKey = KeyboardKeys.None;
                KeyModifiers = mouseKeyAction.ModifierKeys?.ToList();
                KeyPressMethod = (int)mouseKeyAction.KeyMethod;
                ScrollAmount = mouseKeyAction.ScrollAmount;
                // When no move was stored, the method selector falls back to Absolute rather than
                // showing the stored Relative marker.
                MouseMoveMethod = AlsoMoveMouse ? (int)mouseKeyAction.MouseMoveMethod : (int)MousePositioning.Absolute;
                MouseX = mouseKeyAction.MousePos.X;
                MouseY = mouseKeyAction.MousePos.Y;
            }
        }
    }
}
