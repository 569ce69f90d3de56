/*
 * xUnit tests for the NDataGrid family. One test uses reflection to read the item types that the
 * designer's collection editors offer for the grid's and table style's style collections. The
 * other feeds mouse moves to a grid and checks whether row selection follows the pointer when
 * Control is held.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Dalsadex.WinForms.Tests
{
    public class NDataGridTests
    {
        /// <summary>Hands the grid a mouse move as Windows sends it, with Clicks 0.</summary>
        private class MovedGrid : NDataGrid
        {
            public void MoveOverRow(int row)
            {
                Rectangle cell = GetCellBounds(row, 0);
                // The arguments are no button, 0 clicks, the cell's centre, and a wheel delta of
                // 0.
                OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, cell.X + cell.Width / 2, cell.Y + cell.Height / 2, 0));
            }
        }

        /// <summary>
        /// The item types that the designer's editor of a property offers to add (the editor's
        /// protected CreateNewItemTypes, which the designer calls).
        /// </summary>
        private static Type[] OfferedTypes(object component, string property)
        {
            object editor = TypeDescriptor.GetProperties(component)[property].GetEditor(typeof(UITypeEditor));
            // CreateNewItemTypes is a non-public instance method taking no arguments and returning
            // Type[].
            return (Type[])editor.GetType().GetMethod("CreateNewItemTypes", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(editor, null);
        }

        [Fact]
        public void DesignerEditorsOfferTheLibrarysStyles()
        {
            // The comparison depends on order: text, then check box, then combo box.
            Assert.Equal(new[] { typeof(DataGridTextBoxColumnEx), typeof(DataGridCheckBoxColumn), typeof(DataGridComboBoxColumn) },
                OfferedTypes(new NDataGridTableStyle(), "GridColumnStyles"));
            Assert.Equal(new[] { typeof(NDataGridTableStyle) }, OfferedTypes(new NDataGrid(), "TableStyles"));
        }

        [Fact]
        public void MouseMoveWithAutoSelectKeyHeldSelectsTheRow()
        {
            MovedGrid grid = new MovedGrid();
            DataGridTextBoxColumnEx column = new DataGridTextBoxColumnEx();
            column.MappingName = "Name";
            using (new GridForm(grid, GridForm.NewTable("Name", typeof(string), "a", "b", "c"), column))
            {
                grid.Select(0);
                grid.MoveOverRow(1);
                // Without the key held, moving over row 1 must not select it.
                Assert.False(grid.IsSelected(1));

                // Control is held down at the X server for the move, and finally releases it even
                // if the move throws, so later tests are not left with Control down.
                User.Xdotool("keydown Control_L");
                try
                {
                    grid.MoveOverRow(2);
                }
                finally
                {
                    User.Xdotool("keyup Control_L");
                }
                Assert.True(grid.IsSelected(2));
                // Row 2 is selected and row 0 is deselected, so the selection moved rather than
                // grew.
                Assert.False(grid.IsSelected(0));
            }
        }
    }
}
