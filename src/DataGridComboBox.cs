/*
 * Adapts the completing combo box for use inside a DataGrid: the list opens as the user types, and
 * ProcessKeyMessage decides which keys stay in the box and which are consumed.
 */
using System;
using System.Drawing.Design;
using System.ComponentModel;
using System.Windows.Forms;

namespace Dalsadex.WinForms
{
    [ToolboxItem(false), DesignTimeVisible(false)]
    public class DataGridComboBox : NComboBox
    {
        private DataGrid _dataGrid;

        private bool _isInEditOrNavigateMode;
               
        public DataGridComboBox()
        {
            ShowDropDownDuringInput = true;
        }

        #region Methods

        public void SetDataGrid(DataGrid parentGrid)
        {
            _dataGrid = parentGrid;
        }

        public bool IsInEditOrNavigateMode
        {
            get
            {
                return _isInEditOrNavigateMode;
            }
            set
            {
                _isInEditOrNavigateMode = value;
            }
        }
        #endregion

        protected override bool ProcessKeyMessage(ref Message msg)
        {
            switch ((Keys)(int)msg.WParam)
            {
                case Keys.Return:
                case Keys.Up:
                case Keys.Down:
                    // Raising TextChanged first lets listeners read the current text before the
                    // key moves on; returning false without calling base skips this control's key
                    // events, so NComboBox's KeyDown and KeyPress handlers do not run for these
                    // keys.
                    OnTextChanged(EventArgs.Empty);
                    return false;
                case Keys.Right:
                case Keys.Left:
                    return false;
                case Keys.Tab:
                    // Returning true consumes Tab here.
                    return true;
                default:
                    return base.ProcessKeyMessage(ref msg);
            }
        }
    }
}
