using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using QuavoLin.Core.Abstracts;
using QuavoLin.Core.Enums;
using QuavoLin.Core.MacroActions;
using QuavoLin.CSInputs.Enums;
using QuavoLin.CSInputs.ReadInput;
using QuavoLin.CSInputs.Structs;

namespace QuavoLin.Core.MacroTriggers
{
    public abstract class MacroTriggerBase : IDisposable
    {
        private bool isEnable = true;
        private readonly object runLock = new object();
        private MacroRun run;

        /// <summary>
        /// Switching it off stops the running actions.
        /// </summary>
        public virtual bool IsEnable
        {
            get { return isEnable; }
            set
            {
                isEnable = value;
                if (!value) Stop();
            }
        }
        public List<IMacroAction> MacroActions { get; set; } = new List<IMacroAction>();
        public abstract ETriggerTypes TriggerType { get; }
        public ETriggerRunState RunState { get; protected set; }

        public event Action<ETriggerRunState> OnRunStatusChanged;

        protected MacroTriggerBase()
        {
            AppSettings.IsEnableChanged += SystemEnableChanged;
        }

        protected void SetRunState(ETriggerRunState state)
        {
            RunState = state;
            OnRunStatusChanged?.Invoke(state);
        }

        /// <summary>
        /// Runs the actions on a background thread, once (RunOnce) or repeated until stopped
        /// (Running), then reports NotRunning. Nothing starts while a run is going or while the
        /// macro or the system is off.
        /// </summary>
        protected void Start(bool oneShot)
        {
            lock (runLock)
            {
                if (run != null || !IsEnable || !AppSettings.IsEnable) return;
                var current = run = new MacroRun(oneShot);
                SetRunState(oneShot ? ETriggerRunState.RunOnce : ETriggerRunState.Running);
                new Thread(() =>
                {
                    try
                    {
                        do current.Run(MacroActions.ToArray());
                        while (!oneShot && !current.IsStopped);
                    }
                    catch (Exception)
                    {
                        // An action that fails, such as a screen capture while the workstation is
                        // locked, ends only this run.
                    }
                    finally
                    {
                        current.ReleaseHeld();
                        lock (runLock)
                        {
                            run = null;
                            SetRunState(ETriggerRunState.NotRunning);
                        }
                    }
                }) { IsBackground = true }.Start();
            }
        }

        protected void Stop()
        {
            lock (runLock) run?.Stop();
        }

        /// <summary>
        /// Applies the key trigger method to one input of the trigger's key.
        /// </summary>
        protected void OnTriggerKey(EKeyTriggerMethod method, bool down, bool modifiersMatch)
        {
            switch (method)
            {
                case EKeyTriggerMethod.Press:
                    if (down && modifiersMatch) Start(true);
                    break;
                case EKeyTriggerMethod.Release:
                    if (!down && modifiersMatch) Start(true);
                    break;
                case EKeyTriggerMethod.Hold:
                    if (!down) Stop();
                    else if (modifiersMatch) Start(false);
                    break;
                case EKeyTriggerMethod.Toggle:
                    if (!down || !modifiersMatch) break;
                    lock (runLock)
                    {
                        if (run != null) run.Stop();
                        else Start(false);
                    }
                    break;
            }
        }

        private void SystemEnableChanged(bool enable)
        {
            if (!enable) Stop();
        }

        /// <summary>
        /// Stops the run and lets go of the listener.
        /// </summary>
        public virtual void Dispose()
        {
            AppSettings.IsEnableChanged -= SystemEnableChanged;
            Stop();
        }
    }

    /// <summary>
    /// Stands in for a trigger type the program does not know; it never fires.
    /// </summary>
    public class EmptyTrigger : MacroTriggerBase
    {
        public override ETriggerTypes TriggerType => (ETriggerTypes)(-1);
    }

    public class KeyboardTrigger : MacroTriggerBase
    {
        public override ETriggerTypes TriggerType => ETriggerTypes.Keyboard;

        public KeyboardKeys TriggerKey { get; set; }
        public EKeyTriggerMethod Method { get; set; }
        public EModifierKeys[] ModifierKeys { get; set; }

        public KeyboardTrigger(KeyboardKeys key, EKeyTriggerMethod method, EModifierKeys[] modifiers)
        {
            TriggerKey = key;
            Method = method;
            ModifierKeys = modifiers;
            AppSettings.InputListener.KeyboardInputs += KeyboardInput;
        }

        private void KeyboardInput(KeyboardData data, ref ModifierKey modifierKey)
        {
            if (data.Key == TriggerKey)
                OnTriggerKey(Method, data.Flags == KeyFlags.KeyDown, Utilities.ModifiersMatch(Utilities.GetEModifierKeys(ref modifierKey, data.Key), ModifierKeys));
        }

        public override void Dispose()
        {
            AppSettings.InputListener.KeyboardInputs -= KeyboardInput;
            base.Dispose();
        }
    }

    public class MouseTrigger : MacroTriggerBase
    {
        public override ETriggerTypes TriggerType => ETriggerTypes.Mouse;

        public MouseKeys TriggerKey { get; set; }
        public EKeyTriggerMethod Method { get; set; }
        public EModifierKeys[] ModifierKeys { get; set; }

        public MouseTrigger(MouseKeys key, EKeyTriggerMethod method, EModifierKeys[] modifiers)
        {
            TriggerKey = key;
            Method = method;
            ModifierKeys = modifiers;
            AppSettings.InputListener.MouseInputs += MouseInput;
        }

        private void MouseInput(MouseData data, ref ModifierKey modifierKey)
        {
            if (data.Key == TriggerKey)
                OnTriggerKey(Method, data.Flags == KeyFlags.KeyDown, Utilities.ModifiersMatch(Utilities.GetEModifierKeys(ref modifierKey, KeyboardKeys.None), ModifierKeys));
        }

        public override void Dispose()
        {
            AppSettings.InputListener.MouseInputs -= MouseInput;
            base.Dispose();
        }
    }

    public class ColorTrigger : MacroTriggerBase
    {
        public override ETriggerTypes TriggerType => ETriggerTypes.Pixel;

        public Color Color { get; set; }
        public Point Pos { get; set; }
        public EColorTriggerMethods Method { get; set; }
        public bool TriggerOnce { get; set; }
        public int ColorTolerance { get; set; } = 5;

        private readonly ManualResetEvent disposed = new ManualResetEvent(false);

        /// <summary>
        /// Starts polling the pixel at Pos every 10 ms on a background thread, until Dispose.
        /// </summary>
        public ColorTrigger(Color color, Point pos, EColorTriggerMethods method)
        {
            Color = color;
            Pos = pos;
            Method = method;
            new Thread(Poll) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Starts a run each time the condition starts to hold: one-shot with TriggerOnce, else
        /// repeating until the condition stops holding.
        /// </summary>
        private void Poll()
        {
            bool held = false;
            while (!disposed.WaitOne(10))
            {
                bool holds = AppSettings.IsEnable && IsEnable
                    && Utilities.ColorMatches(MacroRun.ColorAt(Pos.X, Pos.Y), Color, ColorTolerance) == (Method == EColorTriggerMethods.ColorMatches);
                if (holds && !held) Start(TriggerOnce);
                else if (!holds && !TriggerOnce) Stop();
                held = holds;
            }
        }

        public override void Dispose()
        {
            disposed.Set();
            base.Dispose();
        }
    }
}
