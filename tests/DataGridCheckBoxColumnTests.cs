/*
 * xUnit tests drive a DataGridCheckBoxColumn inside a shown GridForm whose one string column Flag
 * holds N, Y, "" and DBNull in rows 0 to 3. Each test puts a cell into edit, sets or reads the
 * hosted DataGridCheckBox, and ends the edit by committing or aborting. It then checks the row
 * value, the events raised, or the pixels painted. Together the tests pin down the value-to-state
 * mapping, both cancel events, clicks on a read-only column, and CellPainting brushes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Dalsadex.WinForms.Tests
{
    public class DataGridCheckBoxColumnTests
    {
        private static GridForm NewGrid(DataGridCheckBoxColumn column)
        {
            column.MappingName = "Flag";
            return new GridForm(GridForm.NewTable("Flag", typeof(string), "N", "Y", "", DBNull.Value), column);
        }

        private static DataGridCheckBox Box(GridForm f)
        {
            // Single throws unless the grid hosts exactly one check box control.
            return f.Grid.Controls.OfType<DataGridCheckBox>().Single();
        }

        /// <summary>Enters row 0 (N), checks the hosted box and ends the edit.</summary>
        private static void CheckRow0(GridForm f, DataGridCheckBoxColumn column)
        {
            f.BeginEdit(column, 0);
            Box(f).Checked = true;
            // Passing false for abort commits the edit; the assertion requires the grid to accept
            // the commit.
            Assert.True(f.Grid.EndEdit(column, 0, false));
        }

        [Fact]
        public void ToggledCellIsWrittenToTheRow()
        {
            DataGridCheckBoxColumn column = new DataGridCheckBoxColumn();
            using (GridForm f = NewGrid(column))
            {
                object changed = null;
                column.CellValueChanged += (s, e) => changed = e.CurrentValue;
                CheckRow0(f, column);
                Assert.Equal("Y", f.Table.Rows[0]["Flag"]);
                // CellValueChanged's CurrentValue is the newly stored value, not the old N.
                Assert.Equal("Y", changed);
            }
        }

        [Fact]
        public void CellsShowTheStateOfTheirValue()
        {
            DataGridCheckBoxColumn column = new DataGridCheckBoxColumn();
            using (GridForm f = NewGrid(column))
            {
                // Both "" and DBNull show as indeterminate, because neither equals Y or N.
                CheckState[] expected = { CheckState.Unchecked, CheckState.Checked, CheckState.Indeterminate, CheckState.Indeterminate };
                for (int row = 0; row < expected.Length; row++)
                {
                    f.BeginEdit(column, row);
                    Assert.Equal(expected[row], Box(f).CheckState);
                    // The edit is aborted so that nothing is written as the loop moves on.
                    f.Grid.EndEdit(column, row, true);
                }
            }
        }

        [Fact]
        public void CancelledEditOrCommitLeavesTheRow()
        {
            // One handler cancels CellEditing on the first pass and CellValueChanging on the
            // second; either way, row 0 must keep N.
            DataGridCellChangeEventHandler cancel = (s, e) => e.Cancel = true;
            for (int i = 0; i < 2; i++)
            {
                // A new column on each pass keeps the first pass's handler off the second.
                DataGridCheckBoxColumn column = new DataGridCheckBoxColumn();
                if (i == 0)
                    column.CellEditing += cancel;
                else
                    column.CellValueChanging += cancel;
                using (GridForm f = NewGrid(column))
                {
                    CheckRow0(f, column);
                    Assert.Equal("N", f.Table.Rows[0]["Flag"]);
                }
            }
        }

        [Fact]
        public void AbortedToggleIsNotPainted()
        {
            DataGridCheckBoxColumn column = new DataGridCheckBoxColumn();
            using (GridForm f = NewGrid(column))
            {
                List<string> painted = new List<string>();
                column.CellPainting += GridForm.PaintLime(painted);
                f.BeginEdit(column, 0);
                Box(f).Checked = true;
                f.Grid.EndEdit(column, 0, true);
                // The list is cleared so that only the paint after the abort is checked.
                painted.Clear();
                f.CellPixel(column, 0);
                // Row 0, column 0 must be painted with its stored N, not with the aborted Y.
                Assert.Contains("0:0:N", painted);
            }
        }

        [Fact]
        public void ReadOnlyColumnDoesNotToggleOnClick()
        {
            DataGridCheckBoxColumn column = new DataGridCheckBoxColumn();
            column.ReadOnly = true;
            using (GridForm f = NewGrid(column))
            {
                Rectangle cell = f.Grid.RectangleToScreen(f.Grid.GetCellBounds(0, 0));
                // This is a real click at the cell's centre sent through xdotool; the column's
                // ReadOnly must stop it toggling.
                User.Do(f.Form, "mousemove " + (cell.X + cell.Width / 2) + " " + (cell.Y + cell.Height / 2) + " click 1");
                // The edit is committed, so any toggle the click made would be written and caught
                // below.
                f.Grid.EndEdit(column, 0, false);
                Assert.Equal("N", f.Table.Rows[0]["Flag"]);
            }
        }

        [Fact]
        public void CheckValueChangedReportsOldAndNewValue()
        {
            DataGridCheckBoxColumn column = new DataGridCheckBoxColumn();
            using (GridForm f = NewGrid(column))
            {
                string reported = null;
                // CurrentValue is the old value and ProposedValue the new one, so checking row 0
                // reports N>Y.
                column.CheckValueChanged += (s, e) => reported = e.CurrentValue + ">" + e.ProposedValue;
                CheckRow0(f, column);
                Assert.Equal("N>Y", reported);
                int row = -1;
                column.CheckValueChanged += (s, e) => row = e.Cell.RowNumber;
                // Entering row 2, whose "" loads as indeterminate into a box left checked, raises
                // the event by itself, and it must carry row 2.
                f.BeginEdit(column, 2);
                Assert.Equal(2, row);
            }
        }

        [Fact]
        public void CellPaintingBrushFillsTheCell()
        {
            DataGridCheckBoxColumn column = new DataGridCheckBoxColumn();
            using (GridForm f = NewGrid(column))
            {
                List<string> painted = new List<string>();
                column.CellPainting += GridForm.PaintLime(painted);
                Assert.Equal(Color.Lime.ToArgb(), f.CellPixel(column, 1).ToArgb());
                // The painting handler sees row 1, column 0 with its stored Y.
                Assert.Contains("1:0:Y", painted);
            }
        }
    }
}
