/*
 * Tests how settings are located, seeded, saved and loaded, using a new temporary folder per test.
 * Branding.ResolveSettingsPath receives the user, app and old subfolders of that folder. The
 * resolved path goes into the static AppSettings.SettingsPath, which Startup.LoadSettings and
 * Utilities.SaveSettings both use. For that reason Dispose points it back at settings.json beside
 * the test binaries before deleting the folder.
 */
using System;
using System.IO;
using IXDENIA;
using QuavoLin.Core;
using QuavoLin.CSInputs.Enums;
using Xunit;

namespace QuavoLin.Tests
{
    public class SettingsTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "quavolin-" + Guid.NewGuid().ToString("N"));
        private string User => Path.Combine(root, "user");
        private string App => Path.Combine(root, "app");
        private string Old => Path.Combine(root, "old");

        public SettingsTests()
        {
            // Only App and Old are created; the User folder starts missing.
            Directory.CreateDirectory(App);
            Directory.CreateDirectory(Old);
        }

        public void Dispose()
        {
            AppSettings.SettingsPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settings.json");
            Directory.Delete(root, true);
        }

        [Fact]
        public void FirstLaunchThenSaveAndLoadThroughStartup()
        {
            AppSettings.SettingsPath = Branding.ResolveSettingsPath(User, App, Old);

            // With no seed files anywhere, loading reports false and creates no file.
            Assert.False(Startup.LoadSettings("1.0"));
            Assert.False(File.Exists(AppSettings.SettingsPath));

            AppSettings.Settings.InputLimit = 42;
            AppSettings.Settings.RecordKey = KeyboardKeys.F8;
            Assert.True(Utilities.SaveSettings());
            // Replacing the model means the asserted values can only come from the file.
            AppSettings.Settings = new Core.Models.SettingsModel();

            Assert.True(Startup.LoadSettings("1.0"));
            Assert.Equal(42, AppSettings.Settings.InputLimit);
            Assert.Equal(KeyboardKeys.F8, AppSettings.Settings.RecordKey);
        }

        [Fact]
        public void SeedsAreTriedInOrderAndNeverReplaceTheProfile()
        {
            File.WriteAllText(Path.Combine(App, "settings.default.json"), "{\"InputLimit\":3}");
            File.WriteAllText(Path.Combine(App, "settings.json"), "{\"InputLimit\":2}");
            File.WriteAllText(Path.Combine(Old, "settings.json"), "{\"InputLimit\":1}");

            AppSettings.SettingsPath = Branding.ResolveSettingsPath(User, App, Old);
            // The old folder's settings (1) are chosen over the app folder's settings.json (2) and
            // settings.default.json (3).
            Assert.True(Startup.LoadSettings("1.0"));
            Assert.Equal(1, AppSettings.Settings.InputLimit);

            File.Delete(Path.Combine(Old, "settings.json"));
            File.WriteAllText(AppSettings.SettingsPath, "{\"InputLimit\":9}");
            // Resolving again with a profile already in place must leave that profile (9) in use.
            Branding.ResolveSettingsPath(User, App, Old);
            Assert.True(Startup.LoadSettings("1.0"));
            Assert.Equal(9, AppSettings.Settings.InputLimit);

            File.Delete(AppSettings.SettingsPath);
            Branding.ResolveSettingsPath(User, App, Old);
            Assert.True(Startup.LoadSettings("1.0"));
            // With the profile and the old settings gone, the app folder's settings.json (2) is
            // used rather than the default file.
            Assert.Equal(2, AppSettings.Settings.InputLimit);
        }

        [Fact]
        public void SaveReportsAFileThatCannotBeWritten()
        {
            // A directory path cannot be written as a file, so SaveSettings must report false
            // instead of throwing.
            AppSettings.SettingsPath = App;
            Assert.False(Utilities.SaveSettings());
        }
    }
}
