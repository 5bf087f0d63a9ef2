using System;
using QuavoLin.Core.Enums;
using QuavoLin.Core.MacroActions;

namespace QuavoLin.Core.Abstracts
{
    public interface IMacroAction : ICloneable
    {
        /// <summary>
        /// Picks the action's list template in the UI.
        /// </summary>
        string ActionName { get; }
        EActionTypes ActionType { get; }

        /// <summary>
        /// Performs the action on the run's thread; returns early when the run stops.
        /// </summary>
        void Run(MacroRun run);
    }
}
