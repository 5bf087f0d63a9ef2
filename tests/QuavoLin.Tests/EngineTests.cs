/*
 * Drives the macro engine end to end by feeding key and mouse events straight into the shared
 * AppSettings.InputListener. Triggers built by Watch write every run state they report into one
 * list, and Probe actions count how often a run reaches them. Screen reads, captures and input
 * sending go through static delegates on MacroRun and InputSender, which tests replace with fakes.
 * The constructor switches the system on with fresh settings. Dispose disposes each watched
 * trigger, releases keys and puts the saved delegates back, so each test starts from the same
 * shared state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using QuavoLin.Core;
using QuavoLin.Core.Abstracts;
using QuavoLin.Core.Core.Helpers;
using QuavoLin.Core.Enums;
using QuavoLin.Core.MacroActions;
using QuavoLin.Core.MacroTriggers;
using QuavoLin.Core.Models;
using QuavoLin.CSInputs.Enums;
using QuavoLin.CSInputs.ReadInput;
using QuavoLin.CSInputs.SendInputs;
using Xunit;
using static QuavoLin.Core.Enums.ETriggerRunState;

// The tests share the static AppSettings and InputListener.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuavoLin.Tests
{
    public class EngineTests : IDisposable
    {
        /// <summary>
        /// Counts its runs and stops the run at its StopAt-th.
        /// </summary>
        private class Probe : IMacroAction
        {
            public int Count;
            public int StopAt;
            public string ActionName => "Probe";
            public EActionTypes ActionType => EActionTypes.Wait;
            public object Clone() => MemberwiseClone();

            public void Run(MacroRun run)
            {
                // Interlocked keeps the count exact while the test thread reads it. With StopAt
                // left at 0 the run is never stopped, since the first increment already returns 1.
                if (Interlocked.Increment(ref Count) == StopAt) run.Stop();
            }
        }

        /// <summary>
        /// The delegates in place when the test starts, kept so Dispose can restore whatever a test
        /// swapped in.
        /// </summary>
        private readonly Func<int, int, Color> colorAt = MacroRun.ColorAt;
        private readonly Func<Rectangle, Bitmap> capture = MacroRun.Capture;
        private readonly Func<InputSender.INPUT[], uint> sender = InputSender.Sender;
        private readonly List<MacroTriggerBase> triggers = new List<MacroTriggerBase>();
        /// <summary>
        /// Written by OnRunStatusChanged handlers that may fire off the test thread, so every
        /// access takes a lock on the list.
        /// </summary>
        private readonly List<ETriggerRunState> states = new List<ETriggerRunState>();
        private readonly Probe probe = new Probe();

        public EngineTests()
        {
            // A new SettingsModel per test, so an InputLimit set by one test does not pace the
            // next.
            AppSettings.Settings = new SettingsModel();
            AppSettings.IsEnable = true;
        }

        public void Dispose()
        {
            // Disposing each trigger also ends a run still in progress, as
            // SwitchingOffStopsARunInsideItsWait checks.
            triggers.ForEach(t => t.Dispose());
            // Lets go of the keys a failed test left down, so the listener takes their next press.
            foreach (var key in new[] { KeyboardKeys.F6, KeyboardKeys.F7, KeyboardKeys.F8, KeyboardKeys.F9, KeyboardKeys.LControlKey, KeyboardKeys.LShiftKey })
                Key(key, KeyFlags.KeyUp);
            AppSettings.IsEnable = false;
            MacroRun.ColorAt = colorAt;
            MacroRun.Capture = capture;
            InputSender.Sender = sender;
        }

        /// <summary>
        /// Appends the actions, records each state change under the lock and registers the trigger
        /// for disposal. It returns the trigger with its own type so a test can still change
        /// IsEnable or dispose it.
        /// </summary>
        private T Watch<T>(T trigger, params IMacroAction[] actions) where T : MacroTriggerBase
        {
            trigger.MacroActions.AddRange(actions);
            trigger.OnRunStatusChanged += state => { lock (states) states.Add(state); };
            triggers.Add(trigger);
            return trigger;
        }

        private ETriggerRunState[] States
        {
            // Takes a snapshot, so an assertion compares a fixed array even while a run is still
            // appending.
            get { lock (states) return states.ToArray(); }
        }

        /// <summary>
        /// Bypasses the keyboard hook and calls the listener directly. With injected set, the event
        /// is flagged as one the program sent itself, and NothingFires checks that such events
        /// start nothing.
        /// </summary>
        private static void Key(KeyboardKeys key, KeyFlags flags, bool injected = false) =>
            AppSettings.InputListener.OnKeyboardInput(key, flags, injected);

        private static void Tap(KeyboardKeys key)
        {
            Key(key, KeyFlags.KeyDown);
            Key(key, KeyFlags.KeyUp);
        }

        /// <summary>
        /// Polls every 2 ms for up to about 2 s. It returns false on timeout, so the Assert.True
        /// around it fails instead of the test hanging.
        /// </summary>
        private static bool Eventually(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > 2000) return false;
                Thread.Sleep(2);
            }
            return true;
        }

        // A run's first state is reported before Start returns, so "nothing fired" needs no wait.

        [Theory]
        [InlineData(EKeyTriggerMethod.Press, KeyFlags.KeyDown)]
        [InlineData(EKeyTriggerMethod.Release, KeyFlags.KeyUp)]
        public void PressAndReleaseRunOnceOnTheirEdge(EKeyTriggerMethod method, KeyFlags fires)
        {
            // Press fires on the down edge and Release on the up edge. Either way one run reports
            // RunOnce, then NotRunning, and the probe runs once.
            Watch(new KeyboardTrigger(KeyboardKeys.F6, method, null), probe);

            Key(KeyboardKeys.F6, KeyFlags.KeyDown);
            if (fires == KeyFlags.KeyDown) Assert.True(Eventually(() => States.Length == 2));
            // For Release, the down edge must leave the list empty, which the note above lets the
            // test check at once.
            Assert.Equal(fires == KeyFlags.KeyDown ? 2 : 0, States.Length);
            Key(KeyboardKeys.F6, KeyFlags.KeyUp);

            Assert.True(Eventually(() => States.Length == 2));
            Assert.Equal(new[] { RunOnce, NotRunning }, States);
            Assert.Equal(1, probe.Count);
        }

        [Theory]
        [InlineData(EKeyTriggerMethod.Hold)]
        [InlineData(EKeyTriggerMethod.Toggle)]
        public void HoldRepeatsWhileHeldAndToggleUntilTheNextPress(EKeyTriggerMethod method)
        {
            // The 2 ms wait after the probe makes each pass of the repeating run take time.
            // Reaching a count of 3 proves the run loops while reporting only one Running state.
            Watch(new MouseTrigger(MouseKeys.MouseX1, method, null), probe, new WaitAction { SleepAmount = 2 });
            void Button(KeyFlags flags) => AppSettings.InputListener.OnMouseInput(MouseKeys.MouseX1, flags, false);

            Button(KeyFlags.KeyDown);
            // Toggle starts on the press, so releasing here must not end the run. Only the second
            // press at the next step stops it. Hold stops on its release.
            if (method == EKeyTriggerMethod.Toggle) Button(KeyFlags.KeyUp);
            Assert.True(Eventually(() => probe.Count >= 3));
            Assert.Equal(new[] { Running }, States);
            if (method == EKeyTriggerMethod.Toggle) Button(KeyFlags.KeyDown);
            Button(KeyFlags.KeyUp);

            Assert.True(Eventually(() => States.Length == 2));
            Assert.Equal(new[] { Running, NotRunning }, States);
        }

        [Fact]
        public void ModifiersMustMatchExactly()
        {
            // F8 needs exactly Ctrl and F9 needs no modifier. F8 alone, F9 with Ctrl held and F8
            // with Ctrl and Shift held must all do nothing. Once Shift is up, F8 with Ctrl alone
            // fires once.
            Watch(new KeyboardTrigger(KeyboardKeys.F8, EKeyTriggerMethod.Press, new[] { EModifierKeys.Ctrl }), probe);
            Watch(new KeyboardTrigger(KeyboardKeys.F9, EKeyTriggerMethod.Press, null), probe);

            Tap(KeyboardKeys.F8);
            Key(KeyboardKeys.LControlKey, KeyFlags.KeyDown);
            Tap(KeyboardKeys.F9);
            Key(KeyboardKeys.LShiftKey, KeyFlags.KeyDown);
            Tap(KeyboardKeys.F8);
            Key(KeyboardKeys.LShiftKey, KeyFlags.KeyUp);
            Assert.Empty(States);

            Tap(KeyboardKeys.F8);
            Key(KeyboardKeys.LControlKey, KeyFlags.KeyUp);
            Assert.True(Eventually(() => States.Length == 2));
            Assert.Equal(1, probe.Count);
        }

        [Theory]
        [InlineData("macro off")]
        [InlineData("system off")]
        [InlineData("injected")]
        public void NothingFires(string reason)
        {
            var trigger = Watch(new KeyboardTrigger(KeyboardKeys.F6, EKeyTriggerMethod.Press, null), probe);
            // Each case blocks the same Press trigger differently: the trigger is switched off,
            // the system is switched off, or both events are flagged as injected.
            trigger.IsEnable = reason != "macro off";
            AppSettings.IsEnable = reason != "system off";

            Key(KeyboardKeys.F6, KeyFlags.KeyDown, reason == "injected");
            Key(KeyboardKeys.F6, KeyFlags.KeyUp, reason == "injected");

            Assert.Empty(States);
        }

        [Theory]
        [InlineData("dispose")]
        [InlineData("macro off")]
        [InlineData("system off")]
        public void SwitchingOffStopsARunInsideItsWait(string how)
        {
            // The 10 s wait keeps the run inside its wait. Since Eventually gives up after about 2
            // s, the NotRunning state must come from switching off interrupting the wait, not from
            // the wait ending.
            var trigger = Watch(new KeyboardTrigger(KeyboardKeys.F7, EKeyTriggerMethod.Toggle, null), new WaitAction { SleepAmount = 10000 });
            Tap(KeyboardKeys.F7);
            Assert.Equal(new[] { Running }, States);

            if (how == "dispose") trigger.Dispose();
            else if (how == "macro off") trigger.IsEnable = false;
            else AppSettings.IsEnable = false;
            Assert.True(Eventually(() => States.Length == 2));

            // Switched on again, the trigger fires again, unless it was disposed.
            trigger.IsEnable = AppSettings.IsEnable = true;
            Tap(KeyboardKeys.F7);
            // A disposed trigger stays at its two states, while the others report a third state as
            // the new run starts.
            Assert.Equal(how == "dispose" ? 2 : 3, States.Length);
        }

        [Theory]
        [InlineData(3, true, 3)]
        [InlineData(0, true, 1)]
        [InlineData(0, false, 5)]
        public void GroupRunsLoopCountTimesAndSkipsNulls(int loopCount, bool oneShot, int expected)
        {
            // The group holds a null and the probe, and the outer list adds another null and a
            // separate Probe whose count is not checked. LoopCount 3 gives 3 probe runs. LoopCount
            // 0 in a one-shot run gives 1. In a repeating run, the fifth probe run calls Stop,
            // giving 5. No null entry throws.
            probe.StopAt = 5;
            var group = new ActionGroupAction { LoopCount = loopCount, Actions = new IMacroAction[] { null, probe } };
            new MacroRun(oneShot).Run(new IMacroAction[] { group, null, new Probe() });
            Assert.Equal(expected, probe.Count);
        }

        [Theory]
        [InlineData(EKeyTriggerMethod.Hold)]
        [InlineData(EKeyTriggerMethod.Press)]
        public void ARunLetsGoOfWhatItsDownsPressedOnce(EKeyTriggerMethod method)
        {
            var sent = new List<uint>();
            // Records each input's mouse flags and reports every input as sent.
            InputSender.Sender = inputs => { lock (sent) sent.AddRange(inputs.Select(t => t.U.mi.dwFlags)); return (uint)inputs.Length; };
            Watch(new MouseTrigger(MouseKeys.MouseX1, method, null),
                new MouseKeyAction { MouseKey = MouseKeys.MouseLeft, KeyMethod = EKeyPressMethods.Down },
                new WaitAction { SleepAmount = 300 },
                new MouseKeyAction { MouseKey = MouseKeys.MouseLeft, KeyMethod = EKeyPressMethods.Up });

            AppSettings.InputListener.OnMouseInput(MouseKeys.MouseX1, KeyFlags.KeyDown, false);
            // Releasing X1 only once the Down has gone out makes the Hold case stop inside the 300
            // ms wait.
            Assert.True(Eventually(() => { lock (sent) return sent.Count == 1; }));
            // Hold stops the run inside its wait, before the Up action; Press runs on to the end.
            AppSettings.InputListener.OnMouseInput(MouseKeys.MouseX1, KeyFlags.KeyUp, false);

            // Both cases must send exactly one down and one up. For Hold, the up comes from the
            // run releasing the button it pressed, not from the Up action, and no extra release
            // follows.
            Assert.True(Eventually(() => States.Length == 2));
            // MOUSEEVENTF_LEFTDOWN, MOUSEEVENTF_LEFTUP
            lock (sent) Assert.Equal(new uint[] { 2, 4 }, sent);
        }

        [Fact]
        public void AFailingActionEndsOnlyItsRun()
        {
            // Every screen capture now throws, so the FindImageAction after the probe fails on
            // each run.
            MacroRun.Capture = area => throw new System.Runtime.InteropServices.ExternalException("The workstation is locked.");
            var image = new Bitmap(2, 2);
            Watch(new KeyboardTrigger(KeyboardKeys.F6, EKeyTriggerMethod.Press, null),
                probe, new FindImageAction { ImageBase64 = ImageHelper.BitmapToBase64(image), SearchAreaSize = new Point(9, 9) });

            // The test host's legacy policy lets an unhandled exception end only its thread; .NET
            // Framework still reports it here, Mono does not.
            object unhandled = null;
            UnhandledExceptionEventHandler handler = (s, e) => unhandled = e.ExceptionObject;
            AppDomain.CurrentDomain.UnhandledException += handler;
            // Two taps each give RunOnce and NotRunning and run the probe. This shows the
            // exception ended only its own run, and the trigger still fires afterwards.
            Tap(KeyboardKeys.F6);
            Assert.True(Eventually(() => States.Length == 2));
            Tap(KeyboardKeys.F6);
            Assert.True(Eventually(() => States.Length == 4));
            // Gives a late unhandled-exception report time to arrive before the handler is
            // removed.
            Thread.Sleep(20);
            AppDomain.CurrentDomain.UnhandledException -= handler;

            Assert.Null(unhandled);
            Assert.Equal(new[] { RunOnce, NotRunning, RunOnce, NotRunning }, States);
            Assert.Equal(2, probe.Count);
        }

        [Fact]
        public void WaitRangeDrawsBetweenItsBoundsAndWaitsThatLong()
        {
            var wait = new WaitAction { SleepAmount = 3, SleepAmount2 = 5, UseRange = true };
            // Both bounds are included: 300 draws between 3 and 5 are expected to hit each of 3, 4
            // and 5 and nothing else.
            Assert.Equal(new[] { 3, 4, 5 }, Enumerable.Range(0, 300).Select(t => wait.NextSleepAmount()).Distinct().OrderBy(t => t));
            wait.UseRange = false;
            // Without UseRange, the first bound alone is used.
            Assert.Equal(3, wait.NextSleepAmount());

            var watch = Stopwatch.StartNew();
            // A single 20 ms wait must take at least 20 ms.
            new WaitAction { SleepAmount = 20 }.Run(new MacroRun(true));
            Assert.InRange(watch.ElapsedMilliseconds, 20, 1000);

            // Five waits of 0 to 40 ms take 5 ms or more, but for a one in a million chance.
            watch.Restart();
            var range = new WaitAction { SleepAmount = 0, SleepAmount2 = 40, UseRange = true };
            new MacroRun(true).Run(new[] { range, range, range, range, range });
            Assert.InRange(watch.ElapsedMilliseconds, 5, 1000);
        }

        [Fact]
        public void TextTypesEachCharacterTaggedAndPacedByTheInputLimit()
        {
            var sent = new List<InputSender.INPUT[]>();
            InputSender.Sender = inputs => { sent.Add(inputs); return (uint)inputs.Length; };
            // With InputLimit 100, the 40 ms lower bound below matches four gaps of 1000 / 100 =
            // 10 ms between the five characters.
            AppSettings.Settings.InputLimit = 100;

            var watch = Stopwatch.StartNew();
            new TextAction { Text = "héllo" }.Run(new MacroRun(true));

            Assert.InRange(watch.ElapsedMilliseconds, 40, 1000);
            // Each send's first INPUT carries its character as the scan code, so the non-ASCII é
            // comes back unchanged as a UTF-16 unit.
            Assert.Equal("héllo", new string(sent.Select(t => (char)t[0].U.ki.wScan).ToArray()));
            // Every sent input, not only the first of each send, must carry the listener's
            // InjectedTag.
            Assert.All(sent.SelectMany(t => t), t => Assert.Equal(InputListener.InjectedTag, t.U.ki.dwExtraInfo));
        }

        [Theory]
        [InlineData(5, 12, true)]
        [InlineData(5, 13, false)]
        [InlineData(10, 25, true)]
        [InlineData(10, 26, false)]
        public void ColorToleranceIsAPercentOf255PerChannel(int tolerance, int difference, bool matches)
        {
            // The tolerance is a percent of 255. 5% is 12.75, so a difference of 12 matches and 13
            // does not. 10% is 25.5, so 25 matches and 26 does not. Each channel is checked on its
            // own, and the third call swaps the argument order.
            var color = Color.FromArgb(100, 150, 200);
            Assert.Equal(matches, Utilities.ColorMatches(color, Color.FromArgb(100 + difference, 150, 200), tolerance));
            Assert.Equal(matches, Utilities.ColorMatches(color, Color.FromArgb(100, 150 - difference, 200), tolerance));
            Assert.Equal(matches, Utilities.ColorMatches(Color.FromArgb(100, 150, 200 - difference), color, tolerance));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ColorTriggerRunsWhenThePixelStartsToMatch(bool once)
        {
            Color pixel = Color.Black, match = Color.FromArgb(250, 5, 0);
            // Only the watched point (4, 9) changes. Every other pixel is the target colour, so a
            // fire can only come from that point.
            MacroRun.ColorAt = (x, y) => x == 4 && y == 9 ? pixel : Color.Red;
            // The match colour is close to Red but not equal to it, so firing depends on the
            // trigger's tolerance.
            Watch(new ColorTrigger(Color.Red, new Point(4, 9), EColorTriggerMethods.ColorMatches) { TriggerOnce = once },
                probe, new WaitAction { SleepAmount = 2 });
            Thread.Sleep(30);
            Assert.Empty(States);

            pixel = match;
            // With TriggerOnce, a single RunOnce run is expected. Otherwise the run repeats while
            // the pixel matches, shown by at least three probe runs.
            Assert.True(Eventually(() => once ? States.Length == 2 : probe.Count >= 3));
            Thread.Sleep(30);
            Assert.Equal(once ? new[] { RunOnce, NotRunning } : new[] { Running }, States);
            // Leaving the colour ends the repeating run. In the TriggerOnce case the list already
            // holds two states.
            pixel = Color.Black;
            Assert.True(Eventually(() => States.Length == 2));
            Thread.Sleep(30);
            Assert.Equal(NotRunning, States[1]);

            // It runs again when the colour matches again.
            pixel = match;
            // A second change to matching starts a new run, so the trigger fires on each change to
            // a match, not just the first.
            Assert.True(Eventually(() => States.Length > 2));
            Assert.Equal(once ? RunOnce : Running, States[2]);
        }

        /// <summary>
        /// Each channel is reduced mod 216, so adding a shift of 20 stays at or below 235 and
        /// Color.FromArgb accepts it. The +40 keeps pixel (0, 0) from being black.
        /// </summary>
        private static Color Noise(int x, int y) => Color.FromArgb((x * 37 + y * 91) % 216, (x * 53 + y * 17) % 216, (x * 11 + y * 29 + 40) % 216);

        private static Bitmap NoiseImage()
        {
            var image = new Bitmap(10, 10);
            // Pixel i goes to (i % 10, i / 10) row by row, so the spoiled pixels in Area are taken
            // from the top rows first.
            for (int i = 0; i < 100; i++) image.SetPixel(i % 10, i / 10, Noise(i % 10, i / 10));
            return image;
        }

        /// <summary>
        /// A grey 40x30 area holding the 10x10 noise image at (17, 9), one colour channel shifted,
        /// its first pixels spoiled (black); and a half spoiled copy at (2, 2).
        /// </summary>
        private static Bitmap Area(int channel, int shift, int spoiled)
        {
            var area = new Bitmap(40, 30);
            using (var graphics = Graphics.FromImage(area)) graphics.Clear(Color.Gray);
            for (int i = 0; i < 100; i++)
            {
                int x = i % 10, y = i / 10;
                Color c = Noise(x, y);
                // The first spoiled pixels turn black. The others keep the noise colour, with the
                // chosen channel raised by shift.
                area.SetPixel(17 + x, 9 + y, i < spoiled ? Color.Black : Color.FromArgb(
                    c.R + (channel == 0 ? shift : 0), c.G + (channel == 1 ? shift : 0), c.B + (channel == 2 ? shift : 0)));
                // The copy at (2, 2) loses its first 50 pixels, its top five rows, to black.
                area.SetPixel(2 + x, 2 + y, i < 50 ? Color.Black : c);
            }
            return area;
        }

        [Theory]
        [InlineData(0, 0, 0, 0, 0.4, true)]
        [InlineData(0, 20, 0, 20, 0.85, true)]
        [InlineData(0, 20, 0, 19, 0.85, false)]
        [InlineData(1, 20, 0, 19, 0.85, false)]
        [InlineData(2, 20, 0, 19, 0.85, false)]
        [InlineData(0, 0, 45, 0, 0.55, true)]
        [InlineData(0, 0, 46, 0, 0.55, false)]
        public void FindImageFindsTheBestPlaceAboveTheThreshold(int channel, int shift, int spoiled, int tolerance, double threshold, bool found)
        {
            // Worked cases: with 45 of 100 pixels spoiled, 55% match and threshold 0.55 finds the
            // image, while 46 gives 54% and fails. A shift of 20 on any channel passes with
            // tolerance 20 and fails with 19.
            Point? place = new CachedImage(NoiseImage()).FindIn(Area(channel, shift, spoiled), tolerance, threshold);

            // The copy at (2, 2) matches 50%, found only by the first case, which must still pick the
            // full match.
            Assert.Equal(found ? new Point(17, 9) : (Point?)null, place);
        }

        [Fact]
        public void FindImageGivesUpWhenTheRunStops()
        {
            var run = new MacroRun(true);
            run.Stop();
            // The last argument is checked as a stop signal. An already stopped run makes FindIn
            // return null even for an exact match at threshold 1.
            Assert.Null(new CachedImage(NoiseImage()).FindIn(Area(0, 0, 0), 0, 1, () => run.IsStopped));
        }

        [Theory]
        [InlineData(0, 1)]
        [InlineData(1, 0)]
        public void FindImageNotFoundContinuesOrStopsTheRun(int notFoundOption, int runsAfter)
        {
            var image = new Bitmap(6, 5);
            using (var graphics = Graphics.FromImage(image)) graphics.Clear(Color.White);
            Rectangle searched = Rectangle.Empty;
            // Records the rectangle asked for and returns the noise area, which does not hold the
            // white image.
            MacroRun.Capture = area => { searched = area; return Area(0, 0, 0); };
            var find = new FindImageAction
            {
                ImageBase64 = ImageHelper.BitmapToBase64(image),
                SearchAreaPosition = new Point(5, 6),
                SearchAreaSize = new Point(40, 30),
                ImageNotFoundOption = notFoundOption
            };

            new MacroRun(true).Run(new IMacroAction[] { find, probe });

            Assert.Equal(new Rectangle(5, 6, 40, 30), searched);
            // With option 0 the run continues to the probe after the image is not found. With
            // option 1 it stops before the probe.
            Assert.Equal(runsAfter, probe.Count);
        }
    }
}
