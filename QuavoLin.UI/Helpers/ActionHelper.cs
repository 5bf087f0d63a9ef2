/*
 * Checks a macro's keyboard and mouse key actions for unpaired presses and releases, and writes
 * the result into each action's Error text. GetInvalidActions walks the array once. For each
 * unclaimed key action whose KeyMethod is neither Press nor Up, it calls findNextActionKey to find
 * a later Up of the same key and records that Up's index, so the Up itself is not reported. An Up
 * reached without such a claim gets the release-without-press error, and actions of other types
 * are left untouched.
 */
using System.Collections.Generic;
using QuavoLin.Core.Abstracts;
using QuavoLin.Core.Enums;
using QuavoLin.Core.MacroActions;

namespace QuavoLin.UI.Helpers
{
    static class ActionHelper
    {

        public static void GetInvalidActions(IMacroAction[] actions)
        {
            // Indices already settled: Press actions, reported Ups, and Ups claimed by an earlier
            // action of the same key.
            var listIndexesToSkip = new List<int>();
            // The method returns nothing, so callers read the outcome from each action's Error
            // property.
            var actionsWithError = new List<IMacroAction>();

            for (int i = 0; i < actions.Length; i++)
            {
                // Errors of an earlier check go; the pairs are checked again below.
                if (actions[i] is KeyboardKeyAction kAction) kAction.Error = string.Empty;
                if (actions[i] is MouseKeyAction mAction) mAction.Error = string.Empty;
                // Error is cleared before the skip test, so a claimed Up ends with an empty Error.
                if (listIndexesToSkip.Contains(i)) continue;

                var thisAction = actions[i];
                // Press actions are taken as complete on their own and are never paired or
                // flagged.
                if ((thisAction is KeyboardKeyAction thisKAction && thisKAction.KeyMethod == EKeyPressMethods.Press) ||
                    (thisAction is MouseKeyAction thisMAction && thisMAction.KeyMethod == EKeyPressMethods.Press))
                {
                    listIndexesToSkip.Add(i);
                    continue;
                }

                if (thisAction is KeyboardKeyAction thisKAction2)
                {
                    if (thisKAction2.KeyMethod == EKeyPressMethods.Up)
                    {
                        thisKAction2.Error = "You have set this action's KeyStatus to [Release], but to do that, you need to have the same key with KeyStatus [Press] set first.";

                        actionsWithError.Add(thisAction);
                        listIndexesToSkip.Add(i);
                        continue;
                    }

                    thisKAction2.Error = string.Empty;
                    // Example, with H for a KeyMethod other than Press or Up: [H A, Wait, Up A, Up
                    // A] pairs index 0 with index 2, so index 2 is skipped and only index 3 gets
                    // the release error.
                    var keyUpIndex = findNextActionKey(ref actions, thisKAction2, i);
                    // The search ignores the skip list, so [H A, H A, Up A] pairs both H actions
                    // with index 2 and reports neither.
                    if (keyUpIndex > -1) listIndexesToSkip.Add(keyUpIndex);
                    else
                    {
                        thisKAction2.Error = "You have set this action's KeyStatus to [Press], but you did not add the same key with KeyStatus [Release] afterward. This will cause the key to remain stuck in the pressed state.";
                        actionsWithError.Add(thisAction);
                        continue;
                    }
                }

                // A keyboard action that found its Up falls through to here, fails this test and
                // ends its iteration.
                if (thisAction is MouseKeyAction thisMAction2)
                {
                    if (thisMAction2.KeyMethod == EKeyPressMethods.Up)
                    {
                        thisMAction2.Error = "You have set this action's KeyStatus to [Release], but to do that, you need to have the same key with KeyStatus [Press] set first.";

                        actionsWithError.Add(thisAction);
                        listIndexesToSkip.Add(i);
                        continue;
                    }
                    thisMAction2.Error = string.Empty;
                    int keyUpIndex = findNextActionKey(ref actions, thisMAction2, i);
                    if (keyUpIndex > -1) listIndexesToSkip.Add(keyUpIndex);
                    else
                    {
                        thisMAction2.Error = "You have set this action's KeyStatus to [Press], but you did not add the same key with KeyStatus [Release] afterward. This will cause the key to remain stuck in the pressed state.";
                        actionsWithError.Add(thisAction);
                    }
                    continue;
                }
            }
        }

        /// <summary>
        /// Returns the index of the first later action with the same runtime type, the same key and
        /// KeyMethod Up, or -1 if there is none; the array is only read.
        /// </summary>
        private static int findNextActionKey(ref IMacroAction[] allActions, IMacroAction passedAction, int firstKeyIndex)
        {

            for (int i = firstKeyIndex + 1; i < allActions.Length; i++)
            {
                var thisAction = allActions[i];

                // Comparing runtime types first keeps a keyboard key from ever pairing with a
                // mouse key.
                if (thisAction.GetType() == passedAction.GetType())
                {
                    if (passedAction is KeyboardKeyAction thisKAction && thisAction is KeyboardKeyAction thisKAction2 &&
                        thisKAction.KeyboardKey == thisKAction2.KeyboardKey && thisKAction2.KeyMethod == EKeyPressMethods.Up)
                    {
                        return i;
                    }
                    if (passedAction is MouseKeyAction thisMAction && thisAction is MouseKeyAction thisMAction2 &&
                        thisMAction.MouseKey == thisMAction2.MouseKey && thisMAction2.KeyMethod == EKeyPressMethods.Up)
                    {
                        return i;
                    }
                    
                }

            }

            return -1;
        }

    }
}
