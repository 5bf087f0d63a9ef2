/*
 * Editor for a wait-for-color action: a target color as hex text, a screen position or the cursor
 * position, a tolerance and a match method. XAML binds to the control itself. Picked colors and
 * positions arrive through the CursorColorReceived and CursorPositionReceived overrides, and the
 * color text box previews its color live. SaveAction builds a new WaitForColorAction from the
 * current properties, and LoadAction copies one back.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using QuavoLin.Core;
using QuavoLin.Core.Abstracts;
using QuavoLin.Core.Enums;
using QuavoLin.Core.MacroActions;
using QuavoLin.CSInputs.Enums;
using QuavoLin.UI.CustomControls;
using QuavoLin.UI.Helpers;

namespace QuavoLin.UI.UserControls.Actions
{
    /// <summary>
    /// Interaction logic for UCWaitForColorAction.xaml
    /// </summary>
    public partial class UCWaitForColorAction : MacroActionUIBase
    {
        /// <summary>
        /// Same numeric input filter as in UCWaitAction: it rejects non-digits and any minus that
        /// is not at the start of the checked text.
        /// </summary>
        private Regex regex = new Regex("[^0-9-]+|(?<!^)-+");
        /// <summary>
        /// Records which of the hex text box and its label is showing; it starts false, so the
        /// first click shows the text box.
        /// </summary>
        private bool selectColorTextVisible = false;

        public override Type ActionType => typeof(WaitForColorAction);

        /// <summary>
        /// Hex text that SaveAction converts with ColorTranslator.FromHtml; malformed hex such as
        /// "#GG0000" makes that call throw out of SaveAction.
        /// </summary>
        private string colorString= "#FF0000";
        public string ColorString
        {
            get { return colorString; }
            set
            {
                colorString = value;
                OnPropertyChanged();
            }
        }

        private bool useCursorPosition = false;
        public bool UseCursorPosition
        {
            get { return useCursorPosition; }
            set
            {
                useCursorPosition = value;
                OnPropertyChanged();
            }
        }

        private int colorTolerance = 5;
        public int ColorTolerance
        {
            get { return colorTolerance; }
            set
            {
                colorTolerance = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Set only by LoadAction; SaveAction takes the color from ColorString, not from this
        /// property.
        /// </summary>
        private System.Drawing.Color color;
        public System.Drawing.Color Color
        {
            get { return color; }
            set
            {
                color = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Stored as an int and cast to EColorTriggerMethods on save, so it must match the enum's
        /// underlying values.
        /// </summary>
        private int colorMatchMethod = 0;
        public int ColorMatchMethod
        {
            get { return colorMatchMethod; }
            set
            {
                colorMatchMethod = value;
                OnPropertyChanged();
            }
        }

        private int mouseX = 0;
        public int MouseX
        {
            get { return mouseX; }
            set
            {
                mouseX = value;
                OnPropertyChanged();
            }
        }

        private int mouseY = 0;
        public int MouseY
        {
            get { return mouseY; }
            set
            {
                mouseY = value;
                OnPropertyChanged();
            }
        }


        public override string ActionName => "Wait For Color";
        public override string ActionIcon => "/Images/Actions/wait_48.png";
        public override string ActionDescription => "Waits until a specific pixel on the screen becomes the desired color or a color different from the specified one.";

        public UCWaitForColorAction()
        {
            DataContext = this;
            InitializeComponent();

            btnColorToleranceInfo.Click += (s, e) => MessageHelper.ShowColorToleranceInfoMessage();

            // Each click swaps between the hex text box and the plain label.
            colorSelectPanel.MouseDown += (s, e) => {
                selectColorTextVisible = !selectColorTextVisible;
                if (selectColorTextVisible) // visible
                {
                    txtSelectColorInput.Visibility = Visibility.Visible;
                    txtSelectColorText.Visibility = Visibility.Collapsed;
                }
                else // invisible
                {
                    txtSelectColorInput.Visibility = Visibility.Collapsed;
                    txtSelectColorText.Visibility = Visibility.Visible;
                }
            };

            // Parses the text with WPF's ColorConverter on every change. A valid color repaints
            // btnColorSelect and grays the border, while invalid text turns the border red and
            // leaves the button's color as it was. This handler does not set ColorString itself.
            txtSelectColorInput.TextChanged += (s, e) =>
            {
                try
                {
                    btnColorSelect.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(txtSelectColorInput.Text));
                    txtSelectColorInput.BorderBrush = Brushes.Gray;
                }
                catch
                {
                    txtSelectColorInput.BorderBrush = Brushes.Red;
                }
            };
        }

        /// <summary>
        /// Same rules as in UCWaitAction: empty text takes the Tag or "0", and a parsed value below
        /// a numeric Tag is raised to it.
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

        private void NumberValidationOnPreview(object sender, TextCompositionEventArgs e)
        {
            e.Handled = regex.IsMatch(e.Text);
        }

        private void NumberValidationOnPaste(object sender, DataObjectPastingEventArgs e)
        {
            if (!e.DataObject.GetDataPresent(DataFormats.Text)) return;
            if (regex.IsMatch((string)e.DataObject.GetData(DataFormats.Text)))
                e.CancelCommand();
        }


        /// <summary>
        /// A tolerance outside 1 to 10 is replaced by the default 5, so 0 or 12 saves as 5 while 7
        /// stays 7. Pos is saved even when UseCursorPosition is on.
        /// </summary>
        public override IMacroAction SaveAction()
        {
            return new WaitForColorAction()
            {
                UseCursorPosition = UseCursorPosition,
                ColorTolerance = (ColorTolerance >= 1 && ColorTolerance <= 10) ? ColorTolerance : 5,
                Color = System.Drawing.ColorTranslator.FromHtml(ColorString),
                ColorMatchMethod = (EColorTriggerMethods)ColorMatchMethod,
                Pos = new System.Drawing.Point(MouseX, MouseY)
            };
        }

        public override void LoadAction(IMacroAction action)
        {
            if (action is WaitForColorAction loadAction)
            {
                ColorString = loadAction.ColorString;
                UseCursorPosition = loadAction.UseCursorPosition;
                ColorTolerance = loadAction.ColorTolerance;
                Color = loadAction.Color;
                ColorMatchMethod = (int)loadAction.ColorMatchMethod;
                MouseX = loadAction.Pos.X;
                MouseY = loadAction.Pos.Y;
            }
        }

        /// <summary>
        /// Only the hex text changes; the picked position is ignored, and Color keeps its loaded
        /// value.
        /// </summary>
        public override void CursorColorReceived(System.Drawing.Point position, System.Drawing.Color color)
        {
            ColorString = Utilities.ColorToHex(color);
        }

        /// <summary>
        /// Stores the picked point as the fixed position that SaveAction writes to Pos.
        /// </summary>
        public override void CursorPositionReceived(System.Drawing.Point position)
        {
            MouseX = position.X;
            MouseY = position.Y;
        }
    }
}
