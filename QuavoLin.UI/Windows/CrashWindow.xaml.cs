/*
 * Shows an error log with buttons to close the dialog or copy the log to the clipboard, and
 * exposes the application version for binding.
 */
using System;
using System.Windows;
using System.Windows.Navigation;
using QuavoLin.UI.CustomControls;
using QuavoLin.UI.Helpers;

namespace QuavoLin.UI.Windows;

/// <summary>
///     Interaction logic for CrashWindow.xaml
/// </summary>
public partial class CrashWindow : TGWindow
{
    public string Version => UIHelper.Version;

    private void NavigateUrl(object sender, RequestNavigateEventArgs e)
    {
        // Expects the sender to be a Hyperlink that has a NavigateUri.
        var link = sender as System.Windows.Documents.Hyperlink;
        IOHelper.VisitUrl(link.NavigateUri.AbsoluteUri);
    }

    public CrashWindow(string errorLog)
    {
        InitializeComponent();
        txtErrorLog.Text = errorLog;

        btnClose.Click += (s, e) => { DialogResult = true; };

        btnCopyLog.Click += (s, e) =>
        {
            // Clipboard access can throw when another process holds the clipboard. In that case
            // the user sees an error message instead of the exception spreading.
            try
            {
                Clipboard.SetDataObject(errorLog);
                Messenger.New("Log copied");
            }
            catch (Exception)
            {
                Messenger.New("Log could not be copied", "Error");
            }
        };
    }
}
