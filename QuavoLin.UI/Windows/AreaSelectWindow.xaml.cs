/*
 * A draggable, resizable dialog that the user places over a screen rectangle; Enter or SelectArea
 * confirms it, and Escape or CancelAreaSelection cancels it. On source initialization it reads the
 * monitor's DPI scale and converts its bounds into device-independent units. The DpiAware
 * properties convert them back to physical pixels for callers. The border and text colour shift
 * from green to red as the window grows toward its maximum size.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace QuavoLin.UI.Windows;

/// <summary>
///     Interaction logic for AreaSelectWindow.xaml
/// </summary>
public partial class AreaSelectWindow : Window
{
    public AreaSelectWindow()
    {
        InitializeComponent();

        // Shows the centre hint popup for two seconds after the window loads.
        Loaded += async (s, e) =>
        {
            tpCenter.IsOpen = true;
            await Task.Delay(2000);
            tpCenter.IsOpen = false;
        };

        KeyDown += AreaSelectWindow_KeyDown;
    }

    private void AreaSelectWindow_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
            DialogResult = false;
        }
        else if (e.Key == Key.Return)
        {
            if (tpCenter != null)
                tpCenter.IsOpen = false;
            DialogResult = true;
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

    public void SetPosition(double x, double y)
    {
        Left = x;
        Top = y;
    }

    /// <summary>
    /// Takes physical pixels; at a scale of 1.5, a size of 600 by 300 becomes 400 by 200 window
    /// units.
    /// </summary>
    public void SetSize(double width, double height)
    {
        Width = width / _scaleX;
        Height = height / _scaleY;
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
        // M11 and M22 of TransformToDevice are the horizontal and vertical DPI scales, for example
        // 1.5 at 150 percent. Without a composition target, both stay 1.0.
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

    private void SelectArea(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }

    private void WindowSizeChanged(object sender, SizeChangedEventArgs e)
    {
        var size = Width + Height;
        // Compares Width plus Height with MaxWidth plus MaxHeight; 600 out of 1200 gives 50.
        var percent = size / (MaxHeight + MaxWidth) * 100.0;

        windowBorder.BorderBrush = PercentToBrush(percent);
        txtInfo1.Foreground = PercentToBrush(percent);
        txtInfo2.Foreground = PercentToBrush(percent);
    }

    public static Brush PercentToBrush(double percent)
    {
        // 0 percent gives pure green, 100 gives pure red, and 50 gives red and green both at 127.
        var red = (byte)(255 * (percent / 100));
        var green = (byte)(255 * (1 - percent / 100));

       return new SolidColorBrush(Color.FromRgb(red, green, 0));
    }
}
