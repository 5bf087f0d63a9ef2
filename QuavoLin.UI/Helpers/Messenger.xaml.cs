using System.Windows;
using QuavoLin.UI.CustomControls;

namespace QuavoLin.UI.Helpers
{
    /// <summary>
    /// The app's message dialog.
    /// </summary>
    public partial class Messenger : TGWindow
    {
        private Messenger(string message, string title, string yesText, string noText, bool isYesNo)
        {
            InitializeComponent();
            Title = title;
            txtMessage.Text = message;
            btnYes.Content = yesText;
            btnNo.Content = noText;
            if (string.IsNullOrEmpty(noText)) btnNo.Visibility = Visibility.Collapsed;

            btnYes.Click += (s, e) => DialogResult = true;
            // A prompt must be answered through its buttons; closing it any other way is refused.
            Closing += (s, e) => e.Cancel = isYesNo && DialogResult == null;
            btnNo.Click += (s, e) => DialogResult = false;
        }

        /// <summary>
        /// Shows the message and waits; true only when the first button is chosen.
        /// </summary>
        public static bool New(string message, string title = "Information", string yesText = "OK", string noText = "", bool isYesNo = false)
        {
            return new Messenger(message, title, yesText, noText, isYesNo).ShowDialog() == true;
        }
    }
}
