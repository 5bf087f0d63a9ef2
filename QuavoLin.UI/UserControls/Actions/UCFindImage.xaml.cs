/*
 * Lets the user set up a find-image macro action: a target image up to 100x100 pixels, taken from
 * a PNG/BMP file or captured from the screen, a screen search area, match tolerance and threshold,
 * and found/not-found options. The chosen bitmap and area are kept in private fields. The button
 * handlers fill them, or LoadAction fills them from an existing action, and each new image is
 * shown in a preview. SaveAction rejects a missing image, an oversized image or an unset area,
 * then builds a new action with the bitmap encoded as Base64 and the percent threshold turned into
 * a fraction. Both screen-picking handlers hide other windows while their overlay is open.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using QuavoLin.Core;
using QuavoLin.Core.Abstracts;
using QuavoLin.Core.Core.Helpers;
using QuavoLin.Core.MacroActions;
using QuavoLin.UI.CustomControls;
using QuavoLin.UI.Helpers;
using QuavoLin.UI.Windows;
using Messenger = QuavoLin.UI.Helpers.Messenger;
using Point = System.Drawing.Point;

namespace QuavoLin.UI.UserControls.Actions;

public partial class UCFindImage : MacroActionUIBase
{
    private Bitmap TargetImage;
    private Point SearchAreaPosition;
    /// <summary>
    /// Holds width in X and height in Y; the default (0,0) means no area has been chosen yet.
    /// </summary>
    private Point SearchAreaSize;

    /// <summary>
    /// A single dialog is reused for every pick, so the filter set in the constructor applies each
    /// time.
    /// </summary>
    private System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();


    #region Bindings
    public override Type ActionType => typeof(FindImageAction);

    public override string ActionName => "Find Image";
    public override string ActionIcon => "/Images/Actions/find_image_48.png";
    public override string ActionDescription => "Searches for the target image in the specified area and moves the mouse cursor over it or clicks it when found.";


    private int imageNotFoundOption = 0;
    public int ImageNotFoundOption
    {
        get => imageNotFoundOption;
        set
        {
            imageNotFoundOption = value;
            OnPropertyChanged(nameof(ImageNotFoundOption));
        }
    }


    private int imageFoundOption = 0;
    public int ImageFoundOption
    {
        get => imageFoundOption;
        set
        {
            imageFoundOption = value;
            OnPropertyChanged(nameof(ImageFoundOption));
        }
    }


    private int matchTolerance = 25;
    public int MatchTolerance
    {
        get => matchTolerance;
        set
        {
            matchTolerance = value;
            OnPropertyChanged(nameof(MatchTolerance));
        }
    }

    /// <summary>
    /// Kept as a percentage for the UI; 85 here is saved as 0.85.
    /// </summary>
    private double matchThreshold = 85;
    public double MatchThreshold
    {
        get => matchThreshold;
        set
        {
            matchThreshold = value;
            OnPropertyChanged(nameof(MatchThreshold));
        }
    }
    #endregion

    /// <summary>
    /// Save action settings
    /// </summary>
    public override IMacroAction SaveAction()
    {
        if (TargetImage == null)
        {
            Messenger.New("Please select an image to find.", "No Image Selected", "OK");
            return null;
        }

        // An image from a screen capture or from LoadAction never passes the file-picker size
        // check, so the 100x100 limit is enforced again here.
        if (TargetImage.Width > 100 || TargetImage.Height > 100)
        {
            Messenger.New("Please select an image smaller than 100x100 pixels.", "Image Too Large", "OK");
            return null;
        }

        // Only an all-zero size counts as unset; a size such as (50,0) passes this check.
        if (SearchAreaSize == default)
        {
            Messenger.New("Please select the search area.", "Search Area Not Set", "OK");
            return null;
        }

        FindImageAction newAction = (FindImageAction)Activator.CreateInstance(ActionType);
        newAction.ImageBase64 = ImageHelper.BitmapToBase64(TargetImage);
        newAction.SearchAreaPosition = SearchAreaPosition;
        newAction.SearchAreaSize = SearchAreaSize;
        // Percent to fraction, e.g. 85 becomes 0.85.
        newAction.MatchThreshold = MatchThreshold / 100;
        newAction.MatchTolerance = (byte)MatchTolerance;
        newAction.ImageNotFoundOption = ImageNotFoundOption;
        newAction.ImageFoundOption = ImageFoundOption;

        return newAction;
    }

    /// <summary>
    /// Load given action settings to the UI
    /// </summary>
    public override void LoadAction(IMacroAction action)
    {
        // An action of another type is ignored and the UI keeps its current values.
        if (action.GetType() != ActionType) return;
        FindImageAction customAction = (FindImageAction)action;

        // Without a cached image nothing is loaded, not even the area or match settings.
        if (customAction.TargetCachedImage == null) return;

        TargetImage = customAction.TargetCachedImage?.OriginalBitmap;
        BitmapToPreview(customAction.TargetCachedImage?.OriginalBitmap);

        SearchAreaPosition = customAction.SearchAreaPosition;
        SearchAreaSize = customAction.SearchAreaSize;

        // Rounding before the cast keeps a stored value such as 0.57, whose product may come out
        // slightly under 57, from truncating to 56.
        MatchThreshold = (int)Math.Round(customAction.MatchThreshold * 100);
        MatchTolerance = customAction.MatchTolerance;
        ImageFoundOption = customAction.ImageFoundOption;
        ImageNotFoundOption = customAction.ImageNotFoundOption;
    }

    public UCFindImage()
    {
        // Selection dialog for pick the target image
        openFileDialog.Filter = "Image File (*.png; *.bmp)|*.png; *.bmp";
        // Set before InitializeComponent so the XAML bindings resolve against this control's
        // properties.
        DataContext = this;

        InitializeComponent();

        btnMatchToleranceInfo.Click += (s, e) => MessageHelper.ShowMatchToleranceInfoMessage();
        btnMatchThresholdInfo.Click += (s, e) => MessageHelper.ShowMatchThresholdInfoMessage();
    }


    private void BitmapToPreview(Bitmap bitmap)
    {
        // Convert bitmap image to WPF BitmapSource to display in Image control
        nint hBitmap = bitmap.GetHbitmap(); // get handle (pointer) of the bitmap image
        BitmapSource bitmapSource = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        // The GDI bitmap created by GetHbitmap is released once the BitmapSource has been built
        // from it.
        NativeMethods.DeleteObject(hBitmap);

        // Matches the 100x100 maximum image size.
        imgObjectPreview.Width = 100;
        imgObjectPreview.Height = 100;
        imgObjectPreview.Source = bitmapSource;
    }
    /// <summary>
    /// Select image button click event
    /// </summary>
    private void btnSelectObjectImageClick(object sender, RoutedEventArgs e)
    {
        if (openFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;

        string filename = openFileDialog.FileName;

        if (!File.Exists(filename))
        {
            Messenger.New("Selected file does not exist.", "File Not Found", "OK");
            return;
        }

        // Comparing the lower-cased extension accepts names such as .PNG as well as .png.
        if (!Path.GetExtension(filename).ToLower().Equals(".png") && !Path.GetExtension(filename).ToLower().Equals(".bmp"))
        {
            Messenger.New("Please select a PNG or BMP image.", "Invalid File", "OK");
            return;
        }

        Bitmap targetImage = ImageHelper.BitmapFromFile(filename);

        if (targetImage.Width > 100 || targetImage.Height > 100)
        {
            Messenger.New("Please select an image smaller than 100x100 pixels.", "Image Too Large", "OK");
            targetImage.Dispose();
            return;
        }

        // TargetImage gets its own copy, so disposing the loaded bitmap leaves the preview and the
        // saved action unaffected.
        TargetImage = (Bitmap)targetImage.Clone();
        targetImage.Dispose();

        BitmapToPreview(TargetImage);
    }

    /// <summary>
    /// Select search area button click event
    /// </summary>
    private void btnSelectSearchAreaClick(object sender, RoutedEventArgs e)
    {
        // Other windows stay hidden while the overlay is open and are shown again at the end,
        // whether the dialog is confirmed or cancelled.
        UIHelper.HideOtherWindows(true);

        AreaSelectWindow selectWindow = new AreaSelectWindow();
        selectWindow.MaxWidth = AppSettings.Settings.SearchAreaSelectorMaxSize[0];
        selectWindow.MaxHeight = AppSettings.Settings.SearchAreaSelectorMaxSize[1];
        // The overlay starts at the current area, which is position and size (0,0) when none has
        // been chosen.
        selectWindow.SetPosition(SearchAreaPosition.X, SearchAreaPosition.Y);
        selectWindow.SetSize(SearchAreaSize.X, SearchAreaSize.Y);

        if (selectWindow.ShowDialog() == true)
        {
            selectWindow.Close();

            // The DPI-aware values are truncated to whole pixels, e.g. 10.7 becomes 10.
            SearchAreaPosition = new Point((int)selectWindow.DpiAwareLeft, (int)selectWindow.DpiAwareTop);
            SearchAreaSize = new Point((int)selectWindow.DpiAwareWidth, (int)selectWindow.DpiAwareHeight);
        }

        UIHelper.HideOtherWindows(false);
    }

    private void btnCaptureFromScreenClick(object sender, RoutedEventArgs e)
    {
        UIHelper.HideOtherWindows(true);

        CaptureImageFromScreen captureImage = new();

        if (captureImage.ShowDialog() == true)
        {
            captureImage.Close();
            // The captured size is not checked here; SaveAction applies the 100x100 limit.
            TargetImage = ImageHelper.CaptureImage((int)captureImage.DpiAwareLeft, (int)captureImage.DpiAwareTop, (int)captureImage.DpiAwareWidth, (int)captureImage.DpiAwareHeight);
            BitmapToPreview(TargetImage);
        }

        UIHelper.HideOtherWindows(false);
    }
}
