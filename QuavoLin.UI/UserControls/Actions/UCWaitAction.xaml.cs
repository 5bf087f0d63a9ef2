/*
 * Editor for a wait action with either a fixed delay or a min/max pair in milliseconds. XAML binds
 * to the control itself, and the text boxes filter input through the regex and tidy their values
 * when they lose focus. LoadAction copies a WaitAction into the properties. SaveAction validates
 * those properties and builds a new WaitAction, or shows a message and returns null.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using QuavoLin.Core.Abstracts;
using QuavoLin.Core.MacroActions;
using QuavoLin.UI.CustomControls;
using QuavoLin.UI.Helpers;

namespace QuavoLin.UI.UserControls.Actions
{
    /// <summary>
    /// Interaction logic for UCWaitAction.xaml
    /// </summary>
    public partial class UCWaitAction : MacroActionUIBase
    {

        /// <summary>
        /// Matches any run of characters other than digits and minus, or any minus that is not at
        /// the start. For example it matches "a" and "12-3" but not "-12", and a match rejects the
        /// input.
        /// </summary>
        private Regex regex = new Regex("[^0-9-]+|(?<!^)-+");
        /// <summary>
        /// The defaults of 64 and 128 already pass SaveAction's range checks.
        /// </summary>
        private int waitAmount = 64;
        private int waitAmount2 = 128;

        public override Type ActionType => typeof(WaitAction);
        private bool useRange;
        public bool UseRange {
            get { return useRange; }
            set
            {
                useRange = value;
                OnPropertyChanged();
            }
        }


        public int WaitAmount {
            get { return waitAmount; }
            set
            {
                waitAmount = value;
                OnPropertyChanged();
            }
        }

        public int WaitAmount2 {
            get { return waitAmount2; }
            set
            {
                waitAmount2 = value;
                OnPropertyChanged();
            }
        }



        public override string ActionName => "Wait / Delay";
        public override string ActionIcon => "/Images/Actions/wait_48.png";
        public override string ActionDescription => "Waits for a specified interval or a fixed millisecond value. (1000 ms = 1 second)";

        public UCWaitAction()
        {
            // DataContext is set before InitializeComponent so the XAML bindings resolve against
            // this control's properties.
            DataContext = this;
            InitializeComponent();
        }

        private void NumberValidationOnPreview(object sender, TextCompositionEventArgs e)
        {
            // e.Text holds only the newly typed text, so a typed minus sits at its own start and
            // is accepted anywhere in the box.
            e.Handled = regex.IsMatch(e.Text);
        }

        private void NumberValidationOnPaste(object sender, DataObjectPastingEventArgs e)
        {
            if (!e.DataObject.GetDataPresent(DataFormats.Text)) return;
            if (regex.IsMatch((string)e.DataObject.GetData(DataFormats.Text)))
                e.CancelCommand();
        }


        /// <summary>
        /// Empty text becomes the Tag, or "0" if there is none. A parsed value below a numeric Tag
        /// is raised to it, so Tag "1" turns "-5" into "1". Text that doesn't parse as an int, such
        /// as "-", is left as it is.
        /// </summary>
        private void NumberTextLoseFocus(object sender, RoutedEventArgs e)
        {
            TextBox thisBox = (TextBox)sender;

            // Reset textbox text to tag if nothing is written to it.
            if (string.IsNullOrEmpty(thisBox.Text))
                thisBox.Text = thisBox.Tag == null ? "0" : thisBox.Tag.ToString();

            // Check if positive number and is higher than the set tag value.
            if (int.TryParse(thisBox.Text, out int thisValue))
            {
                // Get the tag value.
                if (thisBox.Tag != null)
                    if (int.TryParse(thisBox.Tag.ToString(), out int thisTagValue))
                        if (thisValue < thisTagValue) thisValue = thisTagValue;

                // Set the cleaned value.
                thisBox.Text = thisValue.ToString();
            }
        }

        public override IMacroAction SaveAction()
        {
            // && binds tighter than ||, so the second delay is checked only in range mode; with
            // UseRange off, WaitAmount2 is saved unchecked.
            if (WaitAmount <= 0 || UseRange && WaitAmount2 <= 0)
            {
                Messenger.New("Wait time must be greater than 0!", "Invalid Wait Time", "OK");
                // Null tells the caller the input was invalid; the message has already been shown.
                return null;
            }
            // Equal bounds are rejected too: 100 and 100 fails, while 64 and 128 passes.
            if (waitAmount >= waitAmount2 && UseRange)
            {
                Messenger.New("Minimum wait time must be less than maximum wait time!", "Invalid Wait Time Range", "OK");
                return null;
            }

            return new WaitAction() { UseRange = UseRange, SleepAmount = WaitAmount, SleepAmount2 = WaitAmount2 };
        }

        public override void LoadAction(IMacroAction action)
        {
            // Anything that is not a WaitAction, including null, leaves the current values
            // untouched.
            if (action is WaitAction loadAction)
            {
                this.UseRange = loadAction.UseRange;
                this.WaitAmount = loadAction.SleepAmount;
                this.WaitAmount2 = loadAction.SleepAmount2;
            }
        }
    }
}
