/*
 * A developer test panel whose buttons each open another part of the app: the About window, the
 * macro editor, the action selector, the main window, or a sample message dialog. Only the macro
 * editor is opened modally, and when it is accepted its trigger type is reported through
 * Messenger.
 */
using System.Linq;
using System.Windows;
using QuavoLin.Core;
using QuavoLin.UI.CustomControls;
using QuavoLin.UI.Helpers;

namespace QuavoLin.UI.Windows
{
    /// <summary>
    /// Interaction logic for TestWindow.xaml
    /// </summary>
    public partial class TestWindow : TGWindow
    {
        public TestWindow()
        {
            InitializeComponent();
            // Opening this window switches the global AppSettings.IsEnable flag on.
            AppSettings.IsEnable = true;
        }

        private void aboutClick(object sender, RoutedEventArgs e)
        {
            // Show opens the window modelessly, so this returns at once and repeated clicks open
            // further copies.
            new About().Show();
        }

        private void macroEditorClick(object sender, RoutedEventArgs e)
        {
            // Shown modally, so editor.Macro is only read after the editor has closed.
            MacroEditor editor = new MacroEditor();
            // The block runs only when the editor closed with DialogResult true.
            if ((bool)editor.ShowDialog())
            {
                // Keeps only the last segment of the full type name, e.g. "A.B.KeyTrigger" becomes
                // "KeyTrigger".
                Messenger.New("New object of type " + editor.Macro.MacroTrigger.GetType().ToString().Split('.').Last() + " is created.", "Test Message", "Okie Dokie");
            }
        }

        private void actionEditorClick(object sender, RoutedEventArgs e)
        {
            new ActionSelector().Show();
        }

        private void mainWindowClick(object sender, RoutedEventArgs e)
        {
            new Main().Show();
        }

        private void messageClick(object sender, RoutedEventArgs e)
        {
            // With two button labels the dialog offers an accept and a refuse choice, and its
            // answer is ignored here, unlike the Yes/No prompt in Settings.
            Messenger.New("Lorem Ipsum is simply dummy text of the printing and typesetting industry. Lorem Ipsum has been the industry's standard dummy text ever since the 1500s, when an unknown printer took a galley of type and scrambled it to make a type specimen book. It has survived not only five centuries, but also the leap into electronic typesetting, remaining essentially unchanged. It was popularised in the 1960s with the release of Letraset sheets containing Lorem Ipsum passages, and more recently with desktop publishing software like Aldus PageMaker including versions of Lorem Ipsum.", "Kımın Zararlı Hata", "This button Accepts", "This button Refuses");
        }
    }
}
