/*
 * Shows the app's fixed help, notice and warning dialogs through Messenger.New, with one static
 * method per topic that passes message text, a title and a button caption. The two methods that
 * pass isYesNo: true, with an empty fourth argument, return Messenger.New's bool to the caller.
 * Any range or default stated in these texts is not checked by these methods.
 */
using System.Windows;
using QuavoLin.Core;

namespace QuavoLin.UI.Helpers
{
    public static class MessageHelper
    {
        /// <summary>
        /// Help for the input limit; the text states a range of 0 to 999, where 0 turns the limit
        /// off and 60 means up to 60 inputs a second.
        /// </summary>
        internal static void ShowInputLimitInfoMessage()
        {
            Messenger.New("What is Input Limit?\r\n\r\nInput Limit controls how fast your macro sends actions. It adds small pauses between them to match the speed you set.\r\nFor example, if you set it to 60, your macro will try to send up to 60 key presses or mouse clicks every second.\r\n\r\nSetting a value higher than what your system can handle doesn’t mean it will reach that speed. If the limit is too high, the system will simply send inputs as fast as it can instead.\r\n\r\nUsing a balanced value helps your macros run smoother, stay stable, and perform consistently on any computer.\r\n\r\n## You can enter a value between 0 and 999. Setting it to 0 disables the Input Limit completely. ##\r\n\r\nYou can also set a different Input Limit for each macro in the Macro Editor.\r\n\r\nNote: Most games can’t process more inputs than their frame rate (FPS). Setting a limit higher than your FPS won’t improve performance and may even cause lag in the game or on your system.\r\n",
                "Input Limit", "Got it!");
        }

        /// <summary>
        /// Help for the per-macro legacy mode switch, which the text says turns on by itself for
        /// projects from older builds.
        /// </summary>
        internal static void ShowLegacyModeInfoMessage()
        {
            Messenger.New("What is Legacy Mode?\r\n\r\nLegacy Mode makes PeldaVex try to mimic the performance behavior of older versions (v2.94 and earlier).\r\n\r\nWhen enabled, it adjusts internal timing and processing to behave similarly to how macros used to run in those legacy builds.\r\n\r\nThis feature helps macros created with older versions perform almost the same in the latest PeldaVex, keeping their speed, timing, and feel as close as possible to the original.\r\n\r\nLegacy Mode can be enabled or disabled per macro in the Macro Editor.\r\n\r\nWhen you load a project created with an older PeldaVex version, Legacy Mode will be automatically enabled for those macros to preserve compatibility.",
                "Legacy Mode", "Got it!");
        }

        /// <summary>
        /// Tells the user that a theme change applies only after a restart; it changes no setting
        /// itself.
        /// </summary>
        internal static void ShowThemeMessage()
        {
            Messenger.New("PeldaVex needs to be restarted for the theme to take effect.", "Information", "OK");
        }

        /// <summary>
        /// Notice about running without administrator rights that points to the settings switch;
        /// the yes/no result goes back to the caller.
        /// </summary>
        internal static bool ShowAdministratorInfoMessage()
        {
            return Messenger.New("PeldaVex Notice\r\n\r\nPeldaVex isn’t running with administrator rights.\r\nIf your game is launched as administrator, please restart PeldaVex as administrator too, otherwise it might not be able to send inputs to the game.\r\n\r\nHow to run PeldaVex as administrator:\r\n● Go to Settings, enable \"Run as Administrator\", then restart PeldaVex.",
                                    "Not running as admin", "Got it!", "", isYesNo: true);
        }

        /// <summary>
        /// Yes/no reminder naming the official edition and its site; the bool result is returned
        /// unchanged.
        /// </summary>
        internal static bool ShowOfficialSourceReminderMessage()
        {
            return Messenger.New("PeldaVex — Fenrerix edition.\nWebsite: https://www.product-site.example/",
                                    "Friendly Reminder!", "Got it!", "", isYesNo: true);
        }

        /// <summary>
        /// Help for match tolerance: how close each single pixel must be to count as a match.
        /// </summary>
        internal static void ShowMatchToleranceInfoMessage()
        {
            Messenger.New("What is Match Tolerance?\r\n\r\nControls how similar each pixel has to be to count as a match. \r\nHigher tolerance means the program allows more differences;\r\nlower tolerance means pixels must be almost identical.",
                "Match Tolerance", "Got it!");
        }


        /// <summary>
        /// Help for match threshold, the share of pixels that must match; at 90% a 100×100 image
        /// needs 9,000 of its 10,000 pixels.
        /// </summary>
        internal static void ShowMatchThresholdInfoMessage()
        {
            Messenger.New("What is Match Threshold?\r\n\r\nSets the percentage of pixels that must match for the image to be considered found. \r\n\r\nFor example: \r\nIf your image is 100×100 px (10,000 pixels) and the threshold is 90%, \r\nat least 9,000 pixels must match for the action to trigger.",
                "Match Threshold", "Got it!");
        }

        /// <summary>
        /// Help for color tolerance; its stated 5% default matches the default and fallback value
        /// of 5 used by UCWaitForColorAction.
        /// </summary>
        internal static void ShowColorToleranceInfoMessage()
        {
            Messenger.New("What is Color Tolerance?\r\n\r\nControls how closely colors must match. \r\nLower = stricter, higher = more flexible (default: 5%). \r\n\r\nFor example: \r\n5% = 95% match needed, \r\n10% = 90% match.",
                "Color Tolerance", "Got it!");
        }

        /// <summary>
        /// Warning that recorded position differences can replay differently while Windows mouse
        /// acceleration is on, with steps to turn it off.
        /// </summary>
        internal static void RecordPosDifferenceInfoMessage()
        {
            Messenger.New("Macros recorded with \"SaveAction Position Differences\" may move differently if Windows 'Enhance Pointer Precision' (mouse acceleration) is enabled.\n\nTo disable it:\n1. Open Settings → Mouse Mouse Settings.\n2. Uncheck \"Enhance pointer precision\".\nDisabling it ensures the macro replays mouse movement more accurately.",
                "Warning", "OK");
        }
    }
}
