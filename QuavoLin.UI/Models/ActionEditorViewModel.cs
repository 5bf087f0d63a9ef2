/*
 * Holds the editable state of one macro action for an editor form and converts it in both
 * directions. MacroActionToModel unpacks a concrete IMacroAction into flat properties, and
 * ModelToMacroAction builds a new action from them. InputType selects which properties matter: 0
 * mouse move, 1 mouse or keyboard key, 2 wait, 3 text, 4 action group. Properties with backing
 * fields raise PropertyChanged so bindings refresh, but the auto-properties do not. The
 * constructor calls MacroActionToModel when it is given an action, so an editor can open on an
 * existing action and read a new one back on save.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using QuavoLin.CSInputs.Enums;
using QuavoLin.Core.Enums;
using QuavoLin.Core.Abstracts;
using QuavoLin.Core.MacroActions;
using System.Drawing;
using System.Windows.Documents;
using System.Collections.ObjectModel;

namespace QuavoLin.UI.Models
{
    public class ActionEditorViewModel : INotifyPropertyChanged
    {
        private bool isListeningForKeys = false;
        /// <summary>
        /// Null when no modifiers were loaded; KeyString and both action builders allow for that.
        /// </summary>
        private List<EModifierKeys> keyModifiers;
        private string groupName;

        /// <summary>
        /// Chooses the branch in ModelToMacroAction and is set by MacroActionToModel; any value
        /// outside 0–4 makes ModelToMacroAction return null.
        /// </summary>
        public int InputType { get; set; } = 0;

        public int MouseMoveMethod { get; set; } = 0;
        private short scrollAmount = 60;
        private int mouseX = 0;
        private int mouseY = 0;

        public int KeyPressMethod { get; set; } = 0;

        public bool AlsoMoveMouse { get; set; } = false;

        public int WaitAmount { get; set; } = 1;

        public string TextInput { get; set; } = "Type your text here!";

        private int groupLoopOption = 0;
        private int groupLoopCount = 1;

        /// <summary>
        /// This is a public field, not a property. MacroActionToModel replaces the whole collection
        /// when it loads a group, so code still holding the old instance stops seeing changes.
        /// ModelToMacroAction copies the current collection into an array.
        /// </summary>
        public ObservableCollection<IMacroAction> GroupActions = new ObservableCollection<IMacroAction>();

        public short ScrollAmount
        {
            get => scrollAmount;
            set
            {
                scrollAmount = value;
                OnPropertyChanged();
            }
        }

        public int MouseX
        {
            get => mouseX;
            set
            {
                mouseX = value;
                OnPropertyChanged();
            }
        }
        public int MouseY
        {
            get => mouseY;
            set
            {
                mouseY = value;
                OnPropertyChanged();
            }
        }
        public bool IsListeningForKeys
        {
            get => isListeningForKeys;
            set
            {
                isListeningForKeys = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// For modifiers A and B with key K this yields "A + B + K": each modifier is followed by "
        /// + ", then the mouse key and the keyboard key are appended, with no separator between
        /// them if both are set. With neither key set, the modifiers are ignored and a fixed
        /// placeholder is returned.
        /// </summary>
        public string KeyString
        {
            get
            {

                if (MouseKey == MouseKeys.None && KeyboardKey == KeyboardKeys.None) return "No Key Selected";
                string text = string.Empty;
                if (keyModifiers != null)
                {
                    for (int i = 0; i < KeyModifiers.Count; i++)
                    {
                        text += KeyModifiers[i].ToString() + " + ";
                    }
                }
                if (MouseKey != MouseKeys.None) text += MouseKey.ToString();
                if (KeyboardKey != KeyboardKeys.None) text += KeyboardKey.ToString();
                return text;
            }
        }
        /// <summary>
        /// The setter raises a change for KeyString rather than for KeyModifiers, because the label
        /// is built from this list. MouseKey and KeyboardKey raise no notification of their own.
        /// </summary>
        public List<EModifierKeys> KeyModifiers
        {
            get => keyModifiers;
            set
            {
                keyModifiers = value;
                OnPropertyChanged("KeyString");
            }
        }
        public MouseKeys MouseKey { get; set; }
        public KeyboardKeys KeyboardKey { get; set; }

        public string GroupName
        {
            get => groupName;
            set
            {
                groupName = value;
                OnPropertyChanged();
            }
        }
        public int GroupLoopOption
        {
            get => groupLoopOption;
            set
            {
                groupLoopOption = value;
                OnPropertyChanged();
            }
        }
        public int GroupLoopCount
        {
            get => groupLoopCount;
            set
            {
                groupLoopCount = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// With no action, every property keeps its default, so the editor starts as a mouse move
        /// to 0, 0.
        /// </summary>
        public ActionEditorViewModel(IMacroAction macro = null)
        {
            if (macro != null)
                MacroActionToModel(macro);
        }

        /// <summary>
        /// Builds a new action from the current state. It returns null when InputType is out of
        /// range, or when type 1 has neither a mouse key nor a keyboard key.
        /// </summary>
        public IMacroAction ModelToMacroAction()
        {
            switch (InputType)
            {
                // Mouse Move
                case 0:
                    var moveInput = new MouseMoveAction();
                    moveInput.MouseMoveMethod = (MousePositioning)MouseMoveMethod;
                    moveInput.MousePos = new Point(MouseX, MouseY);
                    return moveInput;

                // Mouse+Keyboard
                case 1:
                    // A mouse key takes precedence: if both keys are set, only a mouse key action
                    // is built and KeyboardKey is dropped.
                    MouseKeyAction mouseInput;
                    // Mouse+Keyboard
                    if (MouseKey != MouseKeys.None)
                    {
                        mouseInput = new MouseKeyAction();
                        mouseInput.KeyMethod = (EKeyPressMethods)KeyPressMethod;
                        mouseInput.MouseKey = MouseKey;
                        mouseInput.ModifierKeys = KeyModifiers?.ToArray();
                        mouseInput.ScrollAmount = ScrollAmount;
                        if (AlsoMoveMouse)
                        {
                            mouseInput.MouseMoveMethod = (MousePositioning)MouseMoveMethod;
                            mouseInput.MousePos = new Point(MouseX, MouseY);
                            return mouseInput;
                        }
                        // Without AlsoMoveMouse, a relative move of (0, 0) means no movement.
                        // MacroActionToModel reads exactly that pair back as AlsoMoveMouse false,
                        // so an action that really has a relative (0, 0) move also reloads
                        // unchecked.
                        mouseInput.MouseMoveMethod = MousePositioning.Relative;
                        mouseInput.MousePos = new Point(0, 0);
                        return mouseInput;
                    }
                    // Keyboard only
                    else if (KeyboardKey != KeyboardKeys.None)
                    {
                        var kInput = new KeyboardKeyAction();
                        kInput.KeyboardKey = KeyboardKey;
                        kInput.ModifierKeys = KeyModifiers?.ToArray();
                        kInput.KeyMethod = (EKeyPressMethods)KeyPressMethod;
                        return kInput;
                    }
                    // Reached only when neither key is set, so the method falls through to return
                    // null.
                    break;

                // Wait Action
                case 2:
                    var wInput = new WaitAction();
                    wInput.SleepAmount = WaitAmount;
                    return wInput;

                // Text Action
                case 3:

                    return new TextAction() { Text = TextInput };

                // Action Group
                case 4:

                    var grpInput = new ActionGroupAction();
                    grpInput.Actions = GroupActions.ToArray();
                    // An empty name leaves the new action's own GroupName untouched.
                    if (!string.IsNullOrEmpty(GroupName))
                        grpInput.GroupName = GroupName;
                    // Option 0 stores the typed count, and any other option stores 0.
                    // MacroActionToModel maps this back: LoopCount 3 gives option 0 with count 3,
                    // and LoopCount 0 gives option 1.
                    grpInput.LoopCount = GroupLoopOption == 0 ? GroupLoopCount : 0;
                    return grpInput;
            }
            return null;
        }

        /// <summary>
        /// Copies a concrete action into the properties by matching on its type; an action of any
        /// other type changes nothing. Only the fields for the matched type are written, so other
        /// properties keep values from earlier calls. For example, KeyboardKey keeps its old value
        /// after a mouse key action is loaded.
        /// </summary>
        public void MacroActionToModel(IMacroAction macro)
        {
            switch (macro)
            {
                // Mouse Move
                case MouseMoveAction mouseMove:
                    InputType = 0;
                    MouseMoveMethod = (int)mouseMove.MouseMoveMethod;
                    MouseX = mouseMove.MousePos.X;
                    MouseY = mouseMove.MousePos.Y;
                    break;
                // Mouse+Keyboard
                case MouseKeyAction mouseKey:
                    // Both mouse key and keyboard key actions map to InputType 1, and
                    // ModelToMacroAction separates them again by whether MouseKey is set.
                    InputType = 1;
                    MouseKey = mouseKey.MouseKey;
                    KeyModifiers = mouseKey.ModifierKeys?.ToList();
                    KeyPressMethod = (int)mouseKey.KeyMethod;
                    ScrollAmount = mouseKey.ScrollAmount;
                    if (mouseKey.MouseMoveMethod == MousePositioning.Relative && mouseKey.MousePos.X == 0 && mouseKey.MousePos.Y == 0)
                    {
                        AlsoMoveMouse = false;
                        MouseMoveMethod = (int)MousePositioning.Relative;
                        MouseX = 0;
                        MouseY = 0;
                        break;
                    }
                    else
                    {
                        AlsoMoveMouse = true;
                        MouseMoveMethod = (int)mouseKey.MouseMoveMethod;
                        MouseX = mouseKey.MousePos.X;
                        MouseY = mouseKey.MousePos.Y;
                        break;
                    }
                // Keyboard Key
                case KeyboardKeyAction keyboardKey:
                    InputType = 1;
                    AlsoMoveMouse = false;
                    KeyboardKey = keyboardKey.KeyboardKey;
                    KeyModifiers = keyboardKey.ModifierKeys?.ToList();
                    KeyPressMethod = (int)keyboardKey.KeyMethod;
                    break;

                // Wait Action
                case WaitAction wait:
                    InputType = 2;
                    WaitAmount = wait.SleepAmount;
                    return;

                // Text Action
                case TextAction text:
                    InputType = 3;
                    TextInput = text.Text;
                    break;

                // Group Action
                case ActionGroupAction grp:
                    InputType = 4;
                    // A new collection is built from the action's array, so adding or removing
                    // items here does not change grp.Actions.
                    GroupActions = new ObservableCollection<IMacroAction>(grp.Actions);
                    GroupLoopCount = grp.LoopCount;
                    GroupLoopOption = (grp.LoopCount > 0) ? 0 : 1;
                    GroupName = grp.GroupName;
                    break;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling setter's property name, so most setters pass no
        /// argument.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
