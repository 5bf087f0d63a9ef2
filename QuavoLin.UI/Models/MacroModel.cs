/*
 * Wraps one macro trigger as a bindable object for a WPF view, raising PropertyChanged so the view
 * refreshes the name, enabled state, running state, icon and description. Enablement lives on the
 * trigger itself and is read through it, so MacroTrigger must be assigned before IsEnable or Icon
 * is read. Assigning a trigger subscribes to its run-status event, which keeps IsRunning current.
 * The icon and the description strings are rebuilt from the trigger's concrete type on each read.
 * Dispose releases the trigger and marks the macro disabled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using QuavoLin.Core.Abstracts;
using QuavoLin.Core.Enums;
using QuavoLin.Core.MacroActions;
using QuavoLin.Core.MacroTriggers;

namespace QuavoLin.UI.Models
{
    public class MacroModel : INotifyPropertyChanged , IDisposable
    {
        #region Fields

        private string macroName;

        /// <summary>
        /// Holds the icon built on the last read of Icon. A trigger of none of the three known
        /// types gets this previous value back, or null if no icon was ever built.
        /// </summary>
        private ImageSource icon;
        /// <summary>
        /// Macro Trigger Info
        /// </summary>
        private MacroTriggerBase macroTrigger;

        #endregion

        #region Properties

        public string MacroName
        {
            get { return macroName; }
            set { macroName = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Macro Trigger Info
        /// </summary>
        public bool IsEnable
        {
            get { return MacroTrigger.IsEnable; }
            // Disabling also clears IsRunning and announces that change. Icon is notified
            // afterwards because the picture switches between colored and gray variants with the
            // enabled state.
            set 
            {
                MacroTrigger.IsEnable = value;
                if (value == false)
                {
                    IsRunning = false;
                    OnPropertyChanged(nameof(IsRunning));
                }
                OnPropertyChanged();
                OnPropertyChanged(nameof(Icon));
            }
        }

        /// <summary>
        /// A plain auto-property that raises no notification itself, so code that changes it must
        /// call OnPropertyChanged(nameof(IsRunning)) for a bound view to update.
        /// </summary>
        public bool IsRunning { get; set; }

        public ImageSource Icon
        {
            get
            {
                // A new BitmapImage is created from a pack URI on every read, picking the colored
                // image when enabled and the gray one when disabled.
                if (IsEnable)
                {
                    if (MacroTrigger is ColorTrigger) icon = new BitmapImage(new Uri($"pack://application:,,,/Images/actions/color_48.png"));
                    else if (MacroTrigger is KeyboardTrigger) icon = new BitmapImage(new Uri($"pack://application:,,,/Images/actions/keyboard_48.png"));
                    else if (MacroTrigger is MouseTrigger) icon = new BitmapImage(new Uri($"pack://application:,,,/Images/actions/mouse_48.png"));
                }
                else 
                {
                    if (MacroTrigger is ColorTrigger) icon = new BitmapImage(new Uri($"pack://application:,,,/Images/actions/color_gray_48.png"));
                    else if (MacroTrigger is KeyboardTrigger) icon = new BitmapImage(new Uri($"pack://application:,,,/Images/actions/keyboard_gray_48.png"));
                    else if (MacroTrigger is MouseTrigger) icon = new BitmapImage(new Uri($"pack://application:,,,/Images/actions/mouse_gray_48.png"));
                }
               return icon;
            }
        }

        /// <summary>
        /// Recomputed on each read. MacroTrigger's setter raises a change for this name so that
        /// bound views re-read it.
        /// </summary>
        public string[] GetKeyStrings { get => getKeyStrings(); }

        public MacroTriggerBase MacroTrigger
        {
            get { return macroTrigger; }
            set 
            { 
                // The handler is removed from the old trigger first, so a replaced trigger can no
                // longer change this model's IsRunning. The new value must be non-null, since
                // MacroTriggerSet reads its RunState.
                if (macroTrigger != null) macroTrigger.OnRunStatusChanged -= MacroRunStateChanged;
                macroTrigger = value;
                MacroTriggerSet();
                OnPropertyChanged(); 
                OnPropertyChanged(nameof(GetKeyStrings));
                OnPropertyChanged(nameof(Icon));
            }
        }

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Methods

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Seeds IsRunning from the trigger's current state. It then detaches before attaching, so
        /// the handler is registered only once even when the same trigger is assigned again.
        /// </summary>
        private void MacroTriggerSet()
        {
            IsRunning = MacroTrigger.RunState != ETriggerRunState.NotRunning;

            macroTrigger.OnRunStatusChanged -= MacroRunStateChanged;
            macroTrigger.OnRunStatusChanged += MacroRunStateChanged;
        }

        /// <summary>
        /// Any state other than NotRunning counts as running. RunOnce is first reported as running,
        /// which is announced at the end of this method. About 10 ms later a thread-pool task turns
        /// it back off and raises its own notification from that thread.
        /// </summary>
        private  void MacroRunStateChanged(ETriggerRunState state)
        {
            IsRunning = state != ETriggerRunState.NotRunning;

            if( state == ETriggerRunState.RunOnce)
            {
                Task.Run(async () =>
                {
                    await Task.Delay(10);
                    IsRunning = false;
                    OnPropertyChanged(nameof(IsRunning));
                });
            }

            OnPropertyChanged(nameof(IsRunning));
        }

        /// <summary>
        /// Returns description fragments for display, or an empty array when no trigger is set.
        /// Take a color trigger with TriggerOnce true, position (10, 20), ColorMatches and color
        /// 255,0,0: the parts are "Once, Color at ", "(10, 20)", "matches with " and "255,0,0".
        /// </summary>
        private string[] getKeyStrings()
        {
            List<string> returnStrings = new List<string>();

            if (MacroTrigger == null) return returnStrings.ToArray();

            if (MacroTrigger is ColorTrigger)
            {
                ColorTrigger trigger = MacroTrigger as ColorTrigger;

                if (trigger.TriggerOnce) returnStrings.Add("Once, Color at ");
                else returnStrings.Add("As long as, Color at ");

                returnStrings.Add($"({trigger.Pos.X}, {trigger.Pos.Y})");


                // A method value outside the two listed cases adds no fragment, leaving only three
                // parts.
                switch (trigger.Method)
                {
                    case EColorTriggerMethods.ColorMatches:
                        returnStrings.Add("matches with ");
                        break;
                    case EColorTriggerMethods.ColorNotMatches:
                        returnStrings.Add("NOT matches with");
                        break;
                }
                returnStrings.Add($"{trigger.Color.R},{trigger.Color.G},{trigger.Color.B}");
            }
            else if (MacroTrigger is KeyboardTrigger)
            {
                KeyboardTrigger trigger = MacroTrigger as KeyboardTrigger;
                // Modifiers are joined with " + " ahead of the key. If they print as Ctrl and
                // Shift and the key as A, a Hold trigger yields "As long as", "Ctrl + Shift + A
                // Button" and "pressed and hold". A null modifier array leaves just the key name.
                string modifierKeys = string.Empty;
                if (trigger.ModifierKeys != null)
                {
                    for (int i = 0; i < trigger.ModifierKeys.Length; i++)
                    {
                        modifierKeys += trigger.ModifierKeys[i].ToString() + " + ";
                    }
                }
                modifierKeys += trigger.TriggerKey.ToString();

                switch (trigger.Method)
                {
                    case EKeyTriggerMethod.Press:

                        returnStrings.Add("Once, When ");
                        returnStrings.Add(modifierKeys + " Button");
                        returnStrings.Add("pressed");
                        break;
                    case EKeyTriggerMethod.Hold:
                        returnStrings.Add("As long as");
                        returnStrings.Add(modifierKeys + " Button");
                        returnStrings.Add("pressed and hold");
                        break;
                    case EKeyTriggerMethod.Toggle:
                        returnStrings.Add("Starts and stops when");
                        returnStrings.Add(modifierKeys + " Button");
                        returnStrings.Add("pressed");
                        break;
                    case EKeyTriggerMethod.Release:
                        returnStrings.Add("Once, When");
                        returnStrings.Add(modifierKeys + " Button");
                        returnStrings.Add("released");
                        break;
                }

            }
            else if (MacroTrigger is MouseTrigger)
            {
                // Built the same way as the keyboard case, using the mouse trigger's key and the
                // same EKeyTriggerMethod cases.
                MouseTrigger trigger = MacroTrigger as MouseTrigger;
                string modifierKeys = string.Empty;
                if (trigger.ModifierKeys != null)
                {
                    for (int i = 0; i < trigger.ModifierKeys.Length; i++)
                    {
                        modifierKeys += trigger.ModifierKeys[i].ToString() + " + ";
                    }
                }
                modifierKeys += trigger.TriggerKey.ToString();

                switch (trigger.Method)
                {
                    case EKeyTriggerMethod.Press:

                        returnStrings.Add("Once, When ");
                        returnStrings.Add(modifierKeys + " Button");
                        returnStrings.Add("pressed");
                        break;
                    case EKeyTriggerMethod.Hold:
                        returnStrings.Add("As long as");
                        returnStrings.Add(modifierKeys + " Button");
                        returnStrings.Add("pressed and hold");
                        break;
                    case EKeyTriggerMethod.Toggle:
                        returnStrings.Add("Starts and stops when");
                        returnStrings.Add(modifierKeys + " Button");
                        returnStrings.Add("pressed");
                        break;
                    case EKeyTriggerMethod.Release:
                        returnStrings.Add("Once, When");
                        returnStrings.Add(modifierKeys + " Button");
                        returnStrings.Add("released");
                        break;
                }

            }





            return returnStrings.ToArray();
        }

        /// <summary>
        /// Does nothing when no trigger is set. Otherwise the trigger is disposed first. IsEnable
        /// is then set false, which writes to the disposed trigger and raises the IsRunning,
        /// IsEnable and Icon notifications.
        /// </summary>
        public void Dispose()
        {
            if (macroTrigger == null) return;
            macroTrigger.Dispose();
            IsEnable = false;
        }
        #endregion
    }
}
