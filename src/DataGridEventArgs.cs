/*
 * Carries the data for the column's events. Change args hold a cell, a proposed and a current
 * value and a Cancel flag that the raiser reads back after handlers run; null values are stored as
 * DBNull.Value so handlers can compare them uniformly. Paint args hold the cell value and optional
 * brushes and font that a handler can supply, plus a flag asking the painter to dispose them.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace Dalsadex.WinForms
{
	public class DataGridCellChangeEventArgs : System.EventArgs
	{
			DataGridCell _cell;
			object _currentValue;
			object _proposedValue;
			bool _cancel;
			/// <summary>
			/// The current value is passed as null and stored as DBNull.Value.
			/// </summary>
			public DataGridCellChangeEventArgs(int row, int col, object proposedValue) : this(new DataGridCell(row, col), proposedValue, null)
			{
			}
			public DataGridCellChangeEventArgs(int row, int col, object proposedValue, object currentValue): this(new DataGridCell(row, col), proposedValue, currentValue)
			{
			}
			public DataGridCellChangeEventArgs(DataGridCell cell, object proposedValue, object currentValue)
			{
				_cell = cell;
				this.CurrentValue = currentValue;
				this.ProposedValue = proposedValue;
				_cancel = false;
			}
			public DataGridCell Cell
			{
				set{_cell = value;}
				get{return _cell;}
			}
			public object CurrentValue
			{
				set 
				{
					// Null becomes DBNull.Value, matching what GetColumnValueAtRow returns for
					// empty cells.
					if (value == null)
						value = DBNull.Value;
					_currentValue = value;
				}
				get{return _currentValue;}
			}

			public object ProposedValue
			{
				set 
				{
					if (value == null)
						value = DBNull.Value;
					_proposedValue = value;
				}
				get{return _proposedValue;}
			}
			public bool Cancel
			{
				set{_cancel = value;}
				get{return _cancel;}
			}

	}
	public class DataGridCellPaintEventArgs : System.EventArgs, IDisposable
	{
		DataGridCell _cell;
		object _cellValue;
        Font _textFont;
        Brush _backBrush;
        Brush _foreBrush;
		bool _disposeByPainter;

		public DataGridCellPaintEventArgs(int row, int col, object cellValue): this(new DataGridCell(row, col), cellValue)
		{
		}
		public DataGridCellPaintEventArgs(DataGridCell cell, object cellValue)
		{
			_cell = cell;
			_cellValue = cellValue;
            _textFont = null;
            // Null brushes mean the painter keeps its own.
            _backBrush = null;
            _foreBrush = null;
			_disposeByPainter = false;
		}
		public DataGridCell Cell
		{
			set{_cell = value;}
			get{return _cell;}
		}
		public object CellValue
		{
			set{_cellValue = value;}
			get{return _cellValue;}
		}
		public Font TextFont
		{
            set { _textFont = value; }
            get{return _textFont;}
		}
		public Brush ForeBrush
		{
            set { _foreBrush = value; }
            get{return _foreBrush;}
		}
		public Brush BackBrush
		{
            set { _backBrush = value; }
            get{return _backBrush;}
		}
		/// <summary>
		/// When true, the column calls Dispose after drawing the cell, which releases any supplied
		/// brushes and font.
		/// </summary>
		public bool DisposeByPainter
		{
			set {_disposeByPainter = value; }
			get {return _disposeByPainter; }
		}
		/// <summary>
		/// Each supplied object is disposed with errors ignored and then cleared, so a second call
		/// does nothing.
		/// </summary>
		public void Dispose()
		{
			lock(this)
			{
                if (_textFont != null)
				    try{ _textFont.Dispose();}catch{}
                _textFont = null;

                if (_backBrush != null)
					try{ _backBrush.Dispose();}catch{}
                _backBrush = null;

				if (_foreBrush != null)
					try{ _foreBrush.Dispose();}catch{}
                _foreBrush = null;
			}
		}
	}
}
