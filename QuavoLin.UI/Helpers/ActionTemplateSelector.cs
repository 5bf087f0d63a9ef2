/*
 * Picks a WPF data template for each macro action in a list by comparing the action's ActionName
 * string with six fixed names, each mapped to one settable template property.
 */
using System.Windows.Controls;
using QuavoLin.Core.Abstracts;
using System.Windows;

namespace QuavoLin.UI.Helpers
{
    class ActionTemplateSelector : DataTemplateSelector
    {

        /// <summary>
        /// These are set from XAML; a template left unset yields null for its action name.
        /// </summary>
        public DataTemplate MouseTemplate { get; set; }
        public DataTemplate KeyboardTemplate { get; set; }
        public DataTemplate WaitTemplate { get; set; }
        public DataTemplate GroupTemplate { get; set; }
        public DataTemplate TextTemplate { get; set; }
        public DataTemplate MoveTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Items that are not IMacroAction get no template from this selector.
            if (!(item is IMacroAction)) return null;
            var action = (IMacroAction)item;

            if (action.ActionName == "Mouse")
            {
                return MouseTemplate;
            }
            else if (action.ActionName == "Move")
            {
                return MoveTemplate;
            }
            else if (action.ActionName == "Keyboard")
            {
                return KeyboardTemplate;
            }
            else if (action.ActionName == "Wait")
            {
                return WaitTemplate;
            }
            else if (action.ActionName == "Group")
            {
                return GroupTemplate;
            }
            else if (action.ActionName == "Text")
            {
                return TextTemplate;
            }

            // Any other name falls through to the base selector, and so does a different casing
            // such as "mouse", because == compares strings exactly.
            return base.SelectTemplate(item, container);
        }
    }
}
