/*
 * A dialog that the user moves and resizes over a screen region to capture it as an image. Enter
 * or a click on SaveImage accepts it, and Escape or CancelAreaSelection cancels it. Its DPI
 * handling matches AreaSelectWindow: bounds are divided by the monitor scale on source
 * initialization, and the DpiAware properties multiply them back into physical pixels.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using QuavoLin.Core;
using QuavoLin.UI.Helpers;
using Point = System.Windows.Point;

namespace QuavoLin.UI.Windows;

/// <summary>
///     Interaction logic for CaptureImageFromScreen.xaml
/// </summary>
public partial class CaptureImageFromScreen : Window
{
    public CaptureImageFromScreen()
    {
        InitializeComponent();

        Loaded += async (s, e) =>
        {
            tpCenter.IsOpen = true;
            await Task.Delay(2000);
            tpCenter.IsOpen = false;
        };

        KeyDown += CaptureImageFromScreen_KeyDown;
    }

    private async void CaptureImageFromScreen_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape) DialogResult = false;

        if (e.Key == Key.Return)
        {
            tpCenter.IsOpen = false;
            // Hides the hint popup and waits 200 ms before setting the result, because setting the
            // result closes the dialog.
            await Task.Delay(200);
            // Escape may have closed the window during the delay.
            if (DialogResult == null) DialogResult = true;
        }
    }

    private void DragByImage(object sender, MouseButtonEventArgs e)
    {
        if (e.ChangedButton == MouseButton.Left)
            DragMove();
    }

    private void CancelAreaSelection(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
    }

    public double DpiAwareLeft => Left * _scaleX;
    public double DpiAwareTop => Top * _scaleY;
    public double DpiAwareWidth => Width * _scaleX;
    public double DpiAwareHeight => Height * _scaleY;

    private double _scaleX = 1.0;
    private double _scaleY = 1.0;

    protected override void OnSourceInitialized(EventArgs e)
    {
        base.OnSourceInitialized(e);

        PresentationSource source = PresentationSource.FromVisual(this);
        // At 150 percent scaling both factors are 1.5, so a Left of 300 becomes 200, and
        // DpiAwareLeft reports 300 again.
        _scaleX = source?.CompositionTarget?.TransformToDevice.M11 ?? 1.0;
        _scaleY = source?.CompositionTarget?.TransformToDevice.M22 ?? 1.0;

        MinWidth /= _scaleX;
        MinHeight /= _scaleY;
        MaxWidth /= _scaleX;
        MaxHeight /= _scaleY;
        Left /= _scaleX;
        Top /= _scaleY;

        if (Width > 10 && Height > 10)
        {
            Width /= _scaleX;
            Height /= _scaleY;
        }
    }

    private void SaveImage(object sender, MouseButtonEventArgs e)
    {
        DialogResult = true;
    }
}
