/*
 * Base for the editor controls of single macro actions. A subclass supplies a name, description,
 * icon and action type, fills its inputs in LoadAction and builds a new action in SaveAction.
 * Assigning MacroAction is what triggers LoadAction, and property notifications let XAML bindings
 * follow the subclass's fields.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using QuavoLin.Core.Abstracts;

namespace QuavoLin.UI.CustomControls
{
    public abstract class MacroActionUIBase : UserControl, INotifyPropertyChanged
    {

        private IMacroAction macroAction;
        public IMacroAction MacroAction
        {
            get { return macroAction; }
            set
            {
                // The field is stored before LoadAction runs, so an override can read MacroAction;
                // a null value is handed to LoadAction as well.
                macroAction = value;
                LoadAction(value);
            }
        }

        public abstract string ActionName { get; }
        public abstract string ActionDescription { get; }
        public abstract string ActionIcon { get; }

        public abstract Type ActionType { get; }
        
        public abstract void LoadAction(IMacroAction action);
        public abstract IMacroAction SaveAction();

        /// <summary>
        /// Default no-ops, so an editor that takes no screen picks need not override them.
        /// </summary>
        public virtual void CursorColorReceived(System.Drawing.Point position, Color color) { }
        public virtual void CursorPositionReceived(System.Drawing.Point position) { }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
