using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace Dalsadex.WinForms.Tests
{
    /// <summary>
    /// A shown form holding a grid bound to a table through an NDataGridTableStyle, as an
    /// application sets it up.
    /// </summary>
    internal sealed class GridForm : IDisposable
    {
        public readonly Form Form = new Form();
        public readonly NDataGrid Grid;
        public readonly DataTable Table;

        public GridForm(NDataGrid grid, DataTable table, params DataGridColumnStyle[] columns)
        {
            Grid = grid;
            Table = table;
            Form.StartPosition = FormStartPosition.Manual;
            Form.Bounds = new Rectangle(0, 0, 400, 300);
            grid.Dock = DockStyle.Fill;
            NDataGridTableStyle style = new NDataGridTableStyle();
            style.MappingName = table.TableName;
            foreach (DataGridColumnStyle column in columns)
                style.GridColumnStyles.Add(column);
            grid.TableStyles.Add(style);
            Form.Controls.Add(grid);
            grid.DataSource = table;
            Form.Show();
            Application.DoEvents();
        }

        public GridForm(DataTable table, params DataGridColumnStyle[] columns)
            : this(new NDataGrid(), table, columns)
        {
        }

        public static DataTable NewTable(string column, Type type, params object[] values)
        {
            DataTable table = new DataTable("Items");
            table.Columns.Add(column, type);
            foreach (object value in values)
                table.Rows.Add(value);
            return table;
        }

        /// <summary>Puts a cell into edit through the grid's own API.</summary>
        public void BeginEdit(DataGridColumnStyle column, int row)
        {
            Grid.CurrentCell = new DataGridCell(row, Grid.TableStyles[0].GridColumnStyles.IndexOf(column));
            Assert.True(Grid.BeginEdit(column, row));
        }

        public void Dispose()
        {
            Form.Dispose();
        }
    }
}
