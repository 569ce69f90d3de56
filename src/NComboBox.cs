/*
 * Extends the standard combo box with type-ahead completion, letter casing set through window
 * styles, and a mode that refuses text not found in the list. A key press passes first through
 * NComboBox_KeyDown, which may clear the selected item and open the list, then through
 * AutoCompleteHandler, which completes the text and highlights the added tail. With
 * DisableEntryNotInList on, WndProc, ProcessCmdKey and an empty context menu together shut the
 * menu and Ctrl+V paste routes. Highlighted text is collapsed on visibility changes and after
 * completion whenever focus is elsewhere and ClearSelection is set.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Design;
using System.ComponentModel;

namespace Dalsadex.WinForms
{
    /// <summary>
    /// Derived ComboBox that has
    ///     AutoComplete if dropdown
    ///     Character casing persisted and design-time visible with code
    ///     Can force select and highlight text during input and rely on autocomplete
    ///     Can delay the force selection until the control does not have focus with ClearSelection = true
    /// </summary>
    [ToolboxBitmap(typeof(ComboBox)), DefaultProperty("Items"), DefaultEvent("SelectedIndexChanged")]
    public class NComboBox : ComboBox
    {
        /// <summary>
        /// Win32 combo box styles that make the edit part convert typed letters; they are applied
        /// only in CreateParams.
        /// </summary>
        private const int CBS_UPPERCASE = 0x2000;
        private const int CBS_LOWERCASE = 0x4000;
        private const int WM_CONTEXTMENU = 0x007B;
        private const int WM_KEYUP = 0x0101;

        /// <summary>
        /// Menu restored when DisableEntryNotInList is turned off; the constructor captures
        /// whatever ContextMenu exists at that point.
        /// </summary>
        private ContextMenu  _originalMenu = null;
        private CharacterCasing   _characterCasing = CharacterCasing.Normal;
        private bool _autoComplete = true;
        private bool _clearSelection = true;
        private bool _showDropDownDuringInput = false;
        private bool  _disableEntryNotInList = false;


        public NComboBox()
        {
            _originalMenu = this.ContextMenu;

            // Handlers are wired here, so derived types change behavior by overriding the
            // protected virtual methods.
            KeyPress += AutoCompleteHandler;
            VisibleChanged += NComboBox_HandleClearSelection;
            
            KeyDown += NComboBox_KeyDown;
        }

        #region Properties

        [Description("Disable data entry/typing if value is not in list.  Only work if AutoComplete is enabled."),
        DefaultValue(false), Category("Behavior")]
        public bool DisableEntryNotInList
        {
            get
            {
                return _disableEntryNotInList;
            }
            set
            {
                // Acting only on a change keeps a second true from overwriting the saved menu with
                // the empty one.
                if (_disableEntryNotInList != value)
                {
                    _disableEntryNotInList = value;

                    if (value)
                    {
                        // Save and disallow clipboard operations, per entry disable
                        _originalMenu = this.ContextMenu;
                        this.ContextMenu = new ContextMenu();
                    }
                    else
                    {
                        this.ContextMenu = _originalMenu;
                    }
                }
            }
        }

        [Description("Indicates control to clear selection if it does not have focus."), Category("Behavior"), DefaultValue(true)]
        public bool ClearSelection
        {
            get
            {
                return _clearSelection;
            }
            set
            {
                _clearSelection = value;
            }
        }

        [DefaultValue(true), Category("Behavior"),
            Description("Indicates if automatically complete or select list value during input.  Only work with DropDown style.")]
        public bool AutoComplete
        {
            get
            {
                return _autoComplete;
            }
            set
            {
                _autoComplete = value;
            }
        }

        [Category("Behavior"),
        Description("Indicates if all characters should be left alone or converted to uppercase or lowercase."),
        DefaultValue(CharacterCasing.Normal)]
        public CharacterCasing CharacterCasing
        {
            get {
                return _characterCasing;
            }
            set {
                if (_characterCasing != value) {
                    if (!Enum.IsDefined(typeof(CharacterCasing), value)) {
                        throw new InvalidEnumArgumentException("value", (int)value, typeof(CharacterCasing));
                    }
                    _characterCasing = value;
                    // Casing is a window style read only when the handle is created, so the handle
                    // is rebuilt for the new value to take effect.
                    RecreateHandle();
                }
            }
        }

        [Category("Behavior"),
        Description("Indicates if all characters should be left alone or converted to uppercase or lowercase."),
        DefaultValue(false)]
        public bool ShowDropDownDuringInput
        {
            get
            {
                return _showDropDownDuringInput;
            }
            set
            {
                // When true, every key down opens the list; see NComboBox_KeyDown.
                _showDropDownDuringInput = value;
            }
        }
        #endregion


        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams createParams = base.CreateParams;
                // Normal adds no style; Upper and Lower each set one bit.
                switch (CharacterCasing) {
                    case CharacterCasing.Upper:
                        createParams.Style = createParams.Style | CBS_UPPERCASE;
                        break;
                    case CharacterCasing.Lower :
                        createParams.Style = createParams.Style | CBS_LOWERCASE;
                        break;
                }
                return createParams;
            }
        }

        // Only disable the context menu if DisableEntryNotInList
        protected override void WndProc(ref Message m)
        {
            // Both checks return before base.WndProc, so the message never reaches the default
            // handling that would show a menu.
            if (DisableEntryNotInList)
            {
                // Disable context menu
                if (m.Msg == WM_CONTEXTMENU)
                {
                    return;
                }

                // Disable context menu key
                if (m.Msg == WM_KEYUP)
                {
                    Keys vk = (Keys)m.WParam.ToInt32();
                    if (vk == Keys.Apps)
                    {
                        return;
                    }
                }
            }
            base.WndProc(ref m);
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Block ctrl + v for clipboard paste
            if (DisableEntryNotInList)
            {
                if (keyData == (Keys.Control | Keys.V))
                {
                    // Returning true marks Ctrl+V as handled, so the paste never reaches the edit
                    // part.
                    return true;
                }
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        protected virtual void AutoCompleteHandler(object sender, KeyPressEventArgs e)
        {
            try
            {
                // Other styles skip completion entirely, though the selection clearing below still
                // runs.
                if (AutoComplete && DropDownStyle == ComboBoxStyle.DropDown)
                {
                    int selStart = SelectionStart;
                    string s = Text;

                    // Clamping keeps Substring from throwing if SelectionStart exceeds the text
                    // length.
                    if (s.Length < selStart)
                    {
                        selStart = s.Length;
                    }
                    // Only the text before the caret counts as typed; anything after it, such as a
                    // highlighted completion, is dropped.
                    s = s.Substring(0, selStart);
                    string s2 = s;

                    if (!char.IsControl(e.KeyChar))
                    {
                        s2 = s2 + e.KeyChar;
                        // An exact match is preferred; otherwise the first item starting with the
                        // typed prefix is taken. Both searches ignore case, so the item's own
                        // casing replaces the typed letters.
                        int i = FindStringExact(s2);
                        if (i == -1)
                        {
                            i = FindString(s2);
                        }
                        if (i == -1)
                        {
                            // With no match the key is either swallowed, keeping the text to list
                            // prefixes, or left for the control to insert; either way the
                            // selection and clearing steps below are skipped.
                            if (DisableEntryNotInList)
                            {
                                e.Handled = true;
                            }
                            return;
                        }
                        else
                        {
                            // Example: items Apple and Apricot, text A with caret 1, key p gives
                            // s2 Ap, no exact match, prefix match Apple, so Text becomes Apple and
                            // the lines below select ple (start 2, length 3); Handled stops p
                            // being inserted again.
                            Text = GetItemText(Items[i]);
                            e.Handled = true;
                        }
                    }

                    // For control characters such as Backspace, s2 is the text before the caret,
                    // so the text after the caret gets selected and the unhandled key then acts on
                    // that selection.
                    SelectionStart = s2.Length;
                    SelectionLength = Text.Length - SelectionStart;
                }
                // Runs after completion so a highlight made while the control lacks focus is
                // collapsed at once.
                NComboBox_HandleClearSelection(null, null);
            }
            catch  
            {
               
            }
        }

        protected virtual void NComboBox_HandleClearSelection(object sender, EventArgs e)
        {
            // Collapses the highlight only while neither the control nor a child has focus; the
            // caret position is kept.
            if (SelectionLength > 0 && ! ContainsFocus && _clearSelection)
            {
            	SelectionLength = 0;
            }
        }

        protected virtual void NComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode.Equals(Keys.Back) || e.KeyCode.Equals(Keys.Delete))
            {
               // Clears the selected item when the key will leave the text empty: all text
               // selected (empty text included), or a single character with Backspace after it or
               // Delete before it. Example: text X, caret 1, Backspace sets SelectedIndex to -1.
               if (Text.Length == SelectionLength || (Text.Length == 1 && ((e.KeyCode.Equals(Keys.Back) && SelectionStart == 1) || (e.KeyCode.Equals(Keys.Delete) && SelectionStart == 0))))
               {
                   SelectedIndex = -1;
               }
            }

            if (ShowDropDownDuringInput)
            {
                // Opens the list on every key down, including the Backspace and Delete handled
                // above.
                DroppedDown = true;
            }
        }
    }
}
