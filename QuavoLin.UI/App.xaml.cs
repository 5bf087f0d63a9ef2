using System;
using System.Linq;
using System.Threading;
using System.Windows;
using IXDENIA;
using QuavoLin.Core;
using QuavoLin.UI.Helpers;
using QuavoLin.UI.Windows;

namespace QuavoLin.UI
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Held for the app's life, so a second instance (and a --startup launch) exits.
        /// </summary>
        private static Mutex instanceMutex;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            Branding.Theme();
            AppSettings.SettingsPath = Branding.GetSettingsPath();
            // False when there was no settings file yet: the first launch.
            bool hasSettings = IXDENIA.Startup.LoadSettings(UIHelper.Version);

            instanceMutex = new Mutex(false, "alnetix-TMACRO");
            bool owned;
            // An abandoned mutex means the instance holding it has ended. The wait lets an instance
            // that is restarting this one (Precision Boost) end first.
            try { owned = instanceMutex.WaitOne(TimeSpan.FromSeconds(5)); }
            catch (AbandonedMutexException) { owned = true; }
            if (!owned)
            {
                Shutdown();
                return;
            }

            IXDENIA.Startup.RunAsAdmin();

            DispatcherUnhandledException += (s, args) =>
            {
                args.Handled = true;
                ShowCrash(args.Exception);
                // A crash before Main is up leaves nothing to go on with.
                if (ShutdownMode == ShutdownMode.OnExplicitShutdown) Shutdown();
            };
            AppDomain.CurrentDomain.UnhandledException += (s, args) =>
                Dispatcher.Invoke(() => ShowCrash(args.ExceptionObject as Exception));

            if (!hasSettings) new FirstLaunchSettings().ShowDialog();

            Utilities.ApplyPrecisionBoost();
            AppSettings.InputListener.Start();
            AppSettings.MaxHeight = SystemParameters.WorkArea.Height;
            _ = Branding.CheckForUpdates(UIHelper.Version);

            // The file association opens the exe with the project's path.
            MainWindow = new Main(e.Args.FirstOrDefault(a => a != "--startup"));
            // Dialogs closed before Main must not end the app, hence OnExplicitShutdown until now.
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            MainWindow.Show();
        }

        private static void ShowCrash(Exception ex)
        {
            new CrashWindow(ex?.ToString()).ShowDialog();
        }
    }
}
