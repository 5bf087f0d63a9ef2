/*
 * Flattens in-memory macros into plain, serializable records made of ints, strings and arrays for
 * a project file. A TGMProjectModel holds a list of per-macro records. Each TGProjectTriggers
 * record is built from a MacroModel: it copies the trigger's fields according to the trigger's
 * concrete type and turns each action into a TGProjecAction, which in turn recurses into action
 * groups. Enums and bools become ints, and points and colors become semicolon-separated strings,
 * so the records hold no Core types.
 */
using System.Collections.Generic;
using System.Linq;
using QuavoLin.Core.MacroActions;
using QuavoLin.Core.MacroTriggers;
using QuavoLin.UI.Models;

namespace QuavoLin.UI.Models.IOModels
{
    /// <summary>
    /// Top-level project record. Macros starts as an empty list, so entries can be added without a
    /// null check. Version stays null until something assigns it.
    /// </summary>
    public class TGMProjectModel
    {

        public string Version { get; set; }
        public string FileType { get;  set; } = "TGM Gaming Macro Prject (QuavoLin)";
        public List<TGProjectTriggers> Macros { get; set; }  = new List<TGProjectTriggers>();

        public TGMProjectModel()
        {
           
        }
    }

    /// <summary>
    /// One macro's trigger and actions in flat form. Fields that do not apply to the trigger's kind
    /// keep their defaults of 0 or null.
    /// </summary>
    public class TGProjectTriggers
    {
        public int TriggerType { get; set; }
        public int TriggerMethod { get; set; }
        public string MacroName { get; set; }
        public int Enable { get; set; }
        public int TriggerKey { get; set; }
        public int[] TriggerKeyModifiers { get; set; }
        public string Pos { get; set; }
        public string Color { get; set; }
        public int ColorTolerance { get; set; }
        public int TriggerOnce { get; set; }

        public TGProjecAction[] Actions { get; set; }

        public TGProjectTriggers()
        {

        }

        /// <summary>
        /// Requires macro.MacroTrigger to be non-null, since its type, enablement and action list
        /// are read directly. Enable becomes 1 for an enabled macro and 0 for a disabled one.
        /// </summary>
        public TGProjectTriggers(MacroModel macro)
        {
            MacroName = macro.MacroName;
            TriggerType = (int)macro.MacroTrigger.TriggerType;
            Enable = System.Convert.ToInt32(macro.IsEnable);

            // Only the branch that matches the trigger's concrete type fills the type-specific
            // fields. A trigger of any other type leaves TriggerMethod, keys, color and position
            // at their defaults. A null ModifierKeys stays null rather than becoming an empty
            // array.
            if (macro.MacroTrigger is MouseTrigger mtrigger)
            {
                TriggerMethod = (int)mtrigger.Method;
                // The mouse key is narrowed through short, which gives a signed 16-bit range. The
                // keyboard key below goes through ushort instead, so it lands in 0 to 65535 before
                // widening to int.
                TriggerKey = (short)mtrigger.TriggerKey;
                TriggerKeyModifiers = mtrigger.ModifierKeys?.Select(t => (int)t).ToArray();
            }
            if (macro.MacroTrigger is KeyboardTrigger ktrigger)
            {
                TriggerMethod = (int)ktrigger.Method;
                TriggerKey = (ushort)ktrigger.TriggerKey;
                TriggerKeyModifiers = ktrigger.ModifierKeys?.Select(t => (int)t).ToArray();
            }
            if (macro.MacroTrigger is ColorTrigger ctrigger)
            {
                TriggerMethod = (int)ctrigger.Method;
                // Colors are stored as R;G;B and positions as X;Y. For example, pure red at (100,
                // 200) gives "255;0;0" and "100;200".
                Color = $"{ctrigger.Color.R};{ctrigger.Color.G};{ctrigger.Color.B}";
                Pos = $"{ctrigger.Pos.X};{ctrigger.Pos.Y}";
                TriggerOnce = System.Convert.ToInt32(ctrigger.TriggerOnce);
                ColorTolerance = ctrigger.ColorTolerance;
            }

            List<TGProjecAction> macroActions = new List<TGProjecAction>();

            // Null entries in the trigger's action list are dropped, so Actions can be shorter
            // than the source list while keeping the order of the remaining entries.
            foreach (Core.Abstracts.IMacroAction action in macro.MacroTrigger.MacroActions)
            {
                if (action != null) macroActions.Add(new TGProjecAction(action));
            }

            Actions = macroActions.ToArray();
           
        }
    }

    /// <summary>
    /// One action in flat form. Every action kind shares this record, and only the fields set by
    /// its matching branch carry meaning; the rest keep their defaults.
    /// </summary>
    public class TGProjecAction
    {
        public int ActionType { get; set; }
        public int KeyMethod { get; set; }
        public int Key { get; set; }
        public short ScrollAmount { get; set; }
        public int[] KeyModifiers { get; set; }
        public string Pos { get; set; }
        public int MousePositioning { get; set; }
        public int WaitFor { get; set; }
        public int WaitFor2 { get; set; }
        public int UseRange { get; set; }
        public string Text { get; set; }

        public string Color { get; set; }
        public int UseCursorPosition { get; set; }
        public int ColorTolerance { get; set; }
        public int ColorMatchMethod { get; set; }

        public string ImageBase64 { get; set; }
        public string SearchAreaPosition { get; set; }
        public string SearchAreaSize { get; set; }
        public double MatchThreshold { get; set; }
        public int MatchTolerance { get; set; }
        public int ImageFoundOption { get; set; }
        public int ImageNotFoundOption { get; set; }

        public int LoopCount { get; set; }
        public string GroupName { get; set; }
        public TGProjecAction[] Actions { get; set; }

       public TGProjecAction()
        {

        }

        public TGProjecAction(Core.Abstracts.IMacroAction action)
        {
            ActionType = (int)action.ActionType;
           

            // Each type check below is independent, so which fields get written depends on which
            // action types the object matches. Position and color use the same semicolon formats
            // as triggers.
            if (action is MouseMoveAction moveAction)
            {
                MousePositioning =(int) moveAction.MouseMoveMethod;
                
                Pos = moveAction.MousePos.X.ToString() +";"+ moveAction.MousePos.Y.ToString();
            }
            if (action is MouseKeyAction mouseAction)
            {
                MousePositioning = (int)mouseAction.MouseMoveMethod;
                
                Pos = mouseAction.MousePos.X.ToString() + ";" + mouseAction.MousePos.Y.ToString();

                // Mouse and keyboard keys share Key. As with triggers, the mouse key passes
                // through short and the keyboard key through ushort.
                Key = (short)mouseAction.MouseKey;
                KeyMethod = (int)mouseAction.KeyMethod;
                ScrollAmount = mouseAction.ScrollAmount;
                KeyModifiers = mouseAction.ModifierKeys?.Select(t => (int)t).ToArray();
            }
            if (action is KeyboardKeyAction keyAction)
            {
                Key = (ushort)keyAction.KeyboardKey;
                KeyMethod = (int)keyAction.KeyMethod;
                KeyModifiers = keyAction.ModifierKeys?.Select(t => (int)t).ToArray();
            }
            if (action is TextAction textAction)
            {
                Text = textAction.Text;
            }
            if (action is WaitAction waitAction)
            {
                WaitFor = waitAction.SleepAmount;
                WaitFor2 = waitAction.SleepAmount2;
                // UseRange becomes 1 or 0. WaitFor and WaitFor2 are copied exactly as stored,
                // whatever their relative order.
                UseRange = System.Convert.ToInt32(waitAction.UseRange);
            }
            if (action is WaitForColorAction colorAction)
            {
                Color = $"{colorAction.Color.R};{colorAction.Color.G};{colorAction.Color.B}";
                Pos = $"{colorAction.Pos.X};{colorAction.Pos.Y}";
                UseCursorPosition = System.Convert.ToInt32(colorAction.UseCursorPosition);
                ColorTolerance = colorAction.ColorTolerance;
                ColorMatchMethod = (int)colorAction.ColorMatchMethod;
            }
            if (action is FindImageAction imageAction)
            {
                // The image is kept as its Base64 text. Search area position and size are both
                // written as X;Y pairs.
                ImageBase64 = imageAction.ImageBase64;
                SearchAreaPosition = $"{imageAction.SearchAreaPosition.X};{imageAction.SearchAreaPosition.Y}";
                SearchAreaSize = $"{imageAction.SearchAreaSize.X};{imageAction.SearchAreaSize.Y}";
                MatchThreshold = imageAction.MatchThreshold;
                MatchTolerance = imageAction.MatchTolerance;
                ImageFoundOption = imageAction.ImageFoundOption;
                ImageNotFoundOption = imageAction.ImageNotFoundOption;
            }
            // Groups recurse: each non-null child becomes its own TGProjecAction, so nested groups
            // produce nested Actions arrays of any depth. groupAction.Actions must be non-null
            // here because its Length is read.
            if (action is ActionGroupAction groupAction)
            {
                LoopCount = groupAction.LoopCount;
                GroupName = groupAction.GroupName;
                List<TGProjecAction> actions = new List<TGProjecAction>();
                for (int i = 0; i < groupAction.Actions.Length; i++)
                {
                    if (groupAction.Actions[i] != null) actions.Add( new TGProjecAction(groupAction.Actions[i]));
                }

                Actions = actions.ToArray();

            }
        }
    }
}
