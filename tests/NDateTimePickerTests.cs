/*
 * xUnit tests for NDateTimePicker's object-valued BindingValue, which binds the picker to a date
 * column that may be empty. They bind it to a DataTable and set BindingValue to dates, strings and
 * empty values. They then check Value, the written row, how often BindingValueChanged is raised,
 * handling of unparseable text, MinDate changes and the context menu items.
 */
using System;
using System.Data;
using System.Windows.Forms;
using Xunit;

namespace Dalsadex.WinForms.Tests
{
    public class NDateTimePickerTests
    {
        [Fact]
        public void BoundDateShowsAndPickedDateGoesBack()
        {
            // Row 0 holds 17 May 2020 and row 1 holds DBNull.
            DataTable table = GridForm.NewTable("When", typeof(DateTime), new DateTime(2020, 5, 17), DBNull.Value);
            NDateTimePicker picker = new NDateTimePicker();
            using (Form form = new Form())
            {
                form.Controls.Add(picker);
                // The binding formats values, and OnPropertyChanged writes each change to the row
                // at once, without waiting for focus to leave.
                picker.DataBindings.Add("BindingValue", table, "When", true, DataSourceUpdateMode.OnPropertyChanged);
                form.Show();
                // Comparing Date ignores any time of day.
                Assert.Equal(new DateTime(2020, 5, 17), picker.Value.Date);

                picker.Value = new DateTime(2021, 1, 2);
                Assert.Equal(new DateTime(2021, 1, 2), table.Rows[0]["When"]);

                form.BindingContext[table].Position = 1;
                // Moving to row 1, whose value is DBNull, must put the picker at MinDate.
                Assert.Equal(picker.MinDate, picker.Value);
            }
        }

        [Fact]
        public void MinDateStandsForNoDate()
        {
            NDateTimePicker picker = new NDateTimePicker();
            foreach (object none in new object[] { null, DBNull.Value, "" })
            {
                // Value is reset to Today on each pass so the empty value always changes a real
                // date.
                picker.Value = DateTime.Today;
                picker.BindingValue = none;
                Assert.Equal(picker.MinDate, picker.Value);
                Assert.Equal(DBNull.Value, picker.BindingValue);
            }
            picker.MinValueIsDBNull = false;
            // With MinValueIsDBNull off, BindingValue at MinDate returns the picker's Text instead
            // of DBNull.
            Assert.Equal(picker.Text, picker.BindingValue);
        }

        [Fact]
        public void ParsedStringRaisesBindingValueChangedOnce()
        {
            NDateTimePicker picker = new NDateTimePicker();
            int raised = 0;
            picker.BindingValueChanged += (s, e) => raised++;
            picker.BindingValue = "2021-01-02";
            Assert.Equal(new DateTime(2021, 1, 2), picker.Value);
            Assert.Equal(1, raised);
            // Setting the same string again parses to the same date and must not raise the event a
            // second time.
            picker.BindingValue = "2021-01-02";
            Assert.Equal(1, raised);
        }

        [Fact]
        public void UnparseableTextIsIgnoredOrThrows()
        {
            NDateTimePicker picker = new NDateTimePicker();
            picker.Value = new DateTime(2021, 1, 2);
            // Unparseable text leaves Value unchanged by default; with InputErrorThrowsException
            // set, it throws ArgumentException instead.
            picker.BindingValue = "no date";
            Assert.Equal(new DateTime(2021, 1, 2), picker.Value);
            picker.InputErrorThrowsException = true;
            Assert.Throws<ArgumentException>(() => picker.BindingValue = "no date");
        }

        [Fact]
        public void DateOutOfRangeIsNotRemembered()
        {
            NDateTimePicker picker = new NDateTimePicker();
            picker.MinDate = new DateTime(2000, 1, 1);
            // 1999 is below this MinDate, so it is refused. After MinDate is lowered, setting the
            // same date must still take effect, so the refused value can't have been kept as the
            // current one.
            picker.BindingValue = new DateTime(1999, 5, 5);
            picker.MinDate = new DateTime(1990, 1, 1);
            picker.BindingValue = new DateTime(1999, 5, 5);
            Assert.Equal(new DateTime(1999, 5, 5), picker.Value);
        }

        [Fact]
        public void ContextMenuSetsMinDateAndToday()
        {
            NDateTimePicker picker = new NDateTimePicker();
            // Menu item 0 sets the picker to MinDate and item 1 sets it to today.
            picker.ContextMenu.MenuItems[0].PerformClick();
            Assert.Equal(picker.MinDate, picker.Value);
            picker.ContextMenu.MenuItems[1].PerformClick();
            Assert.Equal(DateTime.Today, picker.Value);
        }
    }
}
