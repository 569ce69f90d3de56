namespace Dalsadex.WinForms
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;
	using System.Data;

	// DataGridTextBoxColumn extended by adding events:
	// - CellPainting
	// - CellEditing (Before): Record the cell's current value into e.
	// - CellValueChanging (During): Record TextBox's value and origin value into e; can cancel the Commit.
	// - CellValueChanged (After): Get result don't have to use PropertyManager
	//									    which synchrnized data.
	// implement methods GetColumnValueAtRow and SetColumnValueAtRow which return 
	// current value of cell and set value of DataView
	public class DataGridTextBoxColumnEx  :DataGridTextBoxColumn
	{
		//One handler delegate for the whole class
		event DataGridCellPaintEventHandler cellPainting;
		public event DataGridCellPaintEventHandler CellPainting 
		{
			add { cellPainting += value; }
			remove { cellPainting -= value; }
		}
		protected virtual void OnCellPainting(DataGridCellPaintEventArgs e)
		{
			if (cellPainting != null)
				cellPainting(this, e);
		}

		// One handler delegate for the whole class
		event DataGridCellChangeEventHandler cellEditing;
		public event DataGridCellChangeEventHandler CellEditing
		{
			add { cellEditing += value; }
			remove { cellEditing -= value; }
		}
		protected virtual void OnCellEditing(DataGridCellChangeEventArgs e)
		{
			if (cellEditing != null)
				cellEditing (this, e);
		}

		event DataGridCellChangeEventHandler cellValueChanging;
		public event DataGridCellChangeEventHandler CellValueChanging 
		{
			add { cellValueChanging += value; }
			remove { cellValueChanging -= value; }
		}
		protected virtual void OnCellCommitting(DataGridCellChangeEventArgs e)
		{
			if (cellValueChanging != null)
				cellValueChanging(this, e);
		}
		event DataGridCellChangeEventHandler cellValueChanged;
		public event DataGridCellChangeEventHandler CellValueChanged
		{
			add { cellValueChanged += value; }
			remove { cellValueChanged -= value; }
		}
		protected virtual void OnCellCommitted(DataGridCellChangeEventArgs e)
		{
			if (cellValueChanged != null)
				cellValueChanged(this, e);
		}

		// before switch to select edit mode
		protected override void Edit(CurrencyManager source,
			int rowNum,	Rectangle bounds, bool readOnly, string instantText, bool cellIsVisible)
		{
			// CellEditing handlers can set Cancel to keep the cell out of edit mode.
			DataGridCellChangeEventArgs e = new DataGridCellChangeEventArgs(
				rowNum,
				this.DataGridTableStyle.GridColumnStyles.IndexOf(this),
				GetColumnValueAtRow(source,rowNum));
			OnCellEditing(e);
			if (!e.Cancel)
				base.Edit(source, rowNum, bounds, readOnly, instantText, cellIsVisible);
		}

		// when cell value subject to Validation.
		protected override bool Commit(CurrencyManager dataSource, int rowNum)
		{
			bool result=false;
			// Both the text box text and the stored value are passed, so handlers see the proposed
			// value next to the value it would replace.
			DataGridCellChangeEventArgs e = new DataGridCellChangeEventArgs(
				rowNum,
				this.DataGridTableStyle.GridColumnStyles.IndexOf(this),
				this.TextBox.Text,
				GetColumnValueAtRow(dataSource,rowNum));
			OnCellCommitting(e);
			// When a CellValueChanging handler sets Cancel, base.Commit never runs, nothing is
			// written back and false is returned, so the grid keeps the cell in edit.
			if (!e.Cancel)
			{
				result = base.Commit(dataSource, rowNum);
				// A value that could not be stored raises no CellValueChanged.
				if (!result) return false;
				// The grid's current row is moved to the committed row whenever the currency
				// manager points at another row.
				if (rowNum != dataSource.Position)
					this.DataGridTableStyle.DataGrid.CurrentRowIndex=rowNum;
				e.Cancel = false;
				// After a successful commit the proposed text becomes the current value, so
				// CellValueChanged handlers read the result from e alone.
				e.CurrentValue = e.ProposedValue;
				OnCellCommitted(e);
			}
			return result;
		}

		// before cell is paint
		protected override void Paint(Graphics g, Rectangle bounds, 
			CurrencyManager source, int rowNum, Brush backBrush, Brush foreBrush, bool alignToRight)
		{
			object currentValue=GetColumnValueAtRow(source,rowNum);
			int columnIndex=this.DataGridTableStyle.GridColumnStyles.IndexOf(this);
			DataGridCellPaintEventArgs e = new DataGridCellPaintEventArgs(
				rowNum, columnIndex, currentValue);
			OnCellPainting(e);
			if (e != null) 
			{
				if (e.BackBrush != null) 
					backBrush = e.BackBrush;
				if (e.ForeBrush != null)
					foreBrush = e.ForeBrush;
			}
			// A handler-supplied font makes this column draw the text itself; without one the base
			// painter is used with the chosen brushes.
			if (e != null && e.TextFont != null)
			{
				g.FillRectangle(backBrush, bounds);
				// cut the text to the number of characters that fit the cell
				int charWidth=Convert.ToInt32(Math.Ceiling(
					g.MeasureString("c", e.TextFont, 20, StringFormat.GenericTypographic).Width));
				string text=e.CellValue.ToString();
				int length=Math.Min(text.Length, bounds.Width/charWidth);
				g.DrawString(text.Substring(0,length), e.TextFont, foreBrush,
					bounds.X, bounds.Y+2);
			}
			else
			{
				base.Paint (g, bounds, source, rowNum, backBrush, foreBrush, alignToRight);
			}
			// Args are disposed here only when the handler asked for it through DisposeByPainter.
			if (e != null && e.DisposeByPainter ) e.Dispose();
		}

		// read value from Cell
		protected override object GetColumnValueAtRow(CurrencyManager source, int rowNum)
		{
			// Any failure to read, and a null result, both come back as DBNull, so callers never
			// get null or an exception from this method.
			object result=System.DBNull.Value ;
			try 
			{
				result= base.GetColumnValueAtRow(source,rowNum);
			}
			catch{}
			if (result != null)
				return result;
			else 
				return System.DBNull.Value ;
		}

		// write value to Cell.
		protected override void SetColumnValueAtRow(CurrencyManager source, int rowNum, object value)
		{
			// Writing happens only for DataView sources; for any other list the value is silently
			// dropped.
			DataView data = source.List as DataView;
			if (data != null)
			{
				// current count
				int counter = source.Count;
				// set value
				try {base.SetColumnValueAtRow(source,rowNum,value);}
				catch{}
				// if count  has reduce  it mean the new process has fail
				if (source.Count<counter)
				{
					// add new one
					DataRowView r=data.AddNew();
					r.BeginEdit();
					r[MappingName]=value;
					r.EndEdit();
					// If adding grew the list past its old count, the row at the old count index
					// is deleted to bring the count back.
					if (source.Count>counter) 
					{
						// delete current row has error
						data.Delete(counter);
					}
					source.Refresh();
				}
				else
				{
					// A failure of this write reaches Commit, which then reports the cell as not
					// committed.
					// if set value is ok but not send to the row
					// This compares references, so a boxed value equal to the stored one is
					// still written again.
					if (data[rowNum][MappingName]!=value)
					{
						// send them
						data[rowNum][MappingName]=value;
					}
					// if unwanted add new occur
					if (source.Count > counter) 
					{
						// delete it
						data.Delete(counter);
					}
					source.Refresh();
				}
			}
		}
		[
		DescriptionAttribute("Specifies the maximum number of characters that can be entered into the control."),
		DefaultValue(0),
		Category("TextBox")
		]
		public int MaxLength 
		{
			get{return this.TextBox.MaxLength;}
			set{this.TextBox.MaxLength=value;}
		}
		[
		DefaultValue(CharacterCasing.Normal), 
		Category("TextBox")
		]
		public CharacterCasing CharacterCasing 
		{
			get{return this.TextBox.CharacterCasing;}
			set{this.TextBox.CharacterCasing=value;}
		}
		[
		DescriptionAttribute("Gets or sets the shortcut menu associated with the control."),
		DefaultValue((ContextMenu)null),
		Category("TextBox")
		]
		public ContextMenu ContextMenu 
		{
			get {return this.TextBox.ContextMenu;}
			set{this.TextBox.ContextMenu=value;}
		}
		[
		DescriptionAttribute("The foreground color used to display text on the control"),
		Category("TextBox")]
		public Color ForeColor 
		{
			get{return this.TextBox.ForeColor;}
			set{this.TextBox.ForeColor=value;}
		}

		[
		DescriptionAttribute("The background color used to display the face of the control"),
		Category("TextBox")]
		public Color BackColor
		{
			get{return this.TextBox.BackColor;}
			set{this.TextBox.BackColor=value;}
		}
	}
}
