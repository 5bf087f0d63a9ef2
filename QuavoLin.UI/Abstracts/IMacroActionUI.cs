/*
 * Describes a macro action's editor: its display name, icon and description, the action being
 * edited, and saving it back.
 */
using QuavoLin.Core.Abstracts;

namespace QuavoLin.UI.Abstracts
{
    public interface IMacroActionUI
    {
        string ActionName { get; }
        string Icon { get; }
        string Description { get; }

        IMacroAction MacroAction { get; set; }
        IMacroAction Save();
    }
}
