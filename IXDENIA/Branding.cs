/*
 * Rebrands a host WPF application at run time and manages its launch at Windows sign-in.
 * GetSettingsPath picks a per-user settings file and seeds it from older copies. Theme overwrites
 * brushes in the application's first merged dictionary. Attach hooks a window's Loaded event,
 * which retitles the window, sets its icon, rebuilds the About window, extends the Settings
 * window, and then queues a tree walk that rewrites visible text through Rename. Startup registers
 * a quoted command with a --startup flag under the current user's Run key, and reaches the host's
 * settings loader and elevation helper by reflection.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;

namespace IXDENIA;

/// <summary>
/// Static helpers that keep no mutable state between calls. Attach has effect only if it runs
/// before the window raises Loaded, because Loaded is what triggers the rename pass.
/// </summary>
public static class Branding
{
    public const string Website = "https://macro-site.example/";
    public const string Discord = "https://discord.gg/EXAMPLE";

    // Update checks are disabled.
    public static Task CheckForUpdates(string version) => Task.FromResult(0);

    // Portable first launch may be in a read-only location (for example Desktop
    // or Documents). Seed the writable profile from any old installed copy.
    public static string GetSettingsPath()
    {
        string local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        // The arguments are, in order, the writable per-user folder, the folder of the running
        // executable, and an older per-user Programs install folder. The older install folder is
        // the first one checked when seeding.
        return ResolveSettingsPath(
            Path.Combine(local, "YKMacro"),
            AppDomain.CurrentDomain.BaseDirectory,
            Path.Combine(local, "Programs", "YKMacro"));
    }

    /// <summary>
    /// Always returns userFolder\settings.json, creating userFolder if needed, and never overwrites
    /// an existing file. Seeds are tried in array order and only the first existing one is copied,
    /// so an old installed settings.json wins over one beside the executable, which wins over
    /// settings.default.json. If no seed exists, the path is returned without a file.
    /// </summary>
    internal static string ResolveSettingsPath(string userFolder, string appFolder, string oldInstallFolder)
    {
        Directory.CreateDirectory(userFolder);
        string path = Path.Combine(userFolder, "settings.json");
        if (!File.Exists(path))
        {
            string[] seeds =
            {
                Path.Combine(oldInstallFolder, "settings.json"),
                Path.Combine(appFolder, "settings.json"),
                Path.Combine(appFolder, "settings.default.json")
            };
            foreach (string seed in seeds)
                if (File.Exists(seed))
                {
                    // The catch covers another process creating the file between the Exists check
                    // and the copy. The error is rethrown only if the target still does not exist
                    // afterwards; other exceptions propagate unchanged.
                    try { File.Copy(seed, path, overwrite: false); }
                    catch (IOException) { if (!File.Exists(path)) throw; }
                    // Stops after the first existing seed, even when the copy was skipped because
                    // the target appeared in the meantime.
                    break;
                }
        }
        return path;
    }

    // User-facing texts of the upstream app still read QuavoLin. Rename those occurrences.
    private static string Rename(string s)
    {
        // Null passes through, so callers can pass unset titles or texts directly.
        if (s == null) return null;
        // These two checks replace the whole string: any text containing the community phrase
        // becomes the Discord phrase, and only an exact match changes the toggle label. The
        // Replace chain runs only when neither check matched.
        if (s.Contains("Join our QuavoLin community")) return "Join IXDENIA's Discord server"; // About tab link
        if (s == "Enable on start") return "Enable macro system when app opens";
        // The full product name is replaced before the bare QuavoLin. Reversing the order would
        // turn it into "TGM Gaming Macro (YKMacro)".
        return s
            .Replace("TGM Gaming Macro (QuavoLin)", "YKMacro")
            .Replace("QuavoLin", "YKMacro")
            .Replace("quavolin-site.example", "macro-site.example")
            .Replace("upstream-maker.example", "macro-site.example");
    }

    // Retint the first merged dictionary the upstream executable loads with a
    // purple colour family.
    public static void Theme()
    {
        var app = Application.Current;
        // Without an application or any merged dictionary there is nothing to retint. Index 0 is
        // taken as the dictionary to change.
        if (app == null || app.Resources.MergedDictionaries.Count == 0) return;
        var r = app.Resources.MergedDictionaries[0];
        var keys = new[] { "borderColorKey", "windowBorderKey", "windowBackgroundKey", "backgroundColorKey",
            "secondaryGrayKey", "secondaryColorKey", "secondaryColor2Key", "secondaryColor3Key",
            "actionButtonColorKey", "actionButtonHoverKey", "scrollbarColorKey", "scrollbarMouseOverColorKey",
            "scrollbarDragColorKey", "itemBackgroundColorKey", "itemSelectedBackgroundColorKey",
            "itemSelectedBorderColorKey", "textColor", "otherActionValueColorKey" };
        var values = new[] { "#160E24", "#A78BFA", "#181120", "#21172C",
            "#30233E", "#7C3AED", "#58249C", "#342047",
            "#7C3AED", "#9D61FF", "#7C3AED", "#A78BFA",
            "#C4B5FD", "#281B35", "#4A2A67", "#A78BFA",
            "#EDE9F5", "#D8B4FE" };
        // keys and values are parallel arrays of 18 entries, paired by index. A key added without
        // a value at the same position throws IndexOutOfRangeException or shifts every later
        // colour.
        for (int i = 0; i < keys.Length; i++)
        {
            var b = new SolidColorBrush((Color)ColorConverter.ConvertFromString(values[i]));
            // Freezing makes each brush read-only, so it can be shared by many elements without
            // change tracking.
            b.Freeze();
            // Assigning replaces the resource in the dictionary. Elements using DynamicResource
            // pick up the new brush; StaticResource lookups that were already resolved keep the
            // old one.
            r[keys[i]] = b;
        }
        // An angle of 0 makes the gradient run horizontally, from the first colour to the second.
        var header = new LinearGradientBrush(Color.FromRgb(0x5C, 0x24, 0x9E), Color.FromRgb(0x7C, 0x3A, 0xED), 0);
        header.Freeze();
        r["macroItemHeaderColorKey"] = header;
    }

    /// <summary>
    /// Each call adds one more handler, so attaching the same window twice runs OnLoaded twice.
    /// </summary>
    public static void Attach(Window w) => w.Loaded += OnLoaded;

    private static void OnLoaded(object sender, RoutedEventArgs e)
    {
        var w = (Window)sender;
        w.Title = Rename(w.Title);

        // The frozen icon is shared with the About panel built below.
        var icon = new BitmapImage(new Uri("pack://application:,,,/QuavoLin;component/images/app_icon_48.png"));
        icon.Freeze();
        w.Icon = icon;

        // Windows are matched by full type name because those types are reached only at run time.
        // MakeAbout replaces the content before the queued walk runs, so the walk sees the new
        // panel.
        if (w.GetType().FullName == "QuavoLin.UI.Windows.About") MakeAbout(w, icon);
        if (w.GetType().FullName == "QuavoLin.UI.Windows.Settings") Startup.AddSetting(w);

        // Queued at Loaded priority so the walk runs after pending layout and template work, when
        // templated parts exist in the visual tree. Each window gets a fresh seen set.
        w.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded,
            new Action(() => Walk(w, new System.Collections.Generic.HashSet<DependencyObject>())));
    }

    /// <summary>
    /// Depth-first recursion over every reachable object. seen ensures each object is visited once,
    /// because the logical and visual trees overlap and tooltips can lead back into the tree. Each
    /// tree level adds one stack frame.
    /// </summary>
    private static void Walk(DependencyObject obj, System.Collections.Generic.HashSet<DependencyObject> seen)
    {
        if (obj == null || !seen.Add(obj)) return;
        if (obj is FrameworkElement fe)
        {
            // The Discord image gets fixed tooltip text whatever its current value. Other string
            // tooltips go through Rename, and non-string tooltips, such as ToolTip controls, are
            // walked for their own text.
            if (fe.Name == "imgDiscord") fe.ToolTip = "Join IXDENIA's Discord server";
            else if (fe.ToolTip is string tt) fe.ToolTip = Rename(tt);
            if (fe.ToolTip is DependencyObject td) Walk(td, seen);
        }
        // Bound text is left to its binding. Comparing first avoids setting a value that Rename
        // did not change.
        if (obj is TextBlock tb && !BindingOperations.IsDataBound(tb, TextBlock.TextProperty))
        {
            var t = Rename(tb.Text);
            if (t != tb.Text) tb.SetCurrentValue(TextBlock.TextProperty, t);
        }
        // Only string content is renamed here; content objects are reached by the child walks
        // below.
        if (obj is ContentControl cc && cc.Content is string cs
            && !BindingOperations.IsDataBound(cc, ContentControl.ContentProperty))
            cc.SetCurrentValue(ContentControl.ContentProperty, Rename(cs));

        // Walk both the logical and the visual tree.
        foreach (var child in LogicalTreeHelper.GetChildren(obj))
            if (child is DependencyObject d) Walk(d, seen);
        // VisualTreeHelper accepts only Visual or Visual3D and throws for other objects, such as
        // content elements, so the type test guards the call.
        if (obj is System.Windows.Media.Visual || obj is System.Windows.Media.Media3D.Visual3D)
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
                Walk(VisualTreeHelper.GetChild(obj, i), seen);
    }

    // Replace the upstream About pane with a native panel.
    private static void MakeAbout(Window w, ImageSource icon)
    {
        // The panel becomes the whole window content, so the previous About layout and its
        // handlers are dropped. The version line is fixed text and does not read the running
        // version.
        var p = new StackPanel { Margin = new Thickness(28), HorizontalAlignment = System.Windows.HorizontalAlignment.Center };
        p.Children.Add(new System.Windows.Controls.Image { Source = icon, Width = 52, Height = 52, Margin = new Thickness(0, 4, 0, 12) });
        p.Children.Add(new TextBlock { Text = "YKMacro", FontSize = 20, FontWeight = FontWeights.Bold,
            Foreground = Brushes.White, HorizontalAlignment = System.Windows.HorizontalAlignment.Center });
        p.Children.Add(new TextBlock { Text = "v3.053", FontSize = 13, Foreground = Brushes.Lavender,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Center, Margin = new Thickness(0, 4, 0, 14) });
        p.Children.Add(new TextBlock { Text = "Fenrerix edition", FontSize = 14, Foreground = Brushes.Lavender,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Center });
        p.Children.Add(new TextBlock { Text = "macro-site.example", FontSize = 12, Foreground = Brushes.Lavender,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Center, Margin = new Thickness(0, 4, 0, 12) });
        var logo = new System.Windows.Controls.Image
        {
            Source = new BitmapImage(new Uri("pack://application:,,,/QuavoLin;component/images/alnetix_logo.png")),
            Width = 150, Height = 40, Cursor = System.Windows.Input.Cursors.Hand, ToolTip = "Open Fenrerix"
        };
        // UseShellExecute lets the shell open Website in the default handler; without it, .NET
        // Core and later try to start the URL as an executable.
        logo.MouseLeftButtonDown += (s, e) => Process.Start(new ProcessStartInfo(Website) { UseShellExecute = true });
        p.Children.Add(logo);
        w.Content = p;
    }
}

/// <summary>
/// Controls the per-user sign-in entry and the behaviour of launches that carry the --startup flag.
/// </summary>
public static class Startup
{
    public const string EntryName = "YKMacro";
    private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
    private const string ApprovedKey = @"Software\Microsoft\Windows\CurrentVersion\Explorer\StartupApproved\Run";

    /// <summary>
    /// True when any argument exactly equals --startup (case-sensitive), which is the flag that
    /// Command appends.
    /// </summary>
    public static bool IsStartupLaunch => Environment.GetCommandLineArgs().Any(a => a == "--startup");

    /// <summary>
    /// Throws ArgumentException for relative paths, paths containing a double quote, and missing
    /// files. Otherwise returns the quoted full path followed by --startup; for C:\Apps\m.exe that
    /// is "C:\Apps\m.exe" --startup, 25 characters.
    /// </summary>
    public static string Command(string executable)
    {
        // A double quote inside the path would break the quoting of the command string.
        if (!Path.IsPathRooted(executable) || executable.IndexOf('"') >= 0 || !File.Exists(executable))
            throw new ArgumentException("The installed YKMacro executable was not found.");
        string command = "\"" + Path.GetFullPath(executable) + "\" --startup";
        // The limit applies to the whole command, including both quotes and the flag.
        if (command.Length > 260) throw new ArgumentException("The application path is too long for Windows startup.");
        return command;
    }

    /// <summary>
    /// Command runs first, so an invalid executable throws instead of returning false.
    /// </summary>
    public static bool IsEnabled(string executable) =>
        ReadRegistration(RunKey, ApprovedKey, EntryName, Command(executable));

    public static void SetEnabled(string executable, bool enabled) =>
        WriteRegistration(RunKey, ApprovedKey, EntryName, Command(executable), enabled);

    /// <summary>
    /// Returns enabled only when the Run value equals expected, ignoring case, and the
    /// StartupApproved value does not start with byte 3 or 7. A Run entry that points to another
    /// path reads as disabled. A missing approved key, a missing value, or an empty byte array
    /// counts as enabled.
    /// </summary>
    internal static bool ReadRegistration(string runPath, string approvedPath, string name, string expected)
    {
        // Reading and writing both open the same 64-bit view, so they see the same values.
        using (var root = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64))
        {
            using (var run = root.OpenSubKey(runPath))
            if (run == null || !string.Equals(run.GetValue(name) as string, expected, StringComparison.OrdinalIgnoreCase)) return false;
            using (var approved = root.OpenSubKey(approvedPath))
            {
                byte[] state = approved == null ? null : approved.GetValue(name) as byte[];
                return state == null || state.Length == 0 || (state[0] != 3 && state[0] != 7);
            }
        }
    }

    /// <summary>
    /// Enabling writes the command as a string value, replacing any earlier path; disabling removes
    /// the value and ignores a missing one. In both cases any StartupApproved entry for the name is
    /// deleted so it cannot override the new setting. The approved key itself is never created.
    /// </summary>
    internal static void WriteRegistration(string runPath, string approvedPath, string name, string command, bool enabled)
    {
        using (var root = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64))
        {
            using (var run = root.CreateSubKey(runPath))
            {
                if (enabled) run.SetValue(name, command, RegistryValueKind.String);
                else run.DeleteValue(name, false);
            }
            using (var approved = root.OpenSubKey(approvedPath, true))
                if (approved != null) approved.DeleteValue(name, false);
        }
    }

    /// <summary>
    /// In a startup launch, if the named mutex exists and cannot be taken at once, another process
    /// holds it and this process exits with code 0. If it is taken, it is released immediately, so
    /// this method keeps no hold on it. Other launches skip the check entirely. The host's
    /// LoadSettings is then invoked by reflection; a missing type or method raises
    /// NullReferenceException, and errors inside it arrive wrapped in TargetInvocationException.
    /// </summary>
    public static bool LoadSettings(string version)
    {
        if (IsStartupLaunch && Mutex.TryOpenExisting("alnetix-TMACRO", out var m))
        {
            using (m)
            {
                bool acquired = false;
                // An abandoned mutex means the owning process has ended.
                try { acquired = m.WaitOne(0); } catch (AbandonedMutexException) { acquired = true; }
                if (acquired) m.ReleaseMutex(); else Environment.Exit(0);
            }
        }
        Assembly assembly = Assembly.Load("QuavoLin.Core");
        Type type = assembly.GetType("QuavoLin.Core.Utilities");
        MethodInfo method = type.GetMethod("LoadSettings", BindingFlags.Public | BindingFlags.Static);
        return (bool)method.Invoke(null, new object[] { version });
    }

    // A startup launch skips the elevation request.
    public static void RunAsAdmin()
    {
        if (IsStartupLaunch) return;
        // The helper is looked up in the entry assembly, and non-public static methods are
        // included in the search.
        Assembly tgm = Assembly.GetEntryAssembly();
        Type ioHelper = tgm.GetType("QuavoLin.UI.Helpers.IOHelper");
        MethodInfo runAsAdmin = ioHelper.GetMethod("RunAsAdmin",
            BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
        runAsAdmin.Invoke(null, null);
    }

    public static void AddSetting(Window window)
    {
        // Without the admin checkbox, or without a vertical StackPanel above it, nothing is added.
        if (!(window.FindName("cbAdminPriv") is CheckBox cb)) return;
        // oldRow tracks the ancestor of the checkbox that sits directly in the found panel, so the
        // new row lands right after it.
        DependencyObject oldRow = cb, p = LogicalTreeHelper.GetParent(oldRow);
        StackPanel panel = null;
        while (p != null)
        {
            if (p is StackPanel row && row.Orientation == Orientation.Vertical) { panel = row; break; }
            oldRow = p;
            p = LogicalTreeHelper.GetParent(p);
        }
        if (panel == null) return;
        // The path of the running executable is what gets registered, so a later move of the file
        // makes IsEnabled read false.
        string executable = Process.GetCurrentProcess().MainModule.FileName;
        var settingRow = new Grid { Margin = new Thickness(0, 4, 0, 4), MinHeight = 22 };
        settingRow.ColumnDefinitions.Add(new ColumnDefinition());
        settingRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        var label = new TextBlock { Text = "Open YKMacro when Windows starts", FontSize = 13,
            Foreground = Brushes.White, VerticalAlignment = System.Windows.VerticalAlignment.Center };
        // The initial state is read from the registry when the window loads. Reusing the
        // checkbox's style keeps the host's look.
        var check = new CheckBox { Name = "YKWindowsStartup", Style = cb.Style,
            VerticalAlignment = System.Windows.VerticalAlignment.Center, IsChecked = IsEnabled(executable),
            ToolTip = "Open at sign-in and show YKMacro in Task Manager Startup apps. Applies immediately." };
        Grid.SetColumn(check, 1);
        settingRow.Children.Add(label);
        settingRow.Children.Add(check);
        int index = panel.Children.IndexOf(oldRow as UIElement);
        // If oldRow is not a direct child of the panel, IndexOf returns -1 and the row is inserted
        // at the top.
        panel.Children.Insert(index < 0 ? 0 : index + 1, settingRow);
        // Setting IsChecked during a rollback raises Checked or Unchecked again, so resetting
        // makes the handler ignore that event.
        bool resetting = false;
        RoutedEventHandler save = (s, e) =>
        {
            if (resetting) return;
            bool enabled = check.IsChecked == true;
            try { SetEnabled(executable, enabled); }
            catch (Exception ex)
            {
                resetting = true;
                check.IsChecked = !enabled;
                resetting = false;
                MessageBox.Show(window, "Windows startup could not be changed.\n" + ex.Message,
                    EntryName, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        };
        check.Checked += save;
        check.Unchecked += save;
        // Clicking the label toggles the box. A null (indeterminate) state counts as unchecked, so
        // the click makes it checked.
        label.MouseLeftButtonDown += (s, e) => check.IsChecked = check.IsChecked != true;
    }
}
