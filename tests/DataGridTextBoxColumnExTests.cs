/*
 * xUnit tests for DataGridTextBoxColumnEx on a string column holding Ann and Bob. Each test types
 * over a cell as a user through xdotool and ends the edit. They check the row and the values that
 * CellValueChanging and CellValueChanged carry. They also check that the row is left as it was
 * when either event is cancelled or when the typed text can't be stored in the column's type.
 */
using System;
using System.Windows.Forms;
using Xunit;

namespace Dalsadex.WinForms.Tests
{
    public class DataGridTextBoxColumnExTests
    {
        private static GridForm NewGrid(DataGridTextBoxColumnEx column)
        {
            column.MappingName = "Name";
            return new GridForm(GridForm.NewTable("Name", typeof(string), "Ann", "Bob"), column);
        }

        /// <summary>Enters row 0, types Zed over the text as a user and ends the edit.</summary>
        private static void TypeZed(GridForm f, DataGridTextBoxColumnEx column)
        {
            f.BeginEdit(column, 0);
            // Ctrl+A selects the existing text, so Zed replaces Ann instead of being added to it.
            User.Do(f.Form, "key ctrl+a type Zed");
            Assert.True(f.Grid.EndEdit(column, 0, false));
        }

        [Fact]
        public void TypedTextIsWrittenToTheRow()
        {
            DataGridTextBoxColumnEx column = new DataGridTextBoxColumnEx();
            using (GridForm f = NewGrid(column))
            {
                object proposed = null, stored = null, changed = null;
                // While the commit is pending, ProposedValue is the typed text and CurrentValue is
                // still the stored Ann.
                column.CellValueChanging += (s, e) => { proposed = e.ProposedValue; stored = e.CurrentValue; };
                column.CellValueChanged += (s, e) => changed = e.CurrentValue;
                TypeZed(f, column);
                Assert.Equal("Zed", f.Table.Rows[0]["Name"]);
                Assert.Equal("Zed", proposed);
                Assert.Equal("Ann", stored);
                Assert.Equal("Zed", changed);
            }
        }

        [Fact]
        public void CancelledEditingKeepsTheCellOutOfEdit()
        {
            DataGridTextBoxColumnEx column = new DataGridTextBoxColumnEx();
            using (GridForm f = NewGrid(column))
            {
                column.CellEditing += (s, e) => e.Cancel = true;
                // The cell is set and the grid's BeginEdit is called directly, because
                // GridForm.BeginEdit would assert that the edit began.
                f.Grid.CurrentCell = new DataGridCell(1, 0);
                f.Grid.BeginEdit(column, 1);
                // A cancelled CellEditing must leave the hosted text box hidden.
                Assert.False(column.TextBox.Visible);
            }
        }

        [Fact]
        public void CancelledCommitLeavesTheRow()
        {
            DataGridTextBoxColumnEx column = new DataGridTextBoxColumnEx();
            using (GridForm f = NewGrid(column))
            {
                column.CellValueChanging += (s, e) => e.Cancel = true;
                TypeZed(f, column);
                Assert.Equal("Ann", f.Table.Rows[0]["Name"]);
            }
        }

        [Fact]
        public void TextThatCannotBeStoredRaisesNoCellValueChanged()
        {
            DataGridTextBoxColumnEx column = new DataGridTextBoxColumnEx();
            column.MappingName = "Version";
            // The column holds Version values; the test expects the typed 2.0 not to be stored, so
            // the row keeps 1.0 and CellValueChanged is not raised.
            using (GridForm f = new GridForm(GridForm.NewTable("Version", typeof(Version), new Version(1, 0)), column))
            {
                bool changed = false;
                column.CellValueChanged += (s, e) => changed = true;
                f.BeginEdit(column, 0);
                User.Do(f.Form, "key ctrl+a type 2.0");
                f.Grid.EndEdit(column, 0, false);
                Assert.False(changed);
                Assert.Equal(new Version(1, 0), f.Table.Rows[0]["Version"]);
            }
        }
    }
}
