using System.Linq;
using System.Windows;
using IXDENIA;

namespace QuavoLin.UI.CustomControls
{
    /// <summary>
    /// Base of the app's windows: owned by the window it was opened from, themed and branded.
    /// </summary>
    public class TGWindow : Window
    {
        public TGWindow()
        {
            // Only a window that has been shown can own another; this one is not shown yet.
            var owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive)
                        ?? Application.Current?.MainWindow;
            if (owner != null && owner != this && owner.IsLoaded) Owner = owner;

            SetResourceReference(BackgroundProperty, "windowBackgroundKey");
            SetResourceReference(ForegroundProperty, "textColor");
            Branding.Attach(this);
        }
    }
}
