/*
 * Edits a macro step that sends a piece of text, bound to TextInput, which starts with placeholder
 * text; SaveAction wraps the text in a TextAction and LoadAction copies it back.
 */
using QuavoLin.Core.Abstracts;
using QuavoLin.Core.MacroActions;
using QuavoLin.UI.CustomControls;
using QuavoLin.UI.Helpers;
using System;

namespace QuavoLin.UI.UserControls.Actions
{
    public partial class UCTextInputAction : MacroActionUIBase
    {
        public override Type ActionType => typeof(TextAction);

        private string textInput = "Type your text here!";

        public string TextInput
        {
            get { return textInput; }
            set
            {
                textInput = value;
                OnPropertyChanged(nameof(TextInput));
            }
        }

        public override string ActionName => "Text Input";

        public override string ActionIcon => "/Images/Actions/text_48.png";

        public override string ActionDescription => "Sends text to the active window.";

        /// <summary>
        /// Text Input Macro UserControl
        /// </summary>
        public UCTextInputAction()
        {
            this.DataContext = this;

            InitializeComponent();
        }

        public override IMacroAction SaveAction()
        {
            // Text shorter than 3 characters is rejected with a message and null is returned, so
            // callers must handle null.
            if (TextInput.Length < 3)
            {
                Messenger.New("Comment text must be at least 3 characters long!", "Invalid Comment Text");
                return null;
            }
            return new TextAction()
            {
                Text = TextInput
            };
        }

        public override void LoadAction(IMacroAction action)
        {
            if (action is TextAction textAction)
            {
                // Other action types are ignored and the current text is kept.
                TextInput = textAction.Text;
            }
        }
    }
}
