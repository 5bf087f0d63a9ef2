/*
 * Asks on first launch whether to use the new or the legacy input mode, saves the choice to
 * settings, and then closes the dialog.
 */
using System.Windows;
using QuavoLin.Core;
using QuavoLin.UI.CustomControls;

namespace QuavoLin.UI.Windows;

/// <summary>
///     Interaction logic for FirstLaunchSettings.xaml
/// </summary>
public partial class FirstLaunchSettings : TGWindow
{
    public FirstLaunchSettings()
    {
        InitializeComponent();

        btnNewMode.Click += (s, e) =>
        {
            AppSettings.Settings.LegacyMode = false;
            // Only the new mode sets an input limit, 120; the legacy choice keeps the existing
            // limit.
            AppSettings.Settings.InputLimit = 120;
            QuavoLin.Core.Utilities.SaveSettings();
            DialogResult = true;
        };
        
        btnOldMode.Click += (s, e) =>
        {
            AppSettings.Settings.LegacyMode = true;
            QuavoLin.Core.Utilities.SaveSettings();
            DialogResult = true;
        };
    }
}
