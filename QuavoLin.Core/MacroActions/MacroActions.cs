using System.Drawing;
using System.Linq;
using QuavoLin.Core.Abstracts;
using QuavoLin.Core.Core.Helpers;
using QuavoLin.Core.Enums;
using QuavoLin.CSInputs.Enums;
using QuavoLin.CSInputs.SendInputs;

namespace QuavoLin.Core.MacroActions
{
    public class MouseMoveAction : IMacroAction
    {
        public string ActionName => "Move";
        public EActionTypes ActionType => EActionTypes.MoveMouse;

        public MousePositioning MouseMoveMethod { get; set; }
        public Point MousePos { get; set; }

        public object Clone() => MemberwiseClone();

        public void Run(MacroRun run) => run.Send(InputSender.Move(MousePos.X, MousePos.Y, MouseMoveMethod == MousePositioning.Absolute));
    }

    public class MouseKeyAction : IMacroAction
    {
        public string ActionName => "Mouse";
        public EActionTypes ActionType => EActionTypes.MouseButton;

        public MouseKeys MouseKey { get; set; }
        public EKeyPressMethods KeyMethod { get; set; }
        public short ScrollAmount { get; set; } = 60;
        public EModifierKeys[] ModifierKeys { get; set; }
        /// <summary>
        /// A relative move of (0, 0) means the cursor stays where it is.
        /// </summary>
        public MousePositioning MouseMoveMethod { get; set; } = MousePositioning.Relative;
        public Point MousePos { get; set; }
        public string Error { get; set; }

        public object Clone()
        {
            var clone = (MouseKeyAction)MemberwiseClone();
            clone.ModifierKeys = ModifierKeys?.ToArray();
            return clone;
        }

        public void Run(MacroRun run)
        {
            if (MouseMoveMethod == MousePositioning.Absolute || MousePos != Point.Empty)
                run.Send(InputSender.Move(MousePos.X, MousePos.Y, MouseMoveMethod == MousePositioning.Absolute));
            run.SendKey(KeyMethod, ModifierKeys, MouseKey, up => InputSender.MouseKey(MouseKey, up, ScrollAmount));
        }
    }

    public class KeyboardKeyAction : IMacroAction
    {
        public string ActionName => "Keyboard";
        public EActionTypes ActionType => EActionTypes.KeyboardKey;

        public KeyboardKeys KeyboardKey { get; set; }
        public EKeyPressMethods KeyMethod { get; set; }
        public EModifierKeys[] ModifierKeys { get; set; }
        public string Error { get; set; }

        public object Clone()
        {
            var clone = (KeyboardKeyAction)MemberwiseClone();
            clone.ModifierKeys = ModifierKeys?.ToArray();
            return clone;
        }

        public void Run(MacroRun run) => run.SendKey(KeyMethod, ModifierKeys, KeyboardKey, up => new[] { InputSender.Key(KeyboardKey, up) });
    }

    public class WaitAction : IMacroAction
    {
        public string ActionName => "Wait";
        public EActionTypes ActionType => EActionTypes.Wait;

        public int SleepAmount { get; set; }
        public int SleepAmount2 { get; set; }
        /// <summary>
        /// Waits a random amount between SleepAmount and SleepAmount2.
        /// </summary>
        public bool UseRange { get; set; }

        public object Clone() => MemberwiseClone();

        public void Run(MacroRun run) => run.Wait(NextSleepAmount());

        /// <summary>
        /// SleepAmount, or with UseRange a random amount from SleepAmount to SleepAmount2, both
        /// included.
        /// </summary>
        internal int NextSleepAmount() => UseRange ? MacroRun.RandomBetween(SleepAmount, SleepAmount2) : SleepAmount;
    }

    public class TextAction : IMacroAction
    {
        public string ActionName => "Text";
        public EActionTypes ActionType => EActionTypes.Text;

        public string Text { get; set; } = string.Empty;

        public object Clone() => MemberwiseClone();

        /// <summary>
        /// Types each character as unicode, one paced input each.
        /// </summary>
        public void Run(MacroRun run)
        {
            foreach (char c in Text ?? string.Empty)
                run.Send(InputSender.Unicode(c, false), InputSender.Unicode(c, true));
        }
    }

    public class ActionGroupAction : IMacroAction
    {
        public string ActionName => "Group";
        public EActionTypes ActionType => EActionTypes.ActionGroup;

        public IMacroAction[] Actions { get; set; } = new IMacroAction[0];
        /// <summary>
        /// 0 repeats the group until the macro stops.
        /// </summary>
        public int LoopCount { get; set; } = 1;
        public string GroupName { get; set; }

        public object Clone()
        {
            var clone = (ActionGroupAction)MemberwiseClone();
            clone.Actions = Actions?.Select(t => (IMacroAction)t?.Clone()).ToArray();
            return clone;
        }

        public void Run(MacroRun run)
        {
            for (int i = 0; !run.IsStopped && (LoopCount == 0 ? i == 0 || !run.OneShot : i < LoopCount); i++)
                run.Run(Actions ?? new IMacroAction[0]);
        }
    }

    public class WaitForColorAction : IMacroAction
    {
        public string ActionName => "WaitForColor";
        public EActionTypes ActionType => EActionTypes.WaitForColor;

        public Color Color { get; set; }
        public string ColorString => Utilities.ColorToHex(Color);
        public Point Pos { get; set; }
        public bool UseCursorPosition { get; set; }
        public int ColorTolerance { get; set; } = 5;
        public EColorTriggerMethods ColorMatchMethod { get; set; }

        public object Clone() => MemberwiseClone();

        public void Run(MacroRun run)
        {
            bool wanted = ColorMatchMethod == EColorTriggerMethods.ColorMatches;
            while (!run.IsStopped)
            {
                Point pos = UseCursorPosition ? MacroRun.CursorPosition() : Pos;
                if (Utilities.ColorMatches(MacroRun.ColorAt(pos.X, pos.Y), Color, ColorTolerance) == wanted) return;
                run.Wait(10);
            }
        }

        public override string ToString() =>
            $"Wait until the color at {(UseCursorPosition ? "the cursor" : $"({Pos.X}, {Pos.Y})")} "
            + (ColorMatchMethod == EColorTriggerMethods.ColorMatches ? "matches " : "differs from ") + ColorString;
    }

    public class FindImageAction : IMacroAction
    {
        public string ActionName => "FindImage";
        public EActionTypes ActionType => EActionTypes.FindImage;

        private string imageBase64;
        public string ImageBase64
        {
            get { return imageBase64; }
            set
            {
                imageBase64 = value;
                TargetCachedImage = value == null ? null : new CachedImage(ImageHelper.BitmapFromBase64(value));
            }
        }
        public CachedImage TargetCachedImage { get; private set; }
        public Point SearchAreaPosition { get; set; }
        public Point SearchAreaSize { get; set; }
        /// <summary>
        /// Share of the image's pixels that must match, 0 to 1.
        /// </summary>
        public double MatchThreshold { get; set; } = 0.85;
        /// <summary>
        /// Largest difference per colour channel that still counts as a match.
        /// </summary>
        public byte MatchTolerance { get; set; } = 25;
        /// <summary>
        /// 0 moves the cursor to the image, 1 clicks it.
        /// </summary>
        public int ImageFoundOption { get; set; }
        /// <summary>
        /// 0 continues with the next action, 1 stops the run.
        /// </summary>
        public int ImageNotFoundOption { get; set; }

        public object Clone() => MemberwiseClone();

        public void Run(MacroRun run)
        {
            if (TargetCachedImage == null) return;
            Point? found;
            using (Bitmap area = MacroRun.Capture(new Rectangle(SearchAreaPosition.X, SearchAreaPosition.Y, SearchAreaSize.X, SearchAreaSize.Y)))
                found = TargetCachedImage.FindIn(area, MatchTolerance, MatchThreshold, () => run.IsStopped);
            if (found == null)
            {
                if (ImageNotFoundOption == 1) run.Stop();
                return;
            }
            run.Send(InputSender.Move(SearchAreaPosition.X + found.Value.X + TargetCachedImage.Width / 2,
                SearchAreaPosition.Y + found.Value.Y + TargetCachedImage.Height / 2, true));
            if (ImageFoundOption == 1) run.SendKey(EKeyPressMethods.Press, null, MouseKeys.MouseLeft, up => InputSender.MouseKey(MouseKeys.MouseLeft, up, 0));
        }

        public override string ToString() =>
            $"Find image in ({SearchAreaPosition.X}, {SearchAreaPosition.Y}) {SearchAreaSize.X}x{SearchAreaSize.Y}, then "
            + (ImageFoundOption == 0 ? "move to it" : "click it");
    }
}
