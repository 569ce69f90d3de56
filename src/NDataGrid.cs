/*
 * Adds row selection to the Windows Forms DataGrid by holding a key while moving or
 * double-clicking the mouse. It also points the designer's table-style and column-style collection
 * editors at this library's own types. NDataGrid's TableStyles editor offers only
 * NDataGridTableStyle. That type's GridColumnStyles editor offers the three column types listed in
 * NDataGridColumnStylesCollection.
 */
namespace Dalsadex.WinForms
{
	using System;
	using System.ComponentModel;
	using System.ComponentModel.Design;
	using System.Drawing;
	using System.Windows.Forms;
	using System.Data;
	using System.Drawing.Design;
	using System.Runtime.InteropServices;
 
	[DefaultEvent("DoubleClick")]
	[ToolboxBitmap(typeof(DataGrid))]
	[DefaultProperty("DataSource")]
	public class NDataGrid : System.Windows.Forms.DataGrid
	{
		Keys _autoSelectKey=Keys.LControlKey;
		#region DLLImport
		[DllImport("user32.dll")]
		private static extern short GetKeyState(int nVirtKey);

		#endregion
		public NDataGrid()
		{
		}
		/// <summary>
		/// Runs after the base mouse handling. When the pointer is over a row, Clicks is not one
		/// (zero on a mouse move, two on a double-click), the row is not yet selected and
		/// AutoSelectKey is held, the selection is replaced by that row alone. GetKeyState sets the
		/// sign bit while the key is down, hence the test for a negative value.
		/// </summary>
		protected virtual void HandleAutoSelect(MouseEventArgs e)
		{
			HitTestInfo hti = this.HitTest(e.X, e.Y);
			if (hti.Row >= 0 
				&& e.Clicks != 1 
				&& !this.IsSelected(hti.Row)
				&&(GetKeyState((int)AutoSelectKey)<0))
			{
				this.ResetSelection();
				this.Select(hti.Row);
			}
		}
		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown (e);
			HandleAutoSelect(e);

		}
		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove (e);
			HandleAutoSelect(e);
		}
		[DefaultValue(Keys.LControlKey),
		Description("Key combination with the mouse to automatic row selection.")]
		public Keys AutoSelectKey 
		{
			get { return _autoSelectKey;}
			set{_autoSelectKey=value;}
		}
		[EditorAttribute(typeof(NDataGridTableStylesCollection),typeof(UITypeEditor))]
		public new GridTableStylesCollection  TableStyles 
		{
			get
			{
				return base.TableStyles;
			}
		}
	}

	public class NDataGridColumnStylesCollection : CollectionEditor
	{
		public NDataGridColumnStylesCollection(Type type) : base(type){}
		protected override Type[] CreateNewItemTypes() 
		{
			Type[] types = new Type[3];
			types[0]=typeof(DataGridTextBoxColumnEx);
			types[1]=typeof(DataGridCheckBoxColumn);
			types[2]=typeof(DataGridComboBoxColumn);
			return types;
		}
	}
	public class NDataGridTableStyle : DataGridTableStyle
	{
		protected override DataGridColumnStyle CreateGridColumn(PropertyDescriptor prop, bool isDefault)
		{
			return base.CreateGridColumn (prop, isDefault);
		}
		[EditorAttribute(typeof(NDataGridColumnStylesCollection),typeof(UITypeEditor))]
		public new GridColumnStylesCollection GridColumnStyles 
		{
			get
			{
				return base.GridColumnStyles;
			}

		}

	}
	public class NDataGridTableStylesCollection : CollectionEditor
	{
		public NDataGridTableStylesCollection(Type type) : base(type){}
		protected override Type[] CreateNewItemTypes() 
		{
			Type[] types = new Type[1];
			types[0]=typeof(NDataGridTableStyle);
			return types;
		}
	}

}
