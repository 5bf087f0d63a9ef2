using System;
using System.Collections.Generic;
using System.Drawing;
using QuavoLin.Core.Abstracts;
using QuavoLin.Core.Enums;
using QuavoLin.CSInputs.Enums;

namespace QuavoLin.Core.MacroTriggers
{
    public abstract class MacroTriggerBase : IDisposable
    {
        public virtual bool IsEnable { get; set; } = true;
        public List<IMacroAction> MacroActions { get; set; } = new List<IMacroAction>();
        public abstract ETriggerTypes TriggerType { get; }
        public ETriggerRunState RunState { get; protected set; }

        public event Action<ETriggerRunState> OnRunStatusChanged;

        protected void SetRunState(ETriggerRunState state)
        {
            RunState = state;
            OnRunStatusChanged?.Invoke(state);
        }

        public virtual void Dispose()
        {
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

        public ColorTrigger(Color color, Point pos, EColorTriggerMethods method)
        {
            Color = color;
            Pos = pos;
            Method = method;
        }
    }
}
