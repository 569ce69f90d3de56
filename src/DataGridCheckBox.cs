using System.Windows.Forms;
using System.ComponentModel;

namespace Dalsadex.WinForms
{
 #region "DataGridCheckBox"
 
    /// <summary>
    /// Does not inherit from the CheckBox class, but from a class derived
    /// from the CheckBox class so that we can access its functionality
    /// </summary>
    [ToolboxItem(false)]
    [DesignTimeVisibleAttribute(false)]
    public class DataGridCheckBox : NCheckBox
    {
        private DataGrid _dataGrid;
        private bool _isInEditOrNavigateMode;
        /// <summary>
        /// Client method for DataGridCheckBoxColumn to set the grid
        /// </summary>
        /// <param name="parentGrid"></param>
        public void SetDataGrid(DataGrid parentGrid)
        {
            _dataGrid = parentGrid;
        }
        /// <summary>
        /// A flag indicating the state of the checkbox in the grid
        /// </summary>
        public bool IsInEditOrNavigateMode
        {
            get { return _isInEditOrNavigateMode; }
            set { _isInEditOrNavigateMode = value; }
        }

        /// <summary>
        /// Tab is reported as already handled and never reaches the base key processing, so the
        /// checkbox does not act on Tab itself.
        /// </summary>
        protected override bool ProcessKeyMessage(ref System.Windows.Forms.Message msg)
        {
            if ((Keys)((int)msg.WParam) == Keys.Tab)
                return true;
            else
                return base.ProcessKeyMessage(ref msg);
        }

        /// <summary>
        /// OnClick is protected, so the column uses this to toggle the box when an edit starts with
        /// the mouse inside the cell.
        /// </summary>
        internal void OnClickInternal()
        {
            OnClick(System.EventArgs.Empty);
        }
    }
 
 #endregion //"DataGridCheckBox"
}
