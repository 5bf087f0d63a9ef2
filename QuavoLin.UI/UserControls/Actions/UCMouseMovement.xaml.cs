/*
 * Edits a macro step that moves the mouse cursor, either to a position or by an offset, depending
 * on the chosen positioning method. X and Y are bound properties filled by typed numbers, which
 * pass the same digit-and-leading-minus filter, or by a position delivered through
 * CursorPositionReceived. SaveAction builds a MouseMoveAction from the method and coordinates and
 * refuses a relative move of 0,0; LoadAction copies a saved one back.
 */
using QuavoLin.CSInputs.Enums;
using QuavoLin.Core.Abstracts;
using QuavoLin.Core.MacroActions;
using QuavoLin.UI.CustomControls;
using QuavoLin.UI.Helpers;
using System;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Point = System.Drawing.Point;

namespace QuavoLin.UI.UserControls.Actions
{
    public partial class UCMouseMovement : MacroActionUIBase
    {
        public override Type ActionType => typeof(MouseMoveAction);

        /// <summary>
        /// Matches runs of characters other than digits and '-', or a '-' that is not at the start
        /// of the tested text: "-5" passes, while "5-" and "a" are rejected.
        /// </summary>
        private Regex regex = new Regex("[^0-9-]+|(?<!^)-+"); //regex that matches disallowed text

        /// <summary>
        /// Stored as the int value of MousePositioning so it can bind to a selector; SaveAction and
        /// LoadAction cast between the two.
        /// </summary>
        private int mouseMoveMethod = 0;

        public int MouseMoveMethod
        {
            get { return mouseMoveMethod; }
            set
            {
                mouseMoveMethod = value;
                OnPropertyChanged(nameof(MouseMoveMethod));
            }
        }

        private int mouseX = 0;

        public int MouseX
        {
            get { return mouseX; }
            set
            {
                mouseX = value;
                OnPropertyChanged(nameof(MouseX));
            }
        }

        private int mouseY = 0;

        public int MouseY
        {
            get { return mouseY; }
            set
            {
                mouseY = value;
                OnPropertyChanged(nameof(MouseY));
            }
        }

        public override string ActionName => "Mouse Movement";

        public override string ActionIcon => "/Images/Actions/move_48.png";

        public override string ActionDescription => "Moves the mouse to a specified position or changes its current position.";

        /// <summary>
        /// Mouse Move Macro UserControl
        /// </summary>
        public UCMouseMovement()
        {
            this.DataContext = this;

            InitializeComponent();
        }

        public override void CursorPositionReceived(Point position)
        {
            // Every received position overwrites the coordinates, with no option gating it.
            MouseX = position.X;
            MouseY = position.Y;
        }

        /// <summary>
        /// Only allow digits on input
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NumberValidationOnPreview(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled to true discards the typed text.
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// Only allow digits on paste event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NumberValidationOnPaste(object sender, DataObjectPastingEventArgs e)
        {
            if (!e.DataObject.GetDataPresent(DataFormats.Text))
                return;

            // Cancels the whole paste when any part of the text is disallowed; non-text data
            // passes through.
            if (regex.IsMatch((String)e.DataObject.GetData(DataFormats.Text)))
                e.CancelCommand();
        }

        /// <summary>
        /// Check and fix if the value entered makes sense
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NumberTextLoseFocus(object sender, RoutedEventArgs e)
        {
            // Empty text is replaced by the Tag minimum or 0, and a parsed value below a numeric
            // Tag is raised to it: with Tag "0", "-3" becomes "0". Unparsable text is left
            // unchanged.
            var senderTB = (TextBox)sender;

            //set to tag (min value) or 0 if empty
            if (string.IsNullOrEmpty(senderTB.Text))
                senderTB.Text = senderTB.Tag == null ? "0" : senderTB.Tag.ToString();

            if (int.TryParse(senderTB.Text, out int value))
            {
                //get the tag if exists
                if (senderTB.Tag != null)
                {
                    //if minimum limit exists (start locations can go down/negative)
                    int minimum = 0;
                    if (int.TryParse(senderTB.Tag.ToString(), out minimum))
                    {
                        if (value < minimum)
                            value = minimum;
                    }
                }

                //assign back to textbox if no minimum limit exists or value is within the limits
                senderTB.Text = value.ToString();
            }
        }

        public override IMacroAction SaveAction()
        {
            // A relative move by 0,0 would not move the cursor, so a message is shown and null is
            // returned; callers must expect null.
            if (mouseX == 0 && mouseY == 0 && MouseMoveMethod == (int)MousePositioning.Relative)
            {
                Messenger.New("Relative mouse movement cannot be 0,0.", "Invalid Input");
                return null;
            }
            // Coordinates are stored as entered, whether they mean a position or an offset.
            return new MouseMoveAction()
            {
                MouseMoveMethod = (CSInputs.Enums.MousePositioning)MouseMoveMethod,
                MousePos = new Point(MouseX, MouseY)
            };
        }

        public override void LoadAction(IMacroAction action)
        {
            if (action is MouseMoveAction mouseMoveAction)
            {
                // Only a MouseMoveAction is loaded; other types leave the fields as they were.
                MouseMoveMethod = (int)mouseMoveAction.MouseMoveMethod;
                MouseX = mouseMoveAction.MousePos.X;
                MouseY = mouseMoveAction.MousePos.Y;
            }
        }
    }
}
