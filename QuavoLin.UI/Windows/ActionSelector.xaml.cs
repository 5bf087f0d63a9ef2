/*
 * Lets the user pick a macro action type from a list of editor controls, configure it, and get the
 * result back through MacroAction and DialogResult. The list is built by reflection from every
 * concrete MacroActionUIBase type in the running assembly. Choosing an entry loads the current
 * MacroAction into that editor and shows the editor in pnlActionContainer. While the window is
 * open, a global keyboard hook forwards Alt+X and Alt+C to the selected editor as cursor position
 * or colour, and the hook is removed on Closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using QuavoLin.Core;
using QuavoLin.Core.Abstracts;
using QuavoLin.Core.Enums;
using QuavoLin.Core.MacroActions;
using QuavoLin.CSInputs.Enums;
using QuavoLin.CSInputs.ReadInput;
using QuavoLin.CSInputs.Structs;
using QuavoLin.UI.CustomControls;

namespace QuavoLin.UI.Windows;

/// <summary>
///     Interaction logic for ActionSelector.xaml
/// </summary>
public partial class ActionSelector : TGWindow
{
    /// <summary>
    /// Holds the action being edited. It is loaded into each editor the user selects and replaced
    /// by the saved action on success.
    /// </summary>
    public IMacroAction MacroAction;

    /// <summary>
    /// Creates one instance of every non-abstract MacroActionUIBase type in this assembly through
    /// its parameterless constructor, so each call yields new editor controls that share no state
    /// with earlier ones.
    /// </summary>
    public List<MacroActionUIBase> GetMacroActionControls()
    {
        var baseType = typeof(MacroActionUIBase);

        var types = Assembly.GetExecutingAssembly().GetTypes()
            .Where(t => baseType.IsAssignableFrom(t) && !t.IsAbstract)
            .ToList();

        var instances = types.Select(t => Activator.CreateInstance(t) as MacroActionUIBase).Where(x => x != null)
            .ToList();

        return instances;
    }

    public ActionSelector(IMacroAction action = null)
    {
        InitializeComponent();

        if (MaxHeight > AppSettings.MaxHeight) MaxHeight = AppSettings.MaxHeight;
        // With no action given, a new instance of the last chosen action type is used, so the
        // selector opens on that type.
        if (action == null) action = (IMacroAction)Activator.CreateInstance(AppSettings.LastActionType);

        // When the owner is another ActionSelector, group actions are left out of the list.
        if (Owner.GetType() == typeof(ActionSelector))
            lstActions.ItemsSource = GetMacroActionControls()
                .Where(t => t.ActionType != typeof(ActionGroupAction))
                .OrderBy(t => t.ActionName);
        else
            lstActions.ItemsSource = GetMacroActionControls().OrderBy(t => t.ActionName);


        lstActions.SelectionChanged += LstActions_SelectionChanged;
        AppSettings.InputListener.KeyboardInputs += KeyboardHookForColorAndPosition;
        Closed += (s, e) => AppSettings.InputListener.KeyboardInputs -= KeyboardHookForColorAndPosition;

        // Picks the editor whose ActionType equals the action's runtime type. Keyboard key and
        // mouse button actions also match the keyboard key or mouse key editor, whichever comes
        // first in name order.
        var uiAction = lstActions.Items.Cast<MacroActionUIBase>()
            .FirstOrDefault(i => i.ActionType == action.GetType()
                                 || ((i.ActionType == typeof(KeyboardKeyAction)
                                      || i.ActionType == typeof(MouseKeyAction))
                                     && (action.ActionType == EActionTypes.KeyboardKey
                                         || action.ActionType == EActionTypes.MouseButton)));
        if (action != null)
        {
            MacroAction = action;
            // Setting SelectedItem fires LstActions_SelectionChanged, which loads MacroAction into
            // the editor, so MacroAction has to be assigned first.
            lstActions.SelectedItem = uiAction;
        }

        lstActions.Focusable = true;
        lstActions.Focus();
        KeyDown += ActionSelector_KeyDown;
    }

    private void ActionSelector_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Return)
        {
            pnlActionContainer?.Focus();
            ActionSaveClick(null, null);
        }

        if (e.Key == Key.Escape) DialogResult = false;
    }

    /// <summary>
    /// Acts only on key-down with Alt held and an editor selected. Alt+X sends the current mouse
    /// position to the editor, and Alt+C sends that position together with the screen colour under
    /// it.
    /// </summary>
    private void KeyboardHookForColorAndPosition(KeyboardData data, ref ModifierKey modifierKey)
    {
        if (lstActions.SelectedItem is MacroActionUIBase uiAction)
        {
            if (data.Key == KeyboardKeys.X && modifierKey.Alt && data.Flags == KeyFlags.KeyDown)
            {
                var cursorPosition = NativeMethods.GetMousePosition();
                uiAction.CursorPositionReceived(cursorPosition);
            }

            if (data.Key == KeyboardKeys.C && modifierKey.Alt && data.Flags == KeyFlags.KeyDown)
            {
                var cursorPosition = NativeMethods.GetMousePosition();
                var color = Core.Utilities.GetColorAt(cursorPosition.X, cursorPosition.Y);
                uiAction.CursorColorReceived(cursorPosition, color);
            }
        }
    }

    private void LstActions_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if ((sender as ComboBox).SelectedItem is MacroActionUIBase uiAction)
        {
            // Group actions are not stored as the last type, so a new action never defaults to a
            // group.
            if (MacroAction != null) uiAction.LoadAction(MacroAction);
            if (uiAction.ActionType != typeof(ActionGroupAction))
                AppSettings.LastActionType = uiAction.ActionType;

            pnlActionContainer.Content = uiAction;
        }
    }

    private void SearchTextChanged(object sender, TextChangedEventArgs e)
    {
    }

    private void ActionSaveClick(object sender, RoutedEventArgs e)
    {
        if (lstActions.SelectedItem == null) return;

        if (lstActions.SelectedItem is MacroActionUIBase uiAction)
        {
            // The editor returns null when its input cannot form an action, and the window then
            // stays open.
            var action = uiAction.SaveAction();

            if (action != null)
            {
                MacroAction = action;
                DialogResult = true;
                Close();
            }
        }
    }
}
