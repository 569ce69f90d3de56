using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Xunit;

namespace Dalsadex.WinForms.Tests
{
    public class DataGridCheckBoxColumnTests
    {
        [Fact]
        public void ToggledCellIsWrittenToTheRow()
        {
            DataGridCheckBoxColumn column = new DataGridCheckBoxColumn();
            column.MappingName = "Flag";
            using (GridForm f = new GridForm(GridForm.NewTable("Flag", typeof(string), "N", "Y"), column))
            {
                object changed = null;
                column.CellValueChanged += (s, e) => changed = e.CurrentValue;
                f.BeginEdit(column, 0);
                DataGridCheckBox box = f.Grid.Controls.OfType<DataGridCheckBox>().Single();
                Assert.False(box.Checked);
                box.Checked = true;
                Assert.True(f.Grid.EndEdit(column, 0, false));
                Assert.Equal("Y", f.Table.Rows[0]["Flag"]);
                Assert.Equal("Y", changed);
            }
        }

        [Fact]
        public void CellPaintingBrushFillsTheCell()
        {
            DataGridCheckBoxColumn column = new DataGridCheckBoxColumn();
            column.MappingName = "Flag";
            using (GridForm f = new GridForm(GridForm.NewTable("Flag", typeof(string), "N", "Y"), column))
            {
                List<string> painted = new List<string>();
                column.CellPainting += (s, e) =>
                {
                    painted.Add(e.Cell.RowNumber + ":" + e.Cell.ColumnNumber + ":" + e.CellValue);
                    e.BackBrush = new SolidBrush(Color.Lime);
                    e.DisposeByPainter = true;
                };
                Assert.Equal(Color.Lime.ToArgb(), f.CellPixel(column, 1).ToArgb());
                Assert.Contains("1:0:Y", painted);
            }
        }
    }
}
