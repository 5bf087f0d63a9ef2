using System;
using QuavoLin.Core.Enums;

namespace QuavoLin.Core.Abstracts
{
    public interface IMacroAction : ICloneable
    {
        /// <summary>
        /// Picks the action's list template in the UI.
        /// </summary>
        string ActionName { get; }
        EActionTypes ActionType { get; }
    }
}
