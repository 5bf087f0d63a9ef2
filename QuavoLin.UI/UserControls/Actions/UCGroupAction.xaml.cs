/*
 * Edits a group action that holds a name, a list of child actions and a loop setting. Loop option
 * 0 repeats the group GroupLoopCount times, and option 1 is stored as a LoopCount of 0; SaveAction
 * and LoadAction translate between these two forms. Numeric text boxes reject keystrokes and
 * pastes that the regex flags, and on losing focus they clamp their value to a minimum taken from
 * the box's Tag.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using QuavoLin.Core.Abstracts;
using QuavoLin.Core.MacroActions;
using QuavoLin.UI.CustomControls;
using QuavoLin.UI.Helpers;
using Messenger = QuavoLin.UI.Helpers.Messenger;

namespace QuavoLin.UI.UserControls.Actions;

public partial class UCGroupAction : MacroActionUIBase
{
    #region Bindings
    public override Type ActionType => typeof(ActionGroupAction);

    private string groupName;
    public string GroupName
    {
        get => groupName;
        set
        {
            groupName = value;
            OnPropertyChanged(nameof(GroupName));
        }
    }


    private int groupLoopOption = 0;
    public int GroupLoopOption
    {
        get => groupLoopOption;
        set
        {
            groupLoopOption = value;
            OnPropertyChanged(nameof(GroupLoopOption));
        }
    }


    private int groupLoopCount = 1;
    public int GroupLoopCount
    {
        get => groupLoopCount;
        set
        {
            groupLoopCount = value;
            OnPropertyChanged(nameof(GroupLoopCount));
        }
    }
    #endregion


    public UCGroupAction()
    {
        DataContext = this;

        InitializeComponent();

        // The warning also requires the pointer to be over the combo box, so a selection changed
        // from code without the pointer there shows no message.
        cbGroupLoopOption.SelectionChanged += (s, e) =>
        {
            if (cbGroupLoopOption.SelectedIndex == 1)
            {
                GroupLoopCount = 1;
                if (GroupLoopOption == 1 && cbGroupLoopOption.IsMouseOver)
                    Messenger.New("This option can only be used with repeating triggers (Hold, Toggle). Otherwise, it will be set to run only once automatically.", "Warning", "OK");
            }
        };
    }


    public override string ActionName => "Action Group";
    public override string ActionIcon => "/Images/Actions/group_48.png";
    public override string ActionDescription => "Creates a macro group. This group can repeat a specified number of times or until the macro is stopped.";

    /// <summary>
    /// Save action settings
    /// </summary>
    public override IMacroAction SaveAction()
    {
        // The comparison is lifted, so a null ItemData yields false and only a non-null empty list
        // triggers the warning.
        if (_lActions.ItemData?.Count < 1)
        {
            Messenger.New("You must add at least one action to the group.", "Warning", "OK");
            return null;
        }

        ActionGroupAction newAction = (ActionGroupAction)Activator.CreateInstance(ActionType);

        newAction.GroupName = string.IsNullOrWhiteSpace(GroupName) ? "My group" : GroupName;
        // Any option above 0 is saved as LoopCount 0, e.g. option 1 with count 5 stores 0.
        newAction.LoopCount = GroupLoopOption > 0 ? 0 : GroupLoopCount;
        newAction.Actions = _lActions.ItemData?.ToArray();

        return newAction;
    }

    /// <summary>
    /// Load given action settings to the UI
    /// </summary>
    public override void LoadAction(IMacroAction action)
    {
        if (action.GetType() != ActionType) return;
        ActionGroupAction customAction = (ActionGroupAction)action;

        GroupName = customAction.GroupName;
        // This reverses SaveAction: LoopCount 3 gives option 0 with count 3, and LoopCount 0 gives
        // option 1 with count 1.
        GroupLoopOption = customAction.LoopCount > 0 ? 0 : 1;
        GroupLoopCount = customAction.LoopCount == 0 ? 1 : customAction.LoopCount;

        // A new ObservableCollection is filled from the action's array; a null Actions makes this
        // constructor throw ArgumentNullException.
        _lActions.ItemData = new ObservableCollection<IMacroAction>(customAction.Actions);
    }

    /// <summary>
    /// Matches any run of characters other than digits and hyphens, or hyphens not at the very
    /// start, e.g. "12-3" matches and "-12" does not.
    /// </summary>
    private Regex regex = new Regex("[^0-9-]+|(?<!^)-+");
    /// <summary>
    /// Setting Handled to true drops the typed text.
    /// </summary>
    private void NumberValidationOnPreview(object sender, TextCompositionEventArgs e)
        => e.Handled = regex.IsMatch(e.Text);

    private void NumberValidationOnPaste(object sender, DataObjectPastingEventArgs e)
    {
        if (!e.DataObject.GetDataPresent(DataFormats.Text)) return;

        // Non-text pastes are left alone; text that the regex matches cancels the whole paste.
        if (regex.IsMatch((string)e.DataObject.GetData(DataFormats.Text)))
            e.CancelCommand();
    }

    private void NumberTextLoseFocus(object sender, RoutedEventArgs e)
    {
        TextBox txtBox = (TextBox)sender;

        // Empty text becomes the Tag value, or "0" if no Tag is set.
        if (string.IsNullOrEmpty(txtBox.Text))
            txtBox.Text = txtBox.Tag == null ? "0" : txtBox.Tag.ToString();

        // Unparsable text is left as it is; parsed text is written back normalized and clamped,
        // e.g. with Tag "1", "-4" becomes "1" and "007" becomes "7".
        if (int.TryParse(txtBox.Text, out int value))
        {
            if (txtBox.Tag != null && int.TryParse(txtBox.Tag.ToString(), out int min))
                if (value < min) value = min;

            txtBox.Text = value.ToString();
        }
    }
}
