/*
 * Delegates for the cell change and cell paint events of grid columns.
 */
namespace Dalsadex.WinForms
{
	public delegate void DataGridCellChangeEventHandler(object sender, DataGridCellChangeEventArgs e);
	public delegate void DataGridCellPaintEventHandler(object sender, DataGridCellPaintEventArgs e);
}
