using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using QuavoLin.Core.Abstracts;
using QuavoLin.Core.Core.Helpers;
using QuavoLin.Core.Enums;
using QuavoLin.CSInputs.Enums;
using QuavoLin.CSInputs.SendInputs;

namespace QuavoLin.Core.MacroActions
{
    /// <summary>
    /// One run of a macro's actions: its stop flag, whether it runs once, and the pacing of the
    /// inputs it sends.
    /// </summary>
    public class MacroRun
    {
        // The screen, read through fields the tests replace (no screen under Mono).
        internal static Func<int, int, Color> ColorAt = Utilities.GetColorAt;
        internal static Func<Point> CursorPosition = NativeMethods.GetMousePosition;
        internal static Func<Rectangle, Bitmap> Capture = area => ImageHelper.CaptureImage(area.X, area.Y, area.Width, area.Height);

        private static readonly Random random = new Random();
        // EModifierKeys order: Alt, Ctrl, Shift, Win.
        private static readonly KeyboardKeys[] modifierKeys = { KeyboardKeys.LMenu, KeyboardKeys.LControlKey, KeyboardKeys.LShiftKey, KeyboardKeys.LWin };

        private readonly CancellationTokenSource stop = new CancellationTokenSource();
        private long lastInput;
        // The releases of what this run's Downs pressed and no Up has released yet, by key.
        private readonly Dictionary<object, InputSender.INPUT[]> held = new Dictionary<object, InputSender.INPUT[]>();

        /// <summary>
        /// A one-shot run goes through the actions once; a group looping until the run stops then
        /// runs once too.
        /// </summary>
        public bool OneShot { get; }
        public bool IsStopped => stop.IsCancellationRequested;

        public MacroRun(bool oneShot)
        {
            OneShot = oneShot;
        }

        public void Stop() => stop.Cancel();

        /// <summary>
        /// Runs the actions in order until the run stops; null actions are skipped.
        /// </summary>
        public void Run(IEnumerable<IMacroAction> actions)
        {
            foreach (IMacroAction action in actions)
            {
                if (IsStopped) return;
                action?.Run(this);
            }
        }

        /// <summary>
        /// Waits, or returns early when the run stops. LegacyMode sleeps plainly; otherwise the last
        /// milliseconds are spun for precision.
        /// </summary>
        public void Wait(int milliseconds) => WaitTicks(milliseconds * Stopwatch.Frequency / 1000);

        internal static int RandomBetween(int a, int b)
        {
            lock (random) return random.Next(Math.Min(a, b), Math.Max(a, b) + 1);
        }

        /// <summary>
        /// Sends the inputs at once, after waiting out the InputLimit since the last send. A stopped
        /// run sends nothing and returns false.
        /// </summary>
        internal bool Send(params InputSender.INPUT[] inputs)
        {
            int limit = AppSettings.Settings.InputLimit;
            if (limit > 0) WaitTicks(lastInput + Stopwatch.Frequency / limit - Stopwatch.GetTimestamp());
            if (IsStopped) return false;
            InputSender.Send(inputs);
            lastInput = Stopwatch.GetTimestamp();
            return true;
        }

        /// <summary>
        /// Sends the releases of what this run's Downs still hold, even when the run was stopped.
        /// </summary>
        internal void ReleaseHeld()
        {
            foreach (var ups in held.Values.Reverse()) InputSender.Send(ups);
            held.Clear();
        }

        /// <summary>
        /// Sends a key's press, down or up, with its modifiers pressed before it and released after.
        /// The id tells the key apart, pairing a Down with its Up.
        /// </summary>
        internal void SendKey(EKeyPressMethods method, EModifierKeys[] modifiers, object id, Func<bool, InputSender.INPUT[]> key)
        {
            var mods = (modifiers ?? new EModifierKeys[0]).Select(t => modifierKeys[(int)t]).ToArray();
            var ups = key(true).Concat(mods.Reverse().Select(t => InputSender.Key(t, true))).ToArray();
            var inputs = new List<InputSender.INPUT>();
            if (method != EKeyPressMethods.Up)
            {
                inputs.AddRange(mods.Select(t => InputSender.Key(t, false)));
                inputs.AddRange(key(false));
            }
            if (method != EKeyPressMethods.Down) inputs.AddRange(ups);
            if (!Send(inputs.ToArray())) return;
            if (method == EKeyPressMethods.Down) held[id] = ups;
            else if (method == EKeyPressMethods.Up) held.Remove(id);
        }

        private void WaitTicks(long ticks)
        {
            if (ticks <= 0) return;
            if (AppSettings.Settings.LegacyMode)
            {
                stop.Token.WaitHandle.WaitOne((int)Math.Min(ticks * 1000 / Stopwatch.Frequency, int.MaxValue));
                return;
            }
            long end = Stopwatch.GetTimestamp() + ticks;
            while (!IsStopped)
            {
                long left = (end - Stopwatch.GetTimestamp()) * 1000 / Stopwatch.Frequency;
                if (left > 2) stop.Token.WaitHandle.WaitOne((int)Math.Min(left - 2, int.MaxValue));
                else if (Stopwatch.GetTimestamp() < end) Thread.Yield();
                else return;
            }
        }
    }
}
