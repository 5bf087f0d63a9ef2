/*
 * A WPF user control that shows an ordered, editable list of macro actions held in an observable
 * collection. Users add, edit, duplicate, delete, reorder, group, import and retime actions
 * through context-menu handlers and dialogs. New items go through the two ItemListAddItem
 * overloads, which insert after the current selection or append, and then select what they added.
 * Reordering works by drag and drop (moved on drag enter, refreshed on drop) or by the move up and
 * down commands. Handlers that change the list set IsSaved to false so a host can detect unsaved
 * edits.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using QuavoLin.Core.Abstracts;
using QuavoLin.Core.MacroActions;
using QuavoLin.UI.Helpers;
using QuavoLin.UI.Windows;
using QuavoLin.Core;

namespace QuavoLin.UI.CustomControls
{
    /// <summary>
    /// Interaction logic for ActionListControl.xaml
    /// </summary>
    public partial class ActionListControl : UserControl
    {
        /// <summary>
        /// Backing store for ItemData. The delete and group handlers use this field directly, so a
        /// collection assigned through the setter is also what they modify.
        /// </summary>
        private ObservableCollection<IMacroAction> itemData = new ObservableCollection<IMacroAction>();

        public ObservableCollection<IMacroAction> ItemData
        {
            get { return itemData; }
            // Swaps the collection reference without raising any change notification.
            set { itemData = value; }
        }

        /// <summary>
        /// Starts true. Handlers here only ever set it to false; nothing in this control sets it
        /// back to true.
        /// </summary>
        public bool IsSaved { get; set; } = true;

        public ActionListControl()
        {
            InitializeComponent();

            Loaded += control_loaded;

            // Subscribed before the DataContext assignment below, so the inherited context change
            // on the list view already runs UpdateContextMenuItems once.
            ItemListView.DataContextChanged += ItemListView_DataContextChanged;
            // Making the control its own data context lets bindings in its XAML resolve against
            // members such as ItemData.
            this.DataContext = this;
            ItemListView.MouseDoubleClick += ListViewItemDoubleClick;
            ItemListView.SelectionChanged += (s, e) =>
            {
                UpdateContextMenuItems();
            };
        }

        private void control_loaded(object sender, RoutedEventArgs e)
        {
            var parentWindow = Window.GetWindow(this);

            // When the control sits inside an ActionSelector window, the group-related menu item
            // and buttons are hidden and the button grid shrinks to 9 columns to fill the freed
            // space.
            if (parentWindow != null && parentWindow is ActionSelector)
            {
                ctToGroup.Visibility = Visibility.Collapsed;
                btnAddGroupAction.Visibility = Visibility.Collapsed;
                btnToGroupAction.Visibility = Visibility.Collapsed;
                pnlEditorButtons.Columns = 9;
            }
        }

        private void ListViewItemDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (ItemListView.SelectedItem != null)
            {
                // ShowDialog returns a nullable bool, cast here. On confirmation the edited action
                // replaces the original at the same index.
                ActionSelector actionEditor = new ActionSelector(ItemData[ItemListView.SelectedIndex]);
                if ((bool)actionEditor.ShowDialog())
                {
                    ItemData[ItemListView.SelectedIndex] = actionEditor.MacroAction;
                    IsSaved = false;
                }
            }
        }

        private void ItemListView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateContextMenuItems();
        }

        private void UpdateContextMenuItems()
        {
            var parentWindow = Helpers.UIHelper.FindParent<Window>(this);

            // Hides the add-group button when the enclosing window's owner is exactly a
            // MacroEditor, and shows it otherwise.
            if (parentWindow != null && parentWindow.Owner.GetType() == typeof(MacroEditor))
                btnAddGroupAction.Visibility = Visibility.Collapsed;
            else
                btnAddGroupAction.Visibility = Visibility.Visible;
        }

        private void DragButtonMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Finds the row that hosts the drag handle. Clearing the selection first means only
            // this row's action is carried as the drag payload, with a move effect.
            var listBoxItem = Helpers.UIHelper.FindParent<ListViewItem>(sender as Button);
            ItemListView.UnselectAll();
            DragDrop.DoDragDrop(listBoxItem, listBoxItem.DataContext as IMacroAction, DragDropEffects.Move);
        }

        private void ListViewItem_DragEnter(object sender, DragEventArgs e)
        {
            // Reads the payload back using the first format the data object reports. dest is the
            // action of the row the pointer has just entered.
            IMacroAction data = e.Data.GetData(e.Data.GetFormats()[0]) as IMacroAction;
            IMacroAction dest = ((ListBoxItem)sender).DataContext as IMacroAction;

            if (data == null)
                return;

            int sourceIndex = ItemData.IndexOf(data);
            int destIndex = ItemData.IndexOf(dest);

            // Insert then RemoveAt performs the move. For [A,B,C,D], dragging A (0) onto C (2):
            // dest becomes 3, the insert gives [A,B,C,A,D], and removing index 0 gives [B,C,A,D].
            // Dragging D (3) onto B (1): source becomes 4, the insert at 1 gives [A,D,B,C,D], and
            // removing index 4 gives [A,D,B,C]. When source equals dest, the list is unchanged.
            if (sourceIndex < destIndex) destIndex++; else sourceIndex++;

            ItemData.Insert(destIndex, data);
            ItemData.RemoveAt(sourceIndex);

            ItemListView.SelectedItem = data;
            IsSaved = false;
        }

        private void ListViewItem_Drop(object sender, DragEventArgs e)
        {
            // The item was already moved during DragEnter, so the drop only redraws the list.
            RefreshList();
        }

        private void OptionButtonClick(object sender, RoutedEventArgs e)
        {
            // Selects only the row whose option button was clicked, then opens the list's context
            // menu, so its commands act on that row.
            var item = Helpers.UIHelper.FindParent<ListViewItem>((FrameworkElement)sender);

            if (item != null)
            {
                UpdateContextMenuItems();
                ItemListView.SelectedItem = null;
                item.IsSelected = true;
                ItemListView.ContextMenu.PlacementTarget = ItemListView;
                ItemListView.ContextMenu.IsOpen = true;
            }
        }

        private void AddNewButtonClick(object sender, RoutedEventArgs e)
        {
            UpdateContextMenuItems();
            // With nothing selected, an item added from the menu is appended to the end by
            // ItemListAddItem.
            ItemListView.SelectedItem = null;
            ItemListView.ContextMenu.IsOpen = true;
        }

        private void ItemListAddItem(IMacroAction macro)
        {
            // This inserts after the selected block at SelectedIndex + SelectedItems.Count,
            // assuming the block is contiguous, or appends when that slot is past the end. With 5
            // items and a selection of 2 starting at index 1: 3 ≤ 4, so the insert goes at 3.
            // Starting at index 3: 5 > 4, so it appends.
            if (ItemListView.SelectedItem == null || ItemListView.SelectedIndex == -1 ||
                (ItemListView.SelectedIndex + ItemListView.SelectedItems.Count) > (ItemData.Count - 1))
            {
                ItemListView.UnselectAll();
                ItemData.Add(macro);
                ItemListView.SelectedItems.Add(macro);
                IsSaved = false;
            }
            else
            {
                ItemData.Insert(ItemListView.SelectedIndex + ItemListView.SelectedItems.Count, macro);
                // After the insert, SelectedIndex + SelectedItems.Count points at the newly
                // inserted action, which joins the existing selection.
                ItemListView.SelectedItems.Add(
                    ItemListView.Items[ItemListView.SelectedIndex + ItemListView.SelectedItems.Count]);
                IsSaved = false;
            }

            ItemListView.Items.Refresh();
        }

        private void ItemListAddItem(IMacroAction[] macro)
        {
            if (ItemListView.SelectedItem != null && ItemListView.SelectedIndex != -1 &&
                !((ItemListView.SelectedIndex + ItemListView.SelectedItems.Count) > (ItemData.Count - 1)))
            {
                for (int i = 0; i < macro.Length; i++)
                {
                    // Consecutive offsets keep the array's order. With a selection of 1 at index 2
                    // and two actions, they land at 3 and 4. The scroll targets the last item of
                    // the current selection.
                    ItemData.Insert(ItemListView.SelectedIndex + ItemListView.SelectedItems.Count + i, macro[i]);
                    ItemListView.ScrollIntoView(ItemListView.Items[ItemListView.SelectedIndex + ItemListView.SelectedItems.Count - 1]);
                    IsSaved = false;
                }
            }
            else
            {
                for (int i = 0; i < macro.Length; i++) ItemData.Add(macro[i]);

                IsSaved = false;
            }

            ItemListView.UnselectAll();

            // The whole selection is replaced by the added actions.
            foreach (IMacroAction eachMacro in macro) ItemListView.SelectedItems.Add(eachMacro);

            ItemListView.Items.Refresh();
        }

        private void ContextAddGroupAction(object sender, RoutedEventArgs e)
        {
            // Each add handler opens the selector on a fresh, empty action of one type. It adds
            // the result only when the dialog is confirmed and returns an action.
            var dialog = new ActionSelector(new ActionGroupAction());

            if (dialog.ShowDialog() == true)
                if (dialog.MacroAction != null)
                    ItemListAddItem(dialog.MacroAction);
        }

        private void ContextAddTextAction(object sender, RoutedEventArgs e)
        {
            var dialog = new ActionSelector(new TextAction());

            if (dialog.ShowDialog() == true)
                if (dialog.MacroAction != null)
                    ItemListAddItem(dialog.MacroAction);
        }

        private void ContextAddWaitAction(object sender, RoutedEventArgs e)
        {
            var dialog = new ActionSelector(new WaitAction());

            if (dialog.ShowDialog() == true)
                if (dialog.MacroAction != null)
                    ItemListAddItem(dialog.MacroAction);
        }

        private void ContextAddMouseMoveAction(object sender, RoutedEventArgs e)
        {
            var dialog = new ActionSelector(new MouseMoveAction());

            if (dialog.ShowDialog() == true)
                if (dialog.MacroAction != null)
                    ItemListAddItem(dialog.MacroAction);
        }

        private void ContextAddKeyAction(object sender, RoutedEventArgs e)
        {
            var dialog = new ActionSelector(new KeyboardKeyAction());

            if (dialog.ShowDialog() == true)
                if (dialog.MacroAction != null)
                    ItemListAddItem(dialog.MacroAction);
        }

        private void ContextEditAction(object sender, RoutedEventArgs e)
        {
            if (ItemListView.SelectedItem != null)
            {
                // With several rows selected, only the action at SelectedIndex, the first
                // selected, is edited and replaced.
                var dialog = new ActionSelector(ItemData[ItemListView.SelectedIndex]);

                if (dialog.ShowDialog() == true)
                {
                    ItemData[ItemListView.SelectedIndex] = dialog.MacroAction;
                    IsSaved = false;
                    ItemListView.Items.Refresh();
                }
            }
        }

        private void ContextDuplicateAction(object sender, RoutedEventArgs e)
        {
            if (ItemListView.SelectedItem != null)
            {
                // The selection is copied before any insert, so adding items cannot disturb the
                // iteration. Each copy comes from the action's own Clone.
                var selectedItems = new List<IMacroAction>();

                for (int i = 0; i < ItemListView.SelectedItems.Count; i++)
                    selectedItems.Add((IMacroAction)ItemListView.SelectedItems[i]);

                ItemListAddItem(selectedItems.Select(t => (IMacroAction)t.Clone()).ToArray());

                IsSaved = false;
                ItemListView.Items.Refresh();
            }
        }

        private void ContextDeleteAction(object sender, RoutedEventArgs e)
        {
            if (ItemListView.SelectedItem != null)
            {
                // Removing an action from the collection also drops it from the view's selection.
                // Iterating SelectedItems while removing would therefore skip entries, so the
                // selection is copied first.
                var selectedItems = new List<IMacroAction>();

                for (int i = 0; i < ItemListView.SelectedItems.Count; i++)
                {
                    selectedItems.Add((IMacroAction)ItemListView.SelectedItems[i]);
                }

                for (int i = 0; i < selectedItems.Count; i++)
                {
                    itemData.Remove(selectedItems[i]);
                }

                IsSaved = false;
                ItemListView.Items.Refresh();
            }
        }

        private void ClearAllAction(object sender, RoutedEventArgs e)
        {
            // An empty list returns without prompting. Messenger.New returns true only when the
            // user confirms.
            if (ItemData.Count < 1) return;

            if (Messenger.New("This will remove all action. Are you sure you want to continue?", "Warning", "Yes", "No"))
            {
                ItemData.Clear();
                IsSaved = false;
            }
        }

        private void ContextMoveSelectedToDown(object sender, RoutedEventArgs e)
        {
            if (ItemListView.SelectedItem != null)
            {
                // Pairs each selected action with its index before anything moves and sorts them
                // top to bottom.
                var items = ItemListView.SelectedItems.Cast<IMacroAction>()
                    .Select(t => new
                    { Item = t, Index = ItemListView.Items.IndexOf(t) })
                    .OrderBy(t => t.Index)
                    .ToList();

                // Works bottom-up so that moving a lower item does not shift the indices of items
                // above it. In 4 items with 1 and 2 selected, index 2 moves to 3 first, then index
                // 1 moves to 2. With 2 and 3 selected, 3 is last and 2 is blocked by 3, so the
                // block stays.
                for (int i = items.Count - 1; i >= 0; i--)
                {
                    var item = items[i].Item;
                    int currentIndex = items[i].Index;
                    if (currentIndex == ItemData.Count - 1
                        || items.Any(t => t.Item == ItemData[currentIndex + 1]))
                    {
                        continue;
                    }

                    ItemData.RemoveAt(currentIndex);
                    ItemData.Insert(currentIndex + 1, item);
                    IsSaved = false;
                }

                // RemoveAt/Insert drops the moved actions from the selection, so it is rebuilt
                // from the recorded items.
                ItemListView.SelectedItems.Clear();
                foreach (var item in items) ItemListView.SelectedItems.Add(item.Item);
            }
        }

        private void ContextMoveSelectedToUp(object sender, RoutedEventArgs e)
        {
            if (ItemListView.SelectedItem != null)
            {
                var items = ItemListView.SelectedItems.Cast<IMacroAction>()
                    .Select(t => new { Item = t, Index = ItemListView.Items.IndexOf(t) })
                    .OrderBy(t => t.Index)
                    .ToList();

                // Mirrors the move-down logic top-down. An item stops at index 0 or when the item
                // above it is also selected, so a contiguous block that reaches the top stays in
                // place.
                for (int i = 0; i < items.Count; i++)
                {
                    var item = items[i].Item;
                    int currentIndex = items[i].Index;
                    if (currentIndex - 1 < 0
                        || items.Any(t => t.Item == ItemData[currentIndex - 1]))
                    {
                        continue;
                    }

                    ItemData.RemoveAt(currentIndex);
                    ItemData.Insert(currentIndex - 1, item);
                    IsSaved = false;
                }

                ItemListView.SelectedItems.Clear();
                foreach (var item in items) ItemListView.SelectedItems.Add(item.Item);
            }
        }

        private void ContextAdjustWaits(object sender, RoutedEventArgs e)
        {
            var dialog = new WaitEditor();

            if (dialog.ShowDialog().Value)
            {
                // Adds the dialog's amount, which may be negative, to every action whose type is
                // exactly WaitAction at the top level. A result of 0 or less becomes 1: 100 plus
                // -150 yields 1.
                foreach (WaitAction macro in ItemData.Where(t => t.GetType() == typeof(WaitAction)).Select(t => (WaitAction)t))
                {
                    if ((macro.SleepAmount + dialog.Amount) > 0) macro.SleepAmount += dialog.Amount;
                    else macro.SleepAmount = 1;
                    IsSaved = false;
                }

                ItemListView.Items.Refresh();
            }
        }

        public void RefreshList()
        {
            ItemListView.Items.Refresh();
        }

        private void ContextImportAmcScript(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Title = "Import AMC Script";
            dialog.Filter = "AMC Script |*.amc";

            if (dialog.ShowDialog().Value)
            {
                FileInfo file = new FileInfo(dialog.FileName);
                // The extension check ignores case, so ".AMC" is accepted.
                if (file.Extension.ToLower() == ".amc")
                {
                    IMacroAction[] macros;
                    try
                    {
                        // Only format, I/O and access errors are caught. They show a warning and
                        // abort with nothing added; any other exception propagates.
                        macros = Utilities.AMCToMacroAction(dialog.FileName);
                    }
                    catch (Exception ex) when (ex is FormatException || ex is IOException || ex is UnauthorizedAccessException)
                    {
                        Messenger.New(ex.Message, "Warning", "OK");
                        return;
                    }
                    // Imported actions are always appended at the end, regardless of the
                    // selection.
                    foreach (IMacroAction m in macros) ItemData.Add(m);
                    IsSaved = false;
                }
                else Messenger.New("Please select valid AMC file", "Warning", "OK");
            }
        }

        private void ErrorButtonClick(object sender, RoutedEventArgs e)
        {
            // The error button carries its message in its tooltip, which is shown as the dialog
            // text.
            Messenger.New((sender as Button).ToolTip.ToString(), "Error", "OK");
        }

        private void ContextToGroupAction(object sender, RoutedEventArgs e)
        {
            if (ItemListView.SelectedItems.Count <= 1)
            {
                Messenger.New("You need to select at least two action to group.", "Warning", "OK");
                return;
            }
            if (ItemListView.SelectedItem != null)
            {
                var selectedItems = new List<IMacroAction>();

                for (int i = 0; i < ItemListView.SelectedItems.Count; i++)
                {
                    var item = (IMacroAction)ItemListView.SelectedItems[i];
                    // Existing groups are left out of the new group and stay in the list.
                    if (item is ActionGroupAction) continue;
                    selectedItems.Add(item);
                }

                // Reached when every selected action was a group. A selection of one plain action
                // plus groups still proceeds and creates a group of one.
                if (selectedItems.Count < 1)
                {
                    Messenger.New("You can't group a group actions.", "Warning", "OK");
                    return;
                }

                for (int i = 0; i < selectedItems.Count; i++)
                {
                    itemData.Remove(selectedItems[i]);
                }

                var newActionGroup = new ActionGroupAction();
                // The group receives clones of the removed actions. Its position follows whatever
                // selection remains after the removal, as ItemListAddItem decides.
                newActionGroup.Actions = selectedItems.Select(t => (IMacroAction)t.Clone()).ToArray();
                newActionGroup.LoopCount = 1;
                newActionGroup.GroupName = "New group";
                ItemListAddItem(newActionGroup);

                IsSaved = false;
                ItemListView.Items.Refresh();
            }
        }
    }
}
