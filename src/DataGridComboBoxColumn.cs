/*
 * Shows a column of a DataGrid through one shared combo box, painting each cell as text and
 * placing the combo box over a cell only while it is edited. Painting and sizing turn a stored
 * value into text by finding the row of the combo box's DataView whose ValueMember equals the
 * value and taking its DisplayMember. Edit starts a session, recording the currency manager and
 * column index and moving the combo box over the cell. The combo box's handlers record its text
 * and mark a pending change. Commit looks that text up to get the value and writes it through
 * SetColumnValueAtRow, and EndEdit closes the session. Events are raised before each edit, around
 * each commit and for each cell painted with explicit brushes.
 */
using System;
using System.Data;
using System.Data.Common;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Dalsadex.WinForms
{
  /// <summary>
  /// Represents a <see cref="DataGridColumnStyle"/> that hosts a <see cref="DataGridComboBox"/> in a cell
  /// of a <see cref="DataGrid"/> control.
  /// </summary>
  public class DataGridComboBoxColumn: DataGridColumnStyle
  {
    #region Delegates and Events
    /// <summary>
    /// Raised only by the Paint overload that takes brushes; a handler can replace either brush for
    /// that one cell.
    /// </summary>
    public event DataGridCellPaintEventHandler CellPainting;
    protected virtual void OnCellPainting(DataGridCellPaintEventArgs e)
    {
      if (this.CellPainting != null)
        this.CellPainting(this, e);
    }

    /// <summary>
    /// Raised at the start of every Edit call; setting Cancel makes Edit return before any state
    /// changes or the combo box is shown.
    /// </summary>
    public event DataGridCellChangeEventHandler CellEditing;
    protected virtual void OnCellEditing(DataGridCellChangeEventArgs e)
    {
      if (this.CellEditing != null)
        this.CellEditing(this, e);
    }

    /// <summary>
    /// OnCellCommitting raises this before Commit writes anything; Cancel makes Commit return
    /// false.
    /// </summary>
    public event DataGridCellChangeEventHandler CellValueChanging;
    protected virtual void OnCellCommitting(DataGridCellChangeEventArgs e)
    {
      if (this.CellValueChanging != null)
        this.CellValueChanging(this, e);
    }

    /// <summary>
    /// Raised at the end of every Commit that is not cancelled and does not fail, including commits
    /// where nothing was typed and nothing was written.
    /// </summary>
    public event DataGridCellChangeEventHandler CellValueChanged;
    protected virtual void OnCellCommitted(DataGridCellChangeEventArgs e)
    {
      if (this.CellValueChanged != null)
        this.CellValueChanged(this, e);
    }
    #endregion

    /// <summary>
    /// These start as system window colours; DetectBrushChanges swaps them for the table style's
    /// colours whenever those differ.
    /// </summary>
    private SolidBrush _backBrush = (SolidBrush)SystemBrushes.Window;
    private SolidBrush _foreBrush = (SolidBrush)SystemBrushes.WindowText;
    private CurrencyManager _source; // the currency manager that came with the last Edit call
    /// <summary>
    /// Row of the last Edit that left the combo box visible; GetDisplayText() reads this row of
    /// _source.
    /// </summary>
    private int _rowNum;
    /// <summary>
    /// Index of this column in the table style, set when a session starts; Commit puts it into the
    /// event args.
    /// </summary>
    private int _colNum;
    private string _oldText;
    private DataGridComboBox _comboBox;
    /// <summary>
    /// Horizontal margin: Edit shifts the combo box right by it, and GetPreferredSize adds it on
    /// both sides. The vertical margin is used doubled for offsets and once for heights.
    /// </summary>
    private int _widthMargin;
    private int _heightMargin;
    /// <summary>
    /// Set by the combo box handlers when the user changes the selection during a session. Commit
    /// writes a value only while it is set and clears it, and Abort also clears it.
    /// </summary>
    private bool _isEditing;
    /// <summary>
    /// Latest combo box text. Commit finds the item with exactly this text to get the value, and
    /// Edit reselects it while a change is pending.
    /// </summary>
    private string _lastText;

    /// <summary>
    /// The single combo box is created hidden and outside edit mode, and Edit shows it per cell.
    /// Its handlers stay attached for the life of the column.
    /// </summary>
    public DataGridComboBoxColumn()
    {
      _comboBox = new DataGridComboBox();
      _comboBox.IsInEditOrNavigateMode = false;
      _comboBox.Visible = false;
      _comboBox.DisableEntryNotInList = true;

      _comboBox.SelectionChangeCommitted += _comboBox_SelectionChangeCommitted;
      _comboBox.TextChanged += _comboBox_TextChanged;
      _widthMargin = 2;
      _heightMargin = 1;
      _lastText = string.Empty;
      _oldText = string.Empty;
    }

    #region Properties
    /// <summary>
    /// Returns the same instance as ComboBox, typed as the full combo box class for subclasses.
    /// </summary>
    [Browsable(false)]
    protected virtual DataGridComboBox DataGridComboBox
    {
      get
      {
        return _comboBox;
      }
    }
    [Browsable(false)]
    public virtual NComboBox ComboBox
    {
      get
      {
        return _comboBox;
      }
    }
    /// <summary>
    /// This and the following properties pass straight through to the one combo box, so they change
    /// the editor used for every row.
    /// </summary>
    [DefaultValue(ComboBoxStyle.DropDown)]
    [RefreshProperties(RefreshProperties.Repaint)]
    [Description("Controls the appearance and functionality of the combo box")]
    [Category("ComboBox")]
    public ComboBoxStyle DropDownStyle
    {
      get
      {
        return DataGridComboBox.DropDownStyle;
      }
      set
      {
        DataGridComboBox.DropDownStyle = value;
      }
    }
    [Description("Determine whether the edit portion supports autocompletion or not, applies only when DropDownStyle is DropDown")]
    [DefaultValue(true)]
    [Category("ComboBox")]
    public bool AutoComplete
    {
      get
      {
        return DataGridComboBox.AutoComplete;
      }
      set
      {
        DataGridComboBox.AutoComplete = value;
      }
    }
    [Category("ComboBox")]
    [DefaultValue(true)]
    [Description("Disable data entry/typing if value is not in list.  Only work if AutoComplete is enabled.")]
    public bool DisableEntryNotInList
    {
      get
      {
        return DataGridComboBox.DisableEntryNotInList;
      }
      set
      {
        DataGridComboBox.DisableEntryNotInList = value;
      }
    }
    /// <summary>
    /// Changes only the editor's colour; painted cells take the table style's colours through
    /// DetectBrushChanges.
    /// </summary>
    [Description("The foreground color used to display text on the control")]
    [Category("ComboBox")]
    public Color ForeColor
    {
      get
      {
        return DataGridComboBox.ForeColor;
      }
      set
      {
        DataGridComboBox.ForeColor = value;
      }
    }
    [Description("The background color used to display the face of the control")]
    [Category("ComboBox")]
    public Color BackColor
    {
      get
      {
        return DataGridComboBox.BackColor;
      }
      set
      {
        DataGridComboBox.BackColor = value;
      }
    }
    [DefaultValue(100)]
    [Category("ComboBox")]
    [Description("Gets or sets the width of the of the drop-down portion of a combo box")]
    public int DropDownWidth
    {
      get
      {
        return DataGridComboBox.DropDownWidth;
      }
      set
      {
        DataGridComboBox.DropDownWidth = value;
      }
    }
    /// <summary>
    /// Returns and sets the base width unchanged; only the designer attributes differ.
    /// </summary>
    [DefaultValue(100)]
    [Localizable(true)]
    [Category("Layout")]
    public override int Width
    {
      get
      {
        return base.Width;
      }
      set
      {
        base.Width = value;
      }
    }

    [Category("ComboBox")]
    [Description("The maximum number of entries to display in the drop down list")]
    [DefaultValue(8)]
    public int MaxDropDownItems
    {
      get
      {
        return DataGridComboBox.MaxDropDownItems;
      }
      set
      {
        DataGridComboBox.MaxDropDownItems = value;
      }
    }
    [DefaultValue(0)]
    [Description("Specifies the maximum number of characters that can be entered into the combo box")]
    [Category("ComboBox")]
    public int MaxLength
    {
      get
      {
        return DataGridComboBox.MaxLength;
      }
      set
      {
        DataGridComboBox.MaxLength = value;
      }
    }
    [Category("ComboBox")]
    [Description("Determines whether the edit portion modifies the case of characters as they are typed and also the case of the characters in the list portion")]
    [DefaultValue(CharacterCasing.Normal)]
    public CharacterCasing CharacterCasing
    {
      get
      {
        return DataGridComboBox.CharacterCasing;
      }
      set
      {
        DataGridComboBox.CharacterCasing = value;
      }
    }
    [DefaultValue(null)]
    [Category("ComboBox")]
    [Description("Gets or sets the shortcut menu associated with the combo box")]
    public ContextMenu ContextMenu
    {
      get
      {
        return DataGridComboBox.ContextMenu;
      }
      set
      {
        DataGridComboBox.ContextMenu = value;
      }
    }
    /// <summary>
    /// GetDisplayText maps cell values through this source, ValueMember and DisplayMember. The
    /// mapping only works when the grid's binding context yields a DataView for it.
    /// </summary>
    [TypeConverter("System.Windows.Forms.Design.DataSourceConverter, System.Design")]
    [RefreshProperties(RefreshProperties.Repaint)]
    [Description("Indicates the list that this control will use to get it's items")]
    [Category("ComboBoxData")]
    [DefaultValue(null)]
    public object DataSource
    {
      get
      {
        return DataGridComboBox.DataSource;
      }
      set
      {
        DataGridComboBox.DataSource = value;
      }
    }
    [TypeConverter("System.Windows.Forms.Design.DataMemberFieldConverter, System.Design")]
    [Description("Indicates the property to display for the items in the control")]
    [Editor("System.Windows.Forms.Design.DataMemberFieldEditor, System.Design", "System.Drawing.Design.UITypeEditor,System.Drawing")]
    [Category("ComboBoxData")]
    [DefaultValue("")]
    public string DisplayMember
    {
      get
      {
        return DataGridComboBox.DisplayMember;
      }
      set
      {
        DataGridComboBox.DisplayMember = value;
      }
    }

    [Category("ComboBoxData")]
    [Description("Indicates the property to use as the actual value for the items in the control")]
    [Editor("System.Windows.Forms.Design.DataMemberFieldEditor, System.Design", "System.Drawing.Design.UITypeEditor,System.Drawing")]
    [DefaultValue("")]
    public string ValueMember
    {
      get
      {
        return DataGridComboBox.ValueMember;
      }
      set
      {
        DataGridComboBox.ValueMember = value;
      }
    }
    #endregion

    #region Private/Protected Methods
    /// <summary>
    /// Focus goes back to the grid before hiding, but only if the combo box holds it and the grid
    /// can take it.
    /// </summary>
    protected virtual void HideEditBox()
    {
      if (DataGridComboBox.Focused && DataGridTableStyle != null && DataGridTableStyle.DataGrid != null &&
        DataGridTableStyle.DataGrid.CanFocus)
        DataGridTableStyle.DataGrid.Focus();
      DataGridComboBox.Visible = false;
    }

    /// <summary>
    /// Closes a session: drops the scroll subscription and leaves edit mode so the next Edit
    /// records source, column and text again. It then repaints and refreshes _source so bound rows
    /// show the written value. It needs DataGridTableStyle and its DataGrid to be set.
    /// </summary>
    protected virtual void EndEdit()
    {
      DataGridTableStyle.DataGrid.Scroll -= DataGrid_Scroll;
      DataGridComboBox.IsInEditOrNavigateMode = false;
      Invalidate();
      DataGridTableStyle.DataGrid.Invalidate();
      if (_source != null)
      {
        _source.Refresh();
      }
    }

    /// <summary>
    /// Depends on _source and _rowNum from an earlier Edit; null becomes DBNull, which maps to
    /// NullText.
    /// </summary>
    protected virtual string GetDisplayText()
    {
      object value = GetColumnValueAtRow(_source, _rowNum);
      if (value == null)
        value = DBNull.Value;
      return GetDisplayText(value);
    }

    /// <summary>
    /// Example: ValueMember "Id", DisplayMember "Name", value 3. The DataView rows are scanned for
    /// the first whose Id Equals 3, and its Name is returned. Equals matches a boxed int 3 but not
    /// a long 3. With no match, a source that is not a DataView, or any exception, the result stays
    /// NullText. With no ValueMember, the value's own ToString is used.
    /// </summary>
    protected virtual string GetDisplayText(object value)
    {
      string mapping = DataGridComboBox.ValueMember;

      object displayValue = NullText;
      if (value == null || value == DBNull.Value)
      {
        displayValue = NullText;
      }
      else if (mapping.Length > 0)
      {
        try
        {
          CurrencyManager cm = DataGridTableStyle.DataGrid.BindingContext[_comboBox.DataSource] as CurrencyManager;
          DataView dv = cm.List as DataView;

          for (int i = 0; i < dv.Count; i++)
          {
            if (((value == null) && (dv[i][_comboBox.ValueMember] == null)) ||
              value.Equals(dv[i][_comboBox.ValueMember]))
            {
              displayValue = dv[i][_comboBox.DisplayMember];
              break;
            }
          }
        }
        catch
        {
        }
      }
      else
      {
        return value.ToString();
      }
      return displayValue.ToString();
    }

    protected virtual void PaintText(Graphics g, Rectangle bounds, string displayText, bool alignToRight)
    {
      DetectBrushChanges();
      PaintText(g, bounds, displayText, _backBrush, _foreBrush, alignToRight);
    }

    /// <summary>
    /// Left alignment maps to Near, Right to Far and anything else to Center. NoWrap keeps the text
    /// on one line, and the whole cell is filled before the text rectangle shrinks.
    /// </summary>
    protected virtual void PaintText(Graphics g, Rectangle textBounds, string displayText, 
      System.Drawing.Brush backBrush, System.Drawing.Brush foreBrush, bool alignToRight)
    {
      Rectangle rect = textBounds;
      StringFormat format = new StringFormat();
      if (alignToRight)
        format.FormatFlags |= StringFormatFlags.DirectionRightToLeft;
      format.Alignment = Alignment == HorizontalAlignment.Left ? StringAlignment.Near :
        (Alignment == HorizontalAlignment.Right ? StringAlignment.Far :
        StringAlignment.Center);
      format.FormatFlags |= StringFormatFlags.NoWrap;

      g.FillRectangle(backBrush, rect);
      // The text is moved down by twice the height margin (2 pixels), and the height is cut by
      // the same 2 pixels.
      rect.Offset(0, 2 * _heightMargin);
      rect.Height -= 2 * _heightMargin;
      g.DrawString(displayText, DataGridTableStyle.DataGrid.Font,
        foreBrush, rect, format);
      format.Dispose();
    }
    /// <summary>
    /// A new brush is made only when a colour actually differs, so repeated paints with unchanged
    /// colours reuse the same brushes.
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
    #endregion

    #region Overridden Methods
    /// <summary>
    /// Acts only on a writable column whose combo box is shown and in a session. Leaving edit mode
    /// here makes the next Edit start a new session, and ColumnStartedEditing tells the grid the
    /// cell changed.
    /// </summary>
    protected override void EnterNullValue()
    {
      if (!ReadOnly && DataGridComboBox.Visible && DataGridComboBox.IsInEditOrNavigateMode)
      {
        DataGridComboBox.Text = NullText;
        DataGridComboBox.IsInEditOrNavigateMode = false;
        if (!(DataGridTableStyle == null || DataGridTableStyle.DataGrid == null))
          ColumnStartedEditing(this.ComboBox);
      }
    }

    protected override void Abort(int rowNum)
    {
      // The aborted choice is dropped, so no later Edit or Commit uses it.
      _isEditing = false;
      // Nothing is written, because only Commit writes; hiding and EndEdit close the session.
      HideEditBox();
      EndEdit();
    }

    protected override bool Commit(CurrencyManager dataSource, int rowNum)
    {
      // The proposed value is the combo box's SelectedValue and the current value is what the cell
      // stores.
      DataGridCellChangeEventArgs ce = new DataGridCellChangeEventArgs(rowNum, _colNum, DataGridComboBox.SelectedValue, GetColumnValueAtRow(dataSource, rowNum));
      OnCellCommitting(ce);
      if (ce.Cancel)
      {
        // A cancelled commit returns false, so the grid keeps the cell in edit. Nothing is
        // written, the combo box stays as it is, and CellValueChanged is not raised.
        return false;
      }
      DataGridComboBox.Visible = false;

      if (_isEditing)
      {
        _isEditing = false;
        // value has been typed in, need to add this new value into the datagrid
        try
        {
          object value = null;

          try
          {
            if (DataGridComboBox.ValueMember.Length > 0)
            {
              // An exact text match selects that item and yields its value. No match gives index
              // -1, a null SelectedValue, and so DBNull.
              DataGridComboBox.SelectedIndex = DataGridComboBox.FindStringExact(_lastText);
              value = DataGridComboBox.SelectedValue;
            }
          } catch { }

          if (value == null)
            value = DBNull.Value;

          object dgVal = DBNull.Value;
          try
          {
            // Reads the grid's own copy of the cell; any failure leaves DBNull for the comparison.
            dgVal = DataGridTableStyle.DataGrid[rowNum, _colNum];
          } catch{}

          // Object != compares references, so only DBNull against DBNull is skipped; equal boxed
          // numbers are different objects and still written.
          if (value != dgVal)
            SetColumnValueAtRow(dataSource, rowNum, value);
        }
        catch
        {
          return false;
        }

        // force the datagrid back to the row that was just committed to fix bound data problems. 
        if (dataSource.Position != rowNum)
          DataGridTableStyle.DataGrid.CurrentRowIndex = rowNum;

        EndEdit();
      }
      // The same args are reused, so CellValueChanged handlers see the current value equal to the
      // proposed one. With no pending change, Commit only hides the combo box and leaves the
      // session open.
      ce.Cancel = false;
      ce.CurrentValue = ce.ProposedValue;
      OnCellCommitted(ce);
      return true;
    }

    /// <summary>
    /// Writes only when the list is a DataView; for other lists nothing happens. A failing base
    /// write is ignored, and the row count decides what follows.
    /// </summary>
    protected override void SetColumnValueAtRow(CurrencyManager source, int rowNum, object value)
    {
      DataView dv = source.List as DataView;
      if (dv != null)
      {
        int count = source.Count;
        try
        {
          base.SetColumnValueAtRow(source, rowNum, value);
        } catch{}
        if (source.Count < count)
        {
          // (typically) the end row was edited causing a new row to be added (normally this is under the filter or nothing happened)
          // but it was then outside a filter therefore we need to put the row back in the datatable
          DataRowView row = dv.AddNew();
          row.BeginEdit();
          row[this.MappingName] = value;
          row.EndEdit();
          // Example: 5 rows before the write, 4 after it, then AddNew makes 5 again, which is not
          // more than 5, so nothing is deleted. Any row past the old count would be removed.
          if (source.Count > count)
          {
            dv.Delete(count);
          }
          source.Refresh();
        }
        else
        {
          // The value is written only when the stored object is a different reference. A failed
          // write reaches Commit, which returns false.
          if (dv[rowNum][this.MappingName] != value)
          {
            dv[rowNum][this.MappingName] = value;
          }
          // Example: 5 rows before and 6 after, so the row at index 5 is deleted.
          if (source.Count > count)
          {
            dv.Delete(count);
          }
          source.Refresh();
        }
      }
    }

    /// <summary>
    /// Only hides the combo box; the session and any pending text remain for Commit or Abort.
    /// </summary>
    protected override void ConcedeFocus()
    {
      HideEditBox();
    }

    /// <summary>
    /// Example for a visible cell at (10,20) sized 100x18: the combo box goes to (12,22) sized
    /// 98x16. A read-only call does not show the combo box, but one already visible is still
    /// reselected below.
    /// </summary>
    protected override void Edit(CurrencyManager source, int rowNum, Rectangle bounds, bool readOnly, string instantText, bool cellIsVisible)
    {
      DataGridCellChangeEventArgs ce = new DataGridCellChangeEventArgs(rowNum, _colNum, GetColumnValueAtRow(source, rowNum));
      OnCellEditing(ce);
      if (ce.Cancel)
        return;

      if (!readOnly && !ReadOnly)
      {
        // A session is recorded once; later Edit calls in the same session only move the combo box
        // and reselect.
        if (!DataGridComboBox.IsInEditOrNavigateMode)
        {
          DataGridComboBox.IsInEditOrNavigateMode = true;
          _source = source;
          _colNum = DataGridTableStyle.GridColumnStyles.IndexOf(this);
          _oldText = GetDisplayText();
        }
        if (cellIsVisible)
        {
          bounds.Offset(_widthMargin, 2 * _heightMargin);
          bounds.Width -= _widthMargin;
          bounds.Height -= 2 * _heightMargin;
          DataGridComboBox.Bounds = bounds;
          DataGridComboBox.BringToFront();
          DataGridComboBox.Visible = true;
          DataGridComboBox.Focus();
          // This subscription is matched by the unsubscribe in EndEdit, and removed first so that
          // repeated Edit calls hold only one. It hides the combo box while the grid scrolls.
          DataGridTableStyle.DataGrid.Scroll -= DataGrid_Scroll;
          DataGridTableStyle.DataGrid.Scroll += DataGrid_Scroll;
        }
      }
      if (DataGridComboBox.Visible)
      {
        _rowNum = rowNum;
        // While a change is pending, returning to the cell shows the typed text rather than the
        // stored value.
        string text = (_isEditing ? _lastText : GetDisplayText());
        try
        {
          // FindStringExact returns -1 when nothing matches, which clears the selection; an
          // exception clears it as well.
          DataGridComboBox.SelectedIndex =  DataGridComboBox.FindStringExact(text);
        } catch {
          DataGridComboBox.SelectedIndex = -1;
        }
        DataGridTableStyle.DataGrid.Invalidate();
      }
    }

    /// <summary>
    /// Example: a FontHeight of 13 gives 13 + 1 + 3 = 17 pixels.
    /// </summary>
    protected override int GetMinimumHeight()
    {
      return FontHeight + _heightMargin + 3;
    }

    /// <summary>
    /// Counts lines by searching for NewLine from index + 1. "abc" counts 1, and "A\r\nB" finds the
    /// break at 1 and then nothing, counting 2. An empty string counts 0, leaving only the margin.
    /// </summary>
    protected override int GetPreferredHeight(Graphics g, object value)
    {
      int index = 0;
      int count = 0;
      try
      {
        string text = GetDisplayText(value);
        while (index != -1 && index < text.Length)
        {
          index = text.IndexOf(System.Environment.NewLine, index + 1);
          count++;
        }
      }
      catch
      {
      }

      return FontHeight * count + _heightMargin;
    }

    protected override Size GetPreferredSize(Graphics g, object value)
    {
      // Example: text measuring 50.3 by 13.2 rounds up to 51 by 14, and then becomes 56 by 15 with
      // solid grid lines.
      Size retValue = Size.Ceiling(g.MeasureString(GetDisplayText(value), DataGridTableStyle.DataGrid.Font));
      retValue.Width += _widthMargin * 2 +
        (DataGridTableStyle.GridLineStyle == DataGridLineStyle.Solid ? 1 : 0);
      retValue.Height += _heightMargin;
      return retValue;

    }

    protected override void Paint(System.Drawing.Graphics g, System.Drawing.Rectangle bounds, System.Windows.Forms.CurrencyManager source, int rowNum)
    {
      // Paints left-to-right with the table style's brushes.
      Paint(g, bounds, source, rowNum, false);
    }

    /// <summary>
    /// Uses PaintText with the table style's colours and raises no CellPainting.
    /// </summary>
    protected override void Paint(Graphics g, Rectangle bounds, CurrencyManager source, int rowNum, bool alignToRight)
    {
      string displayText = GetDisplayText(GetColumnValueAtRow(source, rowNum));
      PaintText(g, bounds, displayText, alignToRight);
    }

    protected override void Paint(Graphics g, Rectangle bounds, CurrencyManager source, int rowNum, System.Drawing.Brush backBrush, System.Drawing.Brush foreBrush, bool alignToRight)
    {
      object value = GetColumnValueAtRow(source, rowNum);
      // A CellPainting handler may supply its own brushes.
      DataGridCellPaintEventArgs e = new DataGridCellPaintEventArgs(rowNum, DataGridTableStyle.GridColumnStyles.IndexOf(this), value);
      OnCellPainting(e);
      if (e.BackBrush != null)
        backBrush = e.BackBrush;
      if (e.ForeBrush != null)
        foreBrush = e.ForeBrush;
      string displayText = GetDisplayText(value);
      PaintText(g, bounds, displayText, backBrush, foreBrush, alignToRight);
      // The args are disposed here only when they ask for it.
      if (e.DisposeByPainter)
        e.Dispose();
    }

    /// <summary>
    /// The combo box is moved from its previous parent into the new grid's controls, so it sits
    /// inside the grid it edits. A null grid only detaches it.
    /// </summary>
    protected override void SetDataGridInColumn(DataGrid value)
    {
      base.SetDataGridInColumn(value);
      if (DataGridComboBox.Parent != null)
        DataGridComboBox.Parent.Controls.Remove(ComboBox);
      if (value != null)
        value.Controls.Add(ComboBox);
      _comboBox.SetDataGrid(value);
    }

    /// <summary>
    /// Never returns null: a read that throws, for example on a bad row, and a null value both come
    /// back as DBNull.
    /// </summary>
    protected override object GetColumnValueAtRow(CurrencyManager source, int rowNum)
    {
      object value = DBNull.Value;
      try
      {
        value = base.GetColumnValueAtRow(source, rowNum);
      }
      catch
      {
      }
      if (value != null)
        return value;
      return DBNull.Value;
    }
    #endregion

    #region Event Handlers
    /// <summary>
    /// Hides the editor while scrolling without ending the session or writing anything.
    /// </summary>
    void DataGrid_Scroll(object sender, EventArgs e)
    {
      HideEditBox();
    }
    /// <summary>
    /// A committed selection counts as a change only during a session, and ColumnStartedEditing
    /// tells the grid the cell is being edited.
    /// </summary>
    void _comboBox_SelectionChangeCommitted(object sender, EventArgs e)
    {
      _lastText = DataGridComboBox.Text;
      if (DataGridComboBox.IsInEditOrNavigateMode)
      {
        this._isEditing = true;
        ColumnStartedEditing(this.ComboBox);
      }
    }

    /// <summary>
    /// Typing with the list closed only updates _lastText; a change is marked only while the
    /// drop-down is open.
    /// </summary>
    void _comboBox_TextChanged(object sender, EventArgs e)
    {
      _lastText = DataGridComboBox.Text;
      if (DataGridComboBox.IsInEditOrNavigateMode && DataGridComboBox.DroppedDown)
      {
        _isEditing = true;
        ColumnStartedEditing(this.ComboBox);
      }
    }
    #endregion
  }
}
