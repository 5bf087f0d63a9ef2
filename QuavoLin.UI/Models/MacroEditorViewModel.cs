/*
 * Holds the editor state for one macro and its trigger, converting between a MacroModel and
 * bindable UI fields in both directions. The constructor copies an existing macro into the fields
 * through MacroToModel, and ModelToMacroTrigger later builds a new MacroModel from them.
 * TriggerType selects key or mouse triggers (0) or a color trigger (1). TriggerMethod is remapped
 * between UI order and enum order, but only for key and mouse triggers. Setters raise
 * PropertyChanged so that bound controls refresh.
 */
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using QuavoLin.Core.Enums;
using QuavoLin.CSInputs.Enums;
using QuavoLin.Core.MacroTriggers;
using System.Windows;
using System.Windows.Media;
using QuavoLin.Core;
using System.Drawing;

namespace QuavoLin.UI.Models
{
    class MacroEditorViewModel : INotifyPropertyChanged
    {
        private bool isRecording = false;
        private bool isListeningForKeys = false;
        private string macroName = null;
        private List<EModifierKeys> keyModifiers;
        public bool IsRecording {
            get => isRecording;
            set
            {
                isRecording = value;
                OnPropertyChanged();
            }
        }
        public bool IsListeningForKeys {
            get => isListeningForKeys;
            set
            {
                isListeningForKeys = value;
                OnPropertyChanged();
            }
        }
        public string MacroName
        {
            get => macroName;
            set
            {
                macroName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Builds text from each modifier followed by " + " and then the key names. For example,
        /// modifiers M1 and M2 with key K give "M1 + M2 + K". If both a mouse key and a keyboard
        /// key are set, their names are joined with no separator. Modifiers with neither key set
        /// still give "No Key Selected".
        /// </summary>
        public string KeyString {
            get
            {
                if (MouseKey == MouseKeys.None && KeyboardKey == KeyboardKeys.None) return "No Key Selected";
                string modifierString = string.Empty;
                // Checks the backing field; a null list adds no modifier text.
                if(keyModifiers != null)
                for(int i = 0; i < KeyModifiers.Count; i++)
                {
                    modifierString += KeyModifiers[i].ToString() + " + ";
                }
                if (MouseKey != MouseKeys.None) modifierString += MouseKey.ToString();
                if(KeyboardKey != KeyboardKeys.None) modifierString += KeyboardKey.ToString();

                return modifierString;
            }
        }
        /// <summary>
        /// Assigning a new list notifies KeyString. Adding to or removing from the existing list in
        /// place raises nothing.
        /// </summary>
        public List<EModifierKeys> KeyModifiers {
            get => keyModifiers;
            set
            {
                keyModifiers = value;
                OnPropertyChanged("KeyString");
            }
        }
        /// <summary>
        /// MouseKey, KeyboardKey, TriggerMethod and TriggerType are plain auto-properties and raise
        /// no change notification, so KeyString refreshes only when KeyModifiers is reassigned.
        /// </summary>
        public MouseKeys MouseKey { get; set; }

        public KeyboardKeys KeyboardKey { get; set; }
        /// <summary>
        /// Holds the UI index for key and mouse triggers, but the raw EColorTriggerMethods value
        /// for color triggers.
        /// </summary>
        public int TriggerMethod { get; set; }
        public int TriggerType { get; set; } = 0;
        private bool triggerOnce = false;
        public bool TriggerOnce
        {
            get => triggerOnce;
            set
            {
                triggerOnce = value;
                OnPropertyChanged("TriggerOnce");
            }
        }
        /// <summary>
        /// These defaults (tolerance 5, position 0,0, color "#FF0000") stay in place for a new
        /// macro or a non-color trigger.
        /// </summary>
        private int colorTolerance = 5;
        public int ColorTolerance {
            get => colorTolerance;
            set
            {
                colorTolerance = value;
                OnPropertyChanged("ColorTolerance");
            }
        }
        private int positionX = 0;
        public int PositionX {
            get => positionX;
            set
            {
                positionX = value;
                OnPropertyChanged("PositionX");
            }
        }
        private int positionY = 0;
        public int PositionY {
            get => positionY;
            set
            {
                positionY = value;
                OnPropertyChanged("PositionY");
            }
        }
        private string colorString = "#FF0000";
        public string ColorString {
            get => colorString;
            set
            {
                colorString = value;
                OnPropertyChanged("ColorString");
            }
        }
        /// <summary>
        /// With no macro passed, every field keeps its default.
        /// </summary>
        public MacroEditorViewModel(MacroModel macro = null)
        {
            if (macro != null) MacroToModel(macro);
        }

        private void MacroToModel(MacroModel macro)
        {
            MacroName = macro.MacroName;
            // The exact type is compared, so a subclass of these trigger types matches no branch.
            // MacroTrigger must be non-null, because GetType is called on it.
            if (macro.MacroTrigger.GetType() == typeof(KeyboardTrigger))
            {
                KeyboardTrigger keyTrigger = (KeyboardTrigger)macro.MacroTrigger;
                KeyboardKey = keyTrigger.TriggerKey;
                // ToList copies the trigger's modifier array into a new list; a null array leaves
                // KeyModifiers null.
                KeyModifiers = keyTrigger.ModifierKeys?.ToList();
                // The key and mouse branches leave TriggerType at 0, which is the key/mouse case
                // in ModelToMacroTrigger.
                TriggerMethod = triggerMethodEnumToUI((int)keyTrigger.Method);
            }
            else if (macro.MacroTrigger.GetType() == typeof(MouseTrigger))
            {
                MouseTrigger mouseTrigger = (MouseTrigger)macro.MacroTrigger;
                MouseKey = mouseTrigger.TriggerKey;
                KeyModifiers = mouseTrigger.ModifierKeys?.ToList();
                TriggerMethod = triggerMethodEnumToUI((int)mouseTrigger.Method);
            }
            else if(macro.MacroTrigger.GetType() == typeof(ColorTrigger))
            {
                TriggerType = 1;
                ColorTrigger trigger = (ColorTrigger)macro.MacroTrigger;
                TriggerOnce = trigger.TriggerOnce;
                ColorTolerance = trigger.ColorTolerance;
                PositionX = trigger.Pos.X;
                PositionY = trigger.Pos.Y;
                ColorString = Utilities.ColorToHex(trigger.Color);
                // The color method is stored as-is, without the UI remapping.
                TriggerMethod = (int)trigger.Method;
            }
        }
        /// <summary>
        /// Always creates a new MacroModel. A TriggerType other than 0 or 1 yields a model with
        /// only its name set.
        /// </summary>
        public MacroModel ModelToMacroTrigger()
        {
            var model = new MacroModel();
            model.MacroName = MacroName;
            switch (TriggerType)
            {
                case 0:
                    // If both keys are set, the keyboard trigger wins because it is assigned
                    // second. If neither is set, no trigger is assigned here.
                    if (MouseKey != MouseKeys.None)
                        model.MacroTrigger = new MouseTrigger(MouseKey, (EKeyTriggerMethod)triggerMethodUIToEnum(TriggerMethod), KeyModifiers?.ToArray());
                    if (KeyboardKey != KeyboardKeys.None)
                        model.MacroTrigger = new KeyboardTrigger(KeyboardKey, (EKeyTriggerMethod)triggerMethodUIToEnum(TriggerMethod), KeyModifiers?.ToArray());
                    break;
                case 1:
                    // ColorTranslator.FromHtml parses the hex string, such as "#FF0000", into a
                    // System.Drawing.Color.
                    var trigger = new ColorTrigger(System.Drawing.ColorTranslator.FromHtml(ColorString), new System.Drawing.Point(PositionX,PositionY), (EColorTriggerMethods)TriggerMethod);
                    trigger.ColorTolerance = ColorTolerance;
                    trigger.TriggerOnce = TriggerOnce;
                    model.MacroTrigger = trigger;
                    break;
            }
            model.MacroName = MacroName;
            return model;
        }
        //mm se non so perchè si trova specificato nell'ordine "sbagliato" quando si mette la grafica ma ok
        private int triggerMethodEnumToUI(int index)
        {
            switch (index)
            {
                case 0:
                    return 2;
                case 1:
                    return 1;
                case 2:
                    return 0;
                case 3:
                    return 3;
                default:
                    return 0;
            }
        }
        private int triggerMethodUIToEnum(int index)
        {
            switch (index)
            {
                case 0:
                    return 2;
                case 1:
                    return 1;
                case 2:
                    return 0;
                case 3:
                    return 3;
                default:
                    return 0;
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// With no argument, CallerMemberName supplies the calling property's name.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
