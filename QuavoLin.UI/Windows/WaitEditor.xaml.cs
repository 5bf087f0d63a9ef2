/*
 * A dialog that reads a whole-number wait amount from a text box and leaves it in the public
 * Amount field when the dialog closes with DialogResult true. Typed and pasted text is filtered to
 * an optional minus sign followed by digits. When the box loses focus, its text is normalised, and
 * a numeric Tag sets the lowest value allowed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;
using QuavoLin.UI.CustomControls;
using QuavoLin.UI.Helpers;

namespace QuavoLin.UI.Windows
{
    /// <summary>
    /// Interaction logic for WaitEditor.xaml
    /// </summary>
    public partial class WaitEditor : TGWindow
    {
        Regex regex = new Regex(@"^-?\d*$");
        public int Amount = 0;

        public WaitEditor()
        {
            InitializeComponent();
        }

        private void NumberValidationOnPreview(object sender, TextCompositionEventArgs e)
        {
            // Each typed chunk is matched on its own, not the full text that would result.
            e.Handled = !regex.IsMatch(e.Text);
        }

        private void NumberValidationOnPaste(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(DataFormats.Text))
            {
                var text = (string)e.DataObject.GetData(DataFormats.Text);
                if (!regex.IsMatch(text))
                    e.CancelCommand();
            }
        }

        /// <summary>
        /// Empty text becomes the Tag value, or "0" when there is no Tag. A parsed value below a
        /// numeric Tag is raised to it: Tag 1 with text "-5" gives "1". Text that does not parse,
        /// such as a lone "-", is left as it is.
        /// </summary>
        private void NumberTextLoseFocus(object sender, RoutedEventArgs e)
        {
            TextBox el = (TextBox)sender;
            if (string.IsNullOrEmpty(el.Text))
                el.Text = el.Tag == null ? "0" : el.Tag.ToString();

            if (int.TryParse(el.Text, out var value))
            {
                if (el.Tag != null)
                {
                    if (int.TryParse(el.Tag.ToString(), out var min))
                        if (value < min)
                            value = min;
                }
                el.Text = value.ToString();
            }
        }

        /// <summary>
        /// Zero or text that does not parse shows a warning and keeps the dialog open. When parsing
        /// fails, TryParse has already set Amount to 0.
        /// </summary>
        private void SaveWaitAdjusts(object sender, RoutedEventArgs e)
        {
            if (int.TryParse(txtWaitAmount.Text, out Amount))
            {
                if (Amount == 0)
                {
                    Messenger.New("Please enter valid number.", "Warning", "OK");
                    return;
                }
            }
            else
            {
                Messenger.New("Please enter valid number.", "Warning", "OK");
                return;
            }
            DialogResult = true;
        }
    }
}
