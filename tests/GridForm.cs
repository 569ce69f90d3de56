using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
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

        /// <summary>
        /// A CellPainting handler that notes each cell painted as row:column:value and paints its
        /// background lime with a brush of its own.
        /// </summary>
        public static DataGridCellPaintEventHandler PaintLime(List<string> painted)
        {
            return (s, e) =>
            {
                painted.Add(e.Cell.RowNumber + ":" + e.Cell.ColumnNumber + ":" + e.CellValue);
                e.BackBrush = new SolidBrush(Color.Lime);
                e.DisposeByPainter = true;
            };
        }

        /// <summary>Draws the grid and reads a pixel near the right edge of a cell.</summary>
        public Color CellPixel(DataGridColumnStyle column, int row)
        {
            Rectangle cell = Grid.GetCellBounds(row, Grid.TableStyles[0].GridColumnStyles.IndexOf(column));
            using (Bitmap bitmap = new Bitmap(Grid.Width, Grid.Height))
            {
                Grid.DrawToBitmap(bitmap, new Rectangle(Point.Empty, Grid.Size));
                return bitmap.GetPixel(cell.Right - 4, cell.Y + cell.Height / 2);
            }
        }

        public void Dispose()
        {
            Form.Dispose();
        }
    }

    /// <summary>What a user does, sent to the test's X server with xdotool.</summary>
    internal static class User
    {
        public static void Xdotool(string arguments)
        {
            using (Process p = Process.Start(new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false }))
                p.WaitForExit();
        }

        /// <summary>
        /// Puts the pointer in a corner of the form, so that keys reach it, runs the xdotool
        /// command, puts the pointer back there, off any cell, and lets the form handle it all in
        /// the application's message loop for a moment (DoEvents skips the key preprocessing).
        /// </summary>
        public static void Do(Form form, string command)
        {
            Point p = form.PointToScreen(new Point(form.ClientSize.Width - 5, form.ClientSize.Height - 5));
            string corner = "mousemove " + p.X + " " + p.Y;
            Xdotool(corner + " " + command);
            Xdotool(corner);
            ApplicationContext loop = new ApplicationContext();
            using (Timer timer = new Timer())
            {
                timer.Interval = 200;
                timer.Tick += (s, e) => loop.ExitThread();
                timer.Start();
                Application.Run(loop);
            }
        }
    }
}
