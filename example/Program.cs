/*
 * Builds one window that wires each of the library's controls to sample data and prints what they
 * report to the console. A People table is shown in an NDataGrid through a table style of three
 * column styles. The first is a text column, the second a check-box column over Y/N strings, and
 * the third a combo column that stores a City Id and shows the matching name from a Cities table.
 * All three columns send CellValueChanged to one handler. Below the grid, a combo box and a date
 * picker are both enlisted in a ReadOnlyGroup, which a check box switches on and off.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace Dalsadex.WinForms.Example
{
    /// <summary>
    /// One form hosting every control of the library; what the controls do is written to the console.
    /// </summary>
    public class MainForm : Form
    {
        public MainForm()
        {
            Text = "Dalsadex.WinForms example";
            ClientSize = new Size(520, 330);

            // Cities is the lookup list for the City column: Id is the value stored in People, and
            // Name is the text shown.
            DataTable cities = new DataTable("Cities");
            cities.Columns.Add("Id", typeof(int));
            cities.Columns.Add("Name", typeof(string));
            cities.Rows.Add(1, "Oslo");
            cities.Rows.Add(2, "Lima");
            cities.Rows.Add(3, "Perth");

            DataTable people = new DataTable("People");
            people.Columns.Add("Name", typeof(string));
            // Active holds the strings Y and N, which the check-box column shows as checked and
            // unchecked.
            people.Columns.Add("Active", typeof(string));
            // City holds an Id from Cities, so 2 is drawn as Lima.
            people.Columns.Add("City", typeof(int));
            people.Rows.Add("Ann", "Y", 1);
            people.Rows.Add("Bob", "N", 2);
            people.Rows.Add("Cleo", "Y", 3);

            DataGridTextBoxColumnEx nameColumn = new DataGridTextBoxColumnEx();
            nameColumn.MappingName = "Name";
            nameColumn.HeaderText = "Name";
            nameColumn.CellValueChanged += Column_CellValueChanged;
            DataGridCheckBoxColumn activeColumn = new DataGridCheckBoxColumn();
            activeColumn.MappingName = "Active";
            activeColumn.HeaderText = "Active";
            activeColumn.CellValueChanged += Column_CellValueChanged;
            DataGridComboBoxColumn cityColumn = new DataGridComboBoxColumn();
            cityColumn.MappingName = "City";
            cityColumn.HeaderText = "City";
            // The row's value is matched against ValueMember and drawn with DisplayMember: a
            // stored 3 finds the Id 3 row and shows Perth, and choosing a name writes its Id back.
            cityColumn.DataSource = cities;
            cityColumn.DisplayMember = "Name";
            cityColumn.ValueMember = "Id";
            cityColumn.CellValueChanged += Column_CellValueChanged;

            NDataGridTableStyle style = new NDataGridTableStyle();
            // A table style is used for the list whose name equals its MappingName, here the
            // People table's TableName.
            style.MappingName = "People";
            style.GridColumnStyles.Add(nameColumn);
            style.GridColumnStyles.Add(activeColumn);
            style.GridColumnStyles.Add(cityColumn);
            NDataGrid grid = new NDataGrid();
            grid.Bounds = new Rectangle(10, 10, 500, 180);
            grid.TableStyles.Add(style);
            grid.DataSource = people;

            NComboBox fruit = new NComboBox();
            fruit.Bounds = new Rectangle(10, 200, 200, 21);
            fruit.Items.AddRange(new object[] { "apple", "apricot", "banana", "cherry" });
            // With this set, typed or pasted text that matches no item is refused.
            fruit.DisableEntryNotInList = true;
            fruit.SelectedIndexChanged += delegate { Console.WriteLine("NComboBox: " + fruit.Text); };

            NDateTimePicker date = new NDateTimePicker();
            date.Bounds = new Rectangle(220, 200, 200, 21);
            date.BindingValueChanged += delegate { Console.WriteLine("NDateTimePicker: " + date.BindingValue); };

            ReadOnlyGroup group = new ReadOnlyGroup();
            // Only the combo box and the date picker are in the group; the grid and the check box
            // are left out.
            group.SetIsInGroup(fruit, true);
            group.SetIsInGroup(date, true);
            group.ReadOnlyChanged += delegate { Console.WriteLine("ReadOnlyGroup: ReadOnly " + group.ReadOnly); };

            CheckBox readOnly = new CheckBox();
            readOnly.Text = "Read-only";
            readOnly.Bounds = new Rectangle(10, 235, 200, 24);
            // Setting group.ReadOnly is what raises ReadOnlyChanged and drives every member.
            readOnly.CheckedChanged += delegate { group.ReadOnly = readOnly.Checked; };

            Controls.AddRange(new Control[] { grid, fruit, date, readOnly });
        }

        /// <summary>
        /// The sender is the column style that raised the event; only column styles subscribe, so
        /// the cast holds. CurrentValue is the value that was stored.
        /// </summary>
        private static void Column_CellValueChanged(object sender, DataGridCellChangeEventArgs e)
        {
            Console.WriteLine(((DataGridColumnStyle)sender).MappingName + " row " + e.Cell.RowNumber + ": " + e.CurrentValue);
        }

        /// <summary>
        /// Windows Forms needs a single-threaded apartment on the UI thread.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            Application.Run(new MainForm());
        }
    }
}
