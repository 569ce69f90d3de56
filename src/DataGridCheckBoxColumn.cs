/*
 * Presents a data column of a WinForms DataGrid as check boxes: each cell is drawn as a check box
 * glyph, and a single hidden DataGridCheckBox control is moved over the active cell while it is
 * edited. The grid calls Edit to load the stored value into that control and show it. The
 * control's state-change handlers mark the cell as edited. The grid then calls Commit, which
 * writes the value back through SetColumnValueAtRow, or Abort, which discards it. The fields
 * _rowNum, _colNum, _isEditing and the control's IsInEditOrNavigateMode flag carry the edit state
 * between these calls, and Paint reads them to draw the pending value and a focus rectangle on the
 * edited row.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Data;

namespace Dalsadex.WinForms
{
	public class DataGridCheckBoxColumn : DataGridColumnStyle
    {
        private static readonly int _idealCheckSize = 14;
        /// <summary>
        /// CheckValueChanged fires on every check state change of the control; CellEditing and
        /// CellValueChanging can be cancelled through the event args before an edit or a write, and
        /// CellValueChanged follows a commit that was not cancelled.
        /// </summary>
        public event DataGridCellChangeEventHandler CheckValueChanged;
        public event DataGridCellPaintEventHandler CellPainting;
        public event DataGridCellChangeEventHandler CellEditing;
        public event DataGridCellChangeEventHandler CellValueChanging;
        public event DataGridCellChangeEventHandler CellValueChanged;

        protected virtual void OnCheckValueChanged(DataGridCellChangeEventArgs e) 
        {
            if (CheckValueChanged != null)
                CheckValueChanged(this, e);
        }
        protected virtual void OnCellPainting(DataGridCellPaintEventArgs e) 
        {
            if (CellPainting != null)
                CellPainting(this, e);
        }
        protected virtual void OnCellEditing(DataGridCellChangeEventArgs e) 
        {
            if (CellEditing != null)
                CellEditing(this, e);
        }
        /// <summary>
        /// Raises CellValueChanging.
        /// </summary>
        protected virtual void OnCellCommitting(DataGridCellChangeEventArgs e)
        {
            if (CellValueChanging != null)
                CellValueChanging(this, e);
        }
        protected virtual void OnCellCommitted(DataGridCellChangeEventArgs e)
        {
            if (CellValueChanged != null)
                CellValueChanged(this, e);
        }

        /// <summary>
        /// Default cell brushes; DetectBrushChanges swaps them for the table style's colours before
        /// each paint.
        /// </summary>
        private System.Drawing.SolidBrush _backBrush = (System.Drawing.SolidBrush)System.Drawing.SystemBrushes.Window;
        private System.Drawing.SolidBrush _foreBrush = (System.Drawing.SolidBrush)System.Drawing.SystemBrushes.WindowText;
        private	CurrencyManager _source;
        /// <summary>
        /// Row of the cell last loaded into or shown by the check box, used by Paint to tell which
        /// row shows the pending value and the focus rectangle.
        /// </summary>
        private int _rowNum; 
        private int _colNum;
        /// <summary>
        /// Value the control held before its latest state change, reported as the current value in
        /// CheckValueChanged.
        /// </summary>
        private object _oldCheckValue;
        private DataGridCheckBox _checkBox;
        private int _xyMargin;
        //This flag tells us if RENDER is being called because the user is  
        //editing the cell, or otherwise. We look at RENDER.PAINT rather
        //than at the checkbox' checked property because RENDER.PAINT calls occur
        //just before OnMoveControl is called and the render/paint calls would otherwise
        //lag behind the currently selected cell.
        private bool _isEditing;
        /// <summary>
        /// Never shown; it exists only so cell bounds in grid coordinates can be turned into client
        /// coordinates for the cursor test.
        /// </summary>
        private Label _boundLabel;

        //--------------------------------------------------------
        public DataGridCheckBoxColumn()
        {
            // One control serves every cell of the column and stays hidden until Edit positions
            // it.
            _checkBox = new DataGridCheckBox();
            _checkBox.Text = "";
            _checkBox.IsInEditOrNavigateMode = false;
            _checkBox.Visible = false;
            _checkBox.CheckValueChanged += new EventHandler(_checkBox_CheckValueChanged);
            _checkBox.CheckStateChanged += new EventHandler(_checkBox_CheckStateChanged);
            _xyMargin = 1;
            // Reads the control's NullValue, so the first reported old value is the null value.
            _oldCheckValue = NullValue;
            _boundLabel = new Label();
            _boundLabel.Visible = false;
        }

        #region "Infrastructure properties and methods"

        /// <summary>
        /// All the designer properties below forward to this control, so an override changes which
        /// control they configure.
        /// </summary>
        [Browsable(false)]
        protected virtual DataGridCheckBox DataGridCheckBox
        {
            get { return _checkBox; }
        }
        #endregion "Infrastructure properties and methods"
        #region "IDE properties and methods"

        [Category("CheckBox"), Description("The foreground color used to display text on the control")]
        public Color ForeColor { get { return DataGridCheckBox.ForeColor; } set { DataGridCheckBox.ForeColor = value; } }
        [Category("CheckBox"), Description("The background color used to display the face of the control")]
        public Color BackColor { get { return DataGridCheckBox.BackColor; } set { DataGridCheckBox.BackColor = value; } }
        [Category("CheckBox"), Description("Gets or sets the shortcut menu associated with the combo box"), DefaultValue(null)]
        public ContextMenu ContextMenu { get { return DataGridCheckBox.ContextMenu; } set { DataGridCheckBox.ContextMenu = value; } }
        [Category("CheckBox"), DefaultValue(""), TypeConverter(typeof(StringConverter))]
        public object NullValue { get { return DataGridCheckBox.NullValue; } set { DataGridCheckBox.NullValue = value; } }
        [Category("CheckBox"), DefaultValue("Y"), TypeConverter(typeof(StringConverter))]
        public object TrueValue { get { return DataGridCheckBox.TrueValue; } set { DataGridCheckBox.TrueValue = value; } }
        [Category("CheckBox"), DefaultValue("N"), TypeConverter(typeof(StringConverter))]
        public object FalseValue { get { return DataGridCheckBox.FalseValue; } set { DataGridCheckBox.FalseValue = value; } }
        /// <summary>
        /// Maps to the control's ThreeState, so with it on a value can map to Indeterminate, which
        /// Paint draws with the mixed glyph.
        /// </summary>
        [Category("CheckBox"), DefaultValue(false), TypeConverter(typeof(StringConverter))]
        public bool AllowNull { get { return DataGridCheckBox.ThreeState; } set { DataGridCheckBox.ThreeState = value; } }

        #endregion "IDE properties and methods"

        #region Methods (override): Abort, ConcedeFocus, GetColumnValueAtRow, Commit, SetDataGridInColumn, Edit

        /// <summary>
        /// Focus goes back to the grid before hiding, but only if the control had focus and a grid
        /// that can take focus exists.
        /// </summary>
        protected virtual void HideEditBox()
        {
            if (this.DataGridCheckBox.Focused && ( DataGridTableStyle != null && DataGridTableStyle.DataGrid != null && DataGridTableStyle.DataGrid.CanFocus ) )
                DataGridTableStyle.DataGrid.Focus();
            
            DataGridCheckBox.Visible = false;
        }
        /// <summary>
        /// Clearing the flag makes the next Edit reload the value from the data source instead of
        /// keeping the control's value, then the cell and grid are redrawn and the source
        /// refreshed.
        /// </summary>
        protected virtual void EndEdit()
        {
            DataGridCheckBox.IsInEditOrNavigateMode = false;
            Invalidate();
            DataGridTableStyle.DataGrid.Invalidate();
            if (_source != null)
                _source.Refresh();
        }
        /// <summary>
        /// Example: if the table style's BackColor changes from white to grey, the next paint
        /// creates a grey brush once; later paints reuse it while the colours match.
        /// </summary>
        private void DetectBrushChanges()
        {
            if (DataGridTableStyle != null)
            {
                if (!_backBrush.Color.Equals(DataGridTableStyle.BackColor))
                    _backBrush = new SolidBrush(DataGridTableStyle.BackColor);

                if (!_foreBrush.Color.Equals(DataGridTableStyle.ForeColor))
                    _foreBrush = new SolidBrush(DataGridTableStyle.ForeColor);
            }
        }
        protected virtual bool IsCursorInside(Rectangle bounds)
        {
            //extend the label to the cell bounds,
            //then check the cursor location against the label to test whether it is in the cell.
            _boundLabel.Bounds = bounds;
            
            // Only the size of this rectangle is kept; its position is replaced with the cursor's
            // screen position before conversion.
            Rectangle cursor = Screen.PrimaryScreen.Bounds;
            cursor.X = Cursor.Position.X;
            cursor.Y = Cursor.Position.Y;
            Rectangle relative = _boundLabel.RectangleToClient(cursor);
            // The left and top edges count as outside, so a cursor at relative X 0 gives false; X
            // equal to the cell width still counts as inside.
            if (relative.X > 0 &&
                relative.Y > 0 &&
                relative.X <= bounds.Width &&
                relative.Y <= bounds.Height)
				return true;
			else
				return false;
		}
		/// <summary>
		/// Hide first so focus returns to the grid, then leave edit mode. No value is written, and
		/// Paint shows the stored value again.
		/// </summary>
		protected override void Abort(int rowNum)
		{
			// the changes were aborted.
			_isEditing = false;
			// The hidden control's value is never written, and EndEdit clears the flag so the next
			// Edit reloads the stored value.
			HideEditBox();
            EndEdit();
        }
        protected override bool Commit(CurrencyManager dataSource, int rowNum)
        {
            try
            {
                // Proposed value is the control's value, current value the stored one.
                DataGridCellChangeEventArgs e = new DataGridCellChangeEventArgs(rowNum, _colNum, DataGridCheckBox.CheckValue, GetColumnValueAtRow(dataSource, rowNum));
                OnCellCommitting(e);
                // A cancelled commit writes nothing, leaves the checkbox visible and returns false,
                // so the grid keeps the cell in edit. A failed read or write also returns false.
                if (!e.Cancel)
                {
                    
                    DataGridCheckBox.Visible = false;
                    DataGridCheckBox.IsInEditOrNavigateMode = false;
                    // Only a cell the user toggled is written, so committing an untouched cell
                    // leaves the data as it was but still raises CellValueChanged.
                    if (_isEditing)
                    {
                        _isEditing = false;
                        this.SetColumnValueAtRow(dataSource, rowNum, DataGridCheckBox.CheckValue);
                        //if we are "moving" to a new row, this code is moving it to the next position
                        if (dataSource.Position != rowNum)
                            DataGridTableStyle.DataGrid.CurrentRowIndex = rowNum;
                    }

                    e.Cancel = false;
                    // Handlers of CellValueChanged see both values equal to the value that was
                    // committed.
                    e.CurrentValue = e.ProposedValue;
                    OnCellCommitted(e);
                }
                return !e.Cancel;
            }
            catch (System.Exception)
            {
            }
            return false;
        }

		protected override void SetColumnValueAtRow(CurrencyManager source, int rowNum, object value)
		{
            // For any list that is not a DataView nothing is written at all.
            DataView dv = source.List as DataView;
         
            if (dv != null)
            {
                // Row count before the write, used to detect a failed insert and extra rows.
                int curCount = source.Count;
                //Ignore failed commits to the datasource from the base class,
                //we handle the failures afterwards, as inserts/updates through an idataview
                //are not handled by the base class's commits.
                try
                {
                    // A failure of the base write is swallowed here; the checks below decide how
                    // to finish.
                    base.SetColumnValueAtRow(source, rowNum, value);
                }
                catch
                {
                }
                
                //if the insert failed, the source count doesn't change.
                //(but the sanpshot returns 1 row more)
                if (source.Count < curCount)
                {
                    // Example: with 5 rows before and 4 after, a new row is added and given the
                    // value; if the view then has 6 rows, the row at index 5 is deleted.
                    DataRowView dr = dv.AddNew();
                    //BeginEdit for cleanliness
                    if (!dr.IsEdit)
                        dr.BeginEdit();
                    dr[MappingName] = value;
                    dr.EndEdit();

                    //if the count has grown,
                    //delete the phantom row.
                    if (source.Count > curCount)
                        dv.Delete(curCount);
                    source.Refresh();
                }
                else
                {
                    //check the new value against the updated row
                    //if the commit didn't happen because a check wasn't able to run (i.e. a trappable db exception),
                    //punch in a manual value; a failure here reaches Commit
                    if (dv[rowNum][MappingName] != value)
                        dv[rowNum][MappingName] = value;

                    //if we managed to get past all this, and the update/insert was successful
                    //and we have phantom rows, discard them
                    if (source.Count > curCount)
                        dv.Delete(curCount);

                    source.Refresh();
                }
            }
        }
        protected override void ConcedeFocus()
        {
            HideEditBox();
        }
        protected override void Edit(CurrencyManager source, int rowNum, System.Drawing.Rectangle bounds, bool readOnly, string instantText, bool cellIsVisible)
        {
            // Current value is null, which the args store as DBNull.
            DataGridCellChangeEventArgs e = new DataGridCellChangeEventArgs(rowNum, _colNum, GetColumnValueAtRow(source, rowNum));
            OnCellEditing(e);
            if (!e.Cancel)
            {

                // Both the grid's readOnly argument and the column's ReadOnly property block
                // editing; the cancelled and read-only paths still reach the visibility check
                // below.
                if ((!readOnly) && (!ReadOnly))
                {
                    // While already in edit mode the control keeps its value, so repeated Edit
                    // calls for the same edit do not reload it.
                    if (!DataGridCheckBox.IsInEditOrNavigateMode)
                    {
                        _source = source;
                        // This is -1 if the column is not in GridColumnStyles. Set before the value
                        // is loaded, so CheckValueChanged reports this cell.
                        _colNum = DataGridTableStyle.GridColumnStyles.IndexOf(this);
                        _rowNum = rowNum;
                        //get a new copy of the originating value
                        _oldCheckValue = GetColumnValueAtRow(source, rowNum);
                        //set the checkbox to match the value in the cell. (The checkbox will be turned on if we are clicked later in the method.)
                        DataGridCheckBox.CheckValue = this._oldCheckValue;
                        DataGridCheckBox.IsInEditOrNavigateMode = true;

                        //checks whether the cursor is in the cell
                        if (IsCursorInside(bounds))
                        {
                            _isEditing = true;
                            DataGridCheckBox.OnClickInternal();
                            ColumnStartedEditing(DataGridCheckBox);
                        }
                    }
                    if (cellIsVisible)
                    {
                        try
                        {
                            // Any failure setting the bounds is ignored and the control is shown
                            // where it was.
                            DataGridCheckBox.Bounds = CalculateCheckBoxBound(bounds, false);
                        }
                        catch
                        {
                        }
                        DataGridCheckBox.BringToFront();
                        DataGridCheckBox.Visible = true;
                        DataGridCheckBox.Focus();
                    }
                }
                // Remembers the row and redraws the grid so Paint draws the focus rectangle on it.
                if (DataGridCheckBox.Visible)
                {
                    _rowNum = rowNum;
                    DataGridTableStyle.DataGrid.Invalidate();
                }
            }
        }

        /// <summary>
        /// Centres a 14 pixel box in the cell. Example: bounds X 10, Y 20, width 50, height 18 give
        /// X 28, Y 22, size 14 by 14; a cell 10 wide gives width 10 and X 8. Only the left-aligned
        /// form clamps X and Y to at least 0.
        /// </summary>
        protected virtual Rectangle CalculateCheckBoxBound(Rectangle bounds, bool alignToRight)
        {
            if (alignToRight)
                return new Rectangle(bounds.X + (bounds.Width - _idealCheckSize) / 2,
                    bounds.Y + (bounds.Height - _idealCheckSize) / 2,
                    (bounds.Width < _idealCheckSize) ? bounds.Width : _idealCheckSize,
                    _idealCheckSize);
            else
                return new Rectangle(Math.Max(0, bounds.X + (bounds.Width - _idealCheckSize) / 2),
                    Math.Max(0, bounds.Y + (bounds.Height - _idealCheckSize) / 2),
                    (bounds.Width < _idealCheckSize) ? bounds.Width : _idealCheckSize,
                    _idealCheckSize);
        }
        /// <summary>
        /// 14 plus the 1 pixel margin gives 15.
        /// </summary>
        protected override int GetMinimumHeight()
        {
            return _idealCheckSize + _xyMargin;
        }

        protected override int GetPreferredHeight(Graphics g, object value)
        {
            return _idealCheckSize + _xyMargin;
        }

        protected override Size GetPreferredSize(Graphics g, object value)
        {
            return new Size(_idealCheckSize + _xyMargin, _idealCheckSize + _xyMargin);
        }

        protected override void Paint(Graphics g, Rectangle bounds, CurrencyManager source, int rowNum)
        {
            Paint(g, bounds, source, rowNum, false);
        }

        protected override void Paint(Graphics g, Rectangle bounds, CurrencyManager source, int rowNum, bool alignToRight)
        {
            DetectBrushChanges();
            Paint(g, bounds, source, rowNum, _backBrush, _foreBrush, alignToRight);
        }

        protected override void Paint(Graphics g, Rectangle bounds, CurrencyManager source, int rowNum, Brush backBrush, Brush foreBrush, bool alignToRight)
        {
            // The row being edited shows the control's pending value, every other row the stored
            // value.
            object val = (_isEditing && _rowNum == rowNum) ? DataGridCheckBox.CheckValue : GetColumnValueAtRow(source, rowNum);
            // A CellPainting handler may supply its own brushes.
            DataGridCellPaintEventArgs e = new DataGridCellPaintEventArgs(rowNum, DataGridTableStyle.GridColumnStyles.IndexOf(this), val);
            // Handler-supplied brushes replace the grid's.
            OnCellPainting(e);
            if (e.BackBrush != null)
                backBrush = e.BackBrush;
            if (e.ForeBrush != null)
                foreBrush = e.ForeBrush;
           
            CheckState st = DataGridCheckBox.FromCheckValue(val);
            Rectangle boxBounds = CalculateCheckBoxBound(bounds, alignToRight);

            // The box area is excluded from the clip so the background fill leaves it untouched;
            // the saved clip is then restored.
            Region r = g.Clip;
            g.ExcludeClip(boxBounds);
            g.FillRectangle(backBrush, bounds);
            g.Clip = r;
            r.Dispose();

            if (st == CheckState.Indeterminate)
            {
                ControlPaint.DrawMixedCheckBox(g, boxBounds, ButtonState.Checked);
            }
            else if (st == CheckState.Checked)
            {
                ControlPaint.DrawCheckBox(g, boxBounds, ButtonState.Checked);
            }
            else
            {
                ControlPaint.DrawCheckBox(g, boxBounds, ButtonState.Normal);
            }
            // The edited row gets a dotted rectangle one pixel inside the cell, in the grid's
            // selection colour.
            if (DataGridCheckBox.Visible && _rowNum == rowNum)
            {
                bounds.Inflate(-1, -1);
                using (System.Drawing.Pen p = new System.Drawing.Pen(DataGridTableStyle.DataGrid.SelectionBackColor))
                {
                    p.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                    g.DrawRectangle(p, bounds);
                }
                bounds.Inflate(1, 1);
            }
            // When the handler asks for it, the brushes and font it supplied are disposed after
            // drawing.
            if (e.DisposeByPainter)
                e.Dispose();
        }

        /// <summary>
        /// Both controls are moved from any old parent into the new grid, so the check box overlays
        /// cells in grid coordinates and the label converts the same coordinates; with a null grid
        /// they are only removed.
        /// </summary>
        protected override void SetDataGridInColumn(DataGrid value)
        {
            base.SetDataGridInColumn(value);
            if (DataGridCheckBox.Parent != null)
                DataGridCheckBox.Parent.Controls.Remove(DataGridCheckBox);

            if (value != null)
                value.Controls.Add(DataGridCheckBox);

            if (_boundLabel.Parent != null)
                _boundLabel.Parent.Controls.Remove(_boundLabel);

            if (value != null)
                value.Controls.Add(_boundLabel);


            DataGridCheckBox.SetDataGrid(value);
        }

		/// <summary>
		/// A failed read or a null result both give DBNull.Value, so Paint, Edit and Commit never
		/// get null or an exception from a read.
		/// </summary>
		protected override object GetColumnValueAtRow(CurrencyManager source, int rowNum)
		{
            object value = DBNull.Value;
            try
            {
                value = base.GetColumnValueAtRow(source, rowNum);
            }
            catch{}
            if (value != null)
                return value;
            return DBNull.Value;
        }

        #endregion //Methods (override): Abort, ConcedeFocus, GetColumnValueAtRow, Commit, SetDataGridInColumn, Edit

        #region "RE-ACTORS"

        /// <summary>
        /// State changes while a cell is in edit mode mark it as edited, so Commit writes it, and
        /// tell the grid that editing began; changes outside edit mode are ignored here.
        /// </summary>
        private void _checkBox_CheckValueChanged(object sender, EventArgs e)
        {
            if (DataGridCheckBox.IsInEditOrNavigateMode)
            {
                _isEditing = true;
                ColumnStartedEditing(DataGridCheckBox);
            }
        }
        private void _checkBox_CheckStateChanged(object sender, EventArgs e)
        {
            // Reports the change for the last loaded cell, then stores the new value so the next
            // change reports this one as its old value.
            DataGridCellChangeEventArgs ev = new DataGridCellChangeEventArgs(_rowNum, _colNum, DataGridCheckBox.CheckValue, _oldCheckValue);
            OnCheckValueChanged(ev);
            //reset the old value
            _oldCheckValue = DataGridCheckBox.CheckValue;
        }
        #endregion "RE-ACTORS"
    } 
}
