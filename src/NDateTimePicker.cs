/*
 * Extends DateTimePicker with BindingValue, a bindable value that maps the earliest allowed date
 * to DBNull and accepts a DateTime, a date string, null or an empty string. Every change of Value
 * goes through OnValueChanged into the BindingValue setter. The setter compares the new date with
 * _oldValue and raises BindingValueChanged only when they differ. A context menu sets Value to
 * MinDate or to today.
 */
namespace Dalsadex.WinForms
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;
	using System.Drawing.Design;
	[
	DefaultProperty("BindingValue"),
	DefaultEvent("BindingValueChanged"),
	ToolboxBitmap(typeof(DateTimePicker))
	]
	public class NDateTimePicker : System.Windows.Forms.DateTimePicker
	{
		ContextMenu contextMenu;
		MenuItem minValueMenuItem;
		MenuItem todayMenuItem;
		DateTime _oldValue =DateTime.MinValue;
		bool _inputErrorThrowsException=false;
		bool _minValueIsDBNull=true;

		public NDateTimePicker()
		{
			contextMenu=new ContextMenu();
			minValueMenuItem=new MenuItem();
			todayMenuItem=new MenuItem();
			minValueMenuItem.Text="MinValue";
			minValueMenuItem.Click +=new EventHandler(minValueMenuItem_Click);
			todayMenuItem.Text="Today";
			todayMenuItem.Click +=new EventHandler(todayMenuItem_Click);
			contextMenu.MenuItems.Add(minValueMenuItem);
			contextMenu.MenuItems.Add(todayMenuItem);
			this.ContextMenu=contextMenu;
		}
		[
		DefaultValue(false),
		Description("True to throw exception when cannot convert text to DateTime."),
		Category("Behavior")
		]
		public bool InputErrorThrowsException
		{
			get{return _inputErrorThrowsException;}
			set{_inputErrorThrowsException=value;}
		}
		[
		Description("Min Date result in DBNull for BindingValue."),
		Category("Behavior"),
		DefaultValue(true)
		]
		public bool MinValueIsDBNull
		{
			get{return _minValueIsDBNull;}
			set{_minValueIsDBNull=value;}
		}
		[Bindable(true)]
		public virtual Object BindingValue 
		{
			get
			{
				// On any other date, or with MinValueIsDBNull off, the getter returns Text, the
				// displayed string, so a bound source gets formatted text that the setter reads
				// back through DateTime.Parse.
				if (_minValueIsDBNull)
				{
					if (Value.Equals(this.MinDate)) return DBNull.Value; 
				}
				return Text;
			}
			set
			{
				// Null or empty input moves Value to MinDate; the resulting OnValueChanged
				// re-enters this setter with that date, which is where BindingValueChanged is
				// raised, if at all.
				if (value==null || value.ToString().Length==0)
				{
					Value=MinDate;
					return;
				}
				DateTime oldDate=_oldValue;
				try
				{
					DateTime d=oldDate;
					if (typeof(DateTime)==value.GetType()) 
					{
						d=(DateTime)value;
					}
					else
					{
						d=DateTime.Parse(value.ToString());
					}
					if (!oldDate.Equals(d))
					{
						// _oldValue is stored before Value is assigned, so the OnValueChanged that
						// the assignment triggers re-enters this setter with an equal date and
						// raises no second event.
						_oldValue=d;
						if (!Value.Equals(d))
							Value=d;
						OnBindingValueChanged(EventArgs.Empty);
					}
					
				}
				catch (Exception exp)
				{
					// The last bound date is put back, so a date that did not take, such as one
					// outside MinDate and MaxDate, is tried again when it is set next.
					_oldValue=oldDate;
					if (InputErrorThrowsException) throw new ArgumentException("Error converting Text '"+value.ToString()+"' to DateTime.","Text",exp);	
				}

			}
		}

	
		event EventHandler bindingValueChanged;
		public event EventHandler BindingValueChanged 
		{
			add { bindingValueChanged += value; }
			remove { bindingValueChanged -= value; }
		}
		protected virtual void OnBindingValueChanged (EventArgs e)
		{
			if (bindingValueChanged != null)
				bindingValueChanged(this, e);
		}
		protected override void OnValueChanged(EventArgs eventargs)
		{
			BindingValue = Value;
			base.OnValueChanged (eventargs);
		}
		private void minValueMenuItem_Click(object sender, EventArgs e)
		{
			Value=MinDate;
		}

		private void todayMenuItem_Click(object sender, EventArgs e)
		{
			Value=DateTime.Today;
		}
	}
}
