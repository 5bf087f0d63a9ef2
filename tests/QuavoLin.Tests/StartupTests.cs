/*
 * Tests Startup's launch-at-sign-in registration for the current user, using an empty QuavoLin.exe
 * written to a new temporary folder that Dispose deletes.
 */
using System;
using System.IO;
using IXDENIA;
using Microsoft.Win32;
using Xunit;

namespace QuavoLin.Tests
{
    public class StartupTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "quavolin-" + Guid.NewGuid().ToString("N"));
        private readonly string exe;

        public StartupTests()
        {
            Directory.CreateDirectory(root);
            exe = Path.Combine(root, "QuavoLin.exe");
            File.WriteAllText(exe, "");
        }

        public void Dispose() => Directory.Delete(root, true);

        [Fact]
        public void RegistrationRoundTripAndTurnedOffState()
        {
            const string approvedPath = @"Software\Microsoft\Windows\CurrentVersion\Explorer\StartupApproved\Run";
            // The finally block removes the entry even after a failed assertion, so the current
            // user's registry is not left with it.
            try
            {
                Startup.SetEnabled(exe, true);
                Assert.True(Startup.IsEnabled(exe));

                // Task Manager's "disabled" mark turns the entry off until it is enabled again.
                using (var approved = Registry.CurrentUser.CreateSubKey(approvedPath))
                    approved.SetValue(Startup.EntryName, new byte[] { 3, 0, 0, 0 }, RegistryValueKind.Binary);
                Assert.False(Startup.IsEnabled(exe));
                // Enabling again has to clear that mark, not just rewrite the Run entry.
                Startup.SetEnabled(exe, true);
                Assert.True(Startup.IsEnabled(exe));

                Startup.SetEnabled(exe, false);
                Assert.False(Startup.IsEnabled(exe));
            }
            finally
            {
                Startup.SetEnabled(exe, false);
            }
        }

        [Fact]
        public void CommandRefusesPathsWindowsCannotStart()
        {
            // The path is quoted and followed by the --startup argument.
            Assert.Equal("\"" + exe + "\" --startup", Startup.Command(exe));
            // A relative path, a path containing a quote and a path to a missing file are each
            // rejected.
            Assert.Throws<ArgumentException>(() => Startup.Command("QuavoLin.exe"));
            Assert.Throws<ArgumentException>(() => Startup.Command(exe + "\""));
            Assert.Throws<ArgumentException>(() => Startup.Command(Path.Combine(root, "missing.exe")));

            // Two 120-character folders push an existing executable's path past 240 characters,
            // which Command also rejects.
            string deep = Path.Combine(root, new string('d', 120), new string('e', 120));
            Directory.CreateDirectory(deep);
            string longExe = Path.Combine(deep, "QuavoLin.exe");
            File.WriteAllText(longExe, "");
            Assert.Throws<ArgumentException>(() => Startup.Command(longExe));
        }
    }
}
