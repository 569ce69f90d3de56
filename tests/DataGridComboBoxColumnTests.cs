/*
 * xUnit tests for DataGridComboBoxColumn, which stores a lookup Id in the row and shows the
 * matching name. NewColumn points the column at a three-city table with Ids 1, 2 and 3 for Oslo,
 * Lima and Perth. NewGrid binds it to an int column City that holds 1, 2 and DBNull. The tests
 * type into the hosted DataGridComboBox through xdotool and then commit or abort. They check the
 * written values, the cancel and change events, the text drawn for a value, and painting.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using Xunit;

namespace Dalsadex.WinForms.Tests
{
    public class DataGridComboBoxColumnTests
    {
        /// <summary>Shows the text the column draws for a value, which nothing public gives.</summary>
        private class ShownColumn : DataGridComboBoxColumn
        {
            public string Shown(object value)
            {
                // This exposes the protected GetDisplayText so tests can compare the drawn text.
                return GetDisplayText(value);
            }
        }

        private static ShownColumn NewColumn()
        {
            DataTable cities = new DataTable("Cities");
            cities.Columns.Add("Id", typeof(int));
            cities.Columns.Add("Name", typeof(string));
            cities.Rows.Add(1, "Oslo");
            cities.Rows.Add(2, "Lima");
            cities.Rows.Add(3, "Perth");
            ShownColumn column = new ShownColumn();
            column.MappingName = "City";
            column.DataSource = cities;
            column.DisplayMember = "Name";
            column.ValueMember = "Id";
            return column;
        }

        private static GridForm NewGrid(DataGridComboBoxColumn column)
        {
            return new GridForm(GridForm.NewTable("City", typeof(int), 1, 2, DBNull.Value), column);
        }

        /// <summary>Enters row 0 (Oslo), types L as a user, which completes to Lima, and ends the edit.</summary>
        private static void ChooseLima(GridForm f, DataGridComboBoxColumn column)
        {
            f.BeginEdit(column, 0);
            // L completes to Lima, the only city that starts with it.
            User.Do(f.Form, "type L");
            Assert.True(f.Grid.EndEdit(column, 0, false));
        }

        [Fact]
        public void ChosenItemValueIsWrittenToTheRow()
        {
            DataGridComboBoxColumn column = NewColumn();
            using (GridForm f = NewGrid(column))
            {
                object changed = null;
                column.CellValueChanged += (s, e) => changed = e.CurrentValue;
                f.BeginEdit(column, 0);
                Assert.Equal("Oslo", f.Grid.Controls.OfType<DataGridComboBox>().Single().Text);
                ChooseLima(f, column);
                // The row gets 2, Lima's Id, not the text Lima.
                Assert.Equal(2, f.Table.Rows[0]["City"]);
                Assert.Equal(2, changed);
            }
        }

        [Fact]
        public void CancelledCommitLeavesTheRow()
        {
            DataGridComboBoxColumn column = NewColumn();
            using (GridForm f = NewGrid(column))
            {
                column.CellValueChanging += (s, e) => e.Cancel = true;
                ChooseLima(f, column);
                // Cancelling CellValueChanging keeps Oslo's Id 1.
                Assert.Equal(1, f.Table.Rows[0]["City"]);
            }
        }

        [Fact]
        public void AbortedChoiceIsNotWrittenLater()
        {
            DataGridComboBoxColumn column = NewColumn();
            using (GridForm f = NewGrid(column))
            {
                f.BeginEdit(column, 0);
                User.Do(f.Form, "type L");
                // The choice of Lima is aborted; row 2 is then entered and committed without
                // typing, and the pending Lima must reach neither row.
                f.Grid.EndEdit(column, 0, true);
                f.BeginEdit(column, 2);
                f.Grid.EndEdit(column, 2, false);
                Assert.Equal(1, f.Table.Rows[0]["City"]);
                Assert.Equal(DBNull.Value, f.Table.Rows[2]["City"]);
            }
        }

        [Fact]
        public void RejectedValueRaisesNoCellValueChanged()
        {
            DataGridComboBoxColumn column = NewColumn();
            using (GridForm f = NewGrid(column))
            {
                // A read-only DataColumn makes the row refuse the write, so the commit fails; no
                // CellValueChanged may follow, and the stored 1 stays.
                f.Table.Columns["City"].ReadOnly = true;
                bool changed = false;
                column.CellValueChanged += (s, e) => changed = true;
                f.BeginEdit(column, 0);
                User.Do(f.Form, "type L");
                f.Grid.EndEdit(column, 0, false);
                Assert.False(changed);
                Assert.Equal(1, f.Table.Rows[0]["City"]);
            }
        }

        [Fact]
        public void DisplayTextOfNullAndWithoutValueMember()
        {
            ShownColumn column = NewColumn();
            // The column is hosted in a shown grid while its display text is read.
            using (NewGrid(column))
            {
                Assert.Equal("Lima", column.Shown(2));
                Assert.Equal(column.NullText, column.Shown(DBNull.Value));
                // Once ValueMember is cleared, a value is not looked up but shown as its own text,
                // so 2 draws as "2".
                column.ValueMember = "";
                Assert.Equal("2", column.Shown(2));
            }
        }

        [Fact]
        public void CellPaintingBrushFillsTheCell()
        {
            DataGridComboBoxColumn column = NewColumn();
            using (GridForm f = NewGrid(column))
            {
                List<string> painted = new List<string>();
                column.CellPainting += GridForm.PaintLime(painted);
                Assert.Equal(Color.Lime.ToArgb(), f.CellPixel(column, 1).ToArgb());
                // CellPainting receives the stored Id 2, not the shown Lima.
                Assert.Contains("1:0:2", painted);
            }
        }
    }
}
