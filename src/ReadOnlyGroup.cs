/*
 * Lets a set of controls be switched into a read-only look together. The component offers an
 * IsInGroup property to each control, and every control put in the group gets a ControlInfo that
 * listens to the control's VisibleChanged and the group's ReadOnlyChanged. Setting ReadOnly to a
 * new value raises ReadOnlyChanged. Each visible member then either saves its colors, takes
 * ReadOnlyBackColor and ReadOnlyForeColor and gets the Win32 disabled style, or gets its saved
 * colors back and is enabled again.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Dalsadex.WinForms
{
	[
	ProvideProperty("IsInGroup",typeof(Control)),
	ToolboxBitmap(typeof(ReadOnlyGroup),"ReadOnlyGroup.bmp")
	]
	public class ReadOnlyGroup : System.ComponentModel.Component, IExtenderProvider
	{
		#region ExtendedClass
		/// <summary>
		/// One per member control; holds the colors saved before the read-only look and whether
		/// this entry applied it.
		/// </summary>
		private class ControlInfo
		{
			#region Win32 API
			private const int GWL_STYLE = (-16);
			private const int GWL_EXSTYLE = (-20);
			private const int  WS_DISABLED = 0x08000000;
			
			[DllImport("user32.dll", 
				 CharSet=CharSet.Auto, SetLastError=true, 
				 CallingConvention=CallingConvention.StdCall)]
			private static extern int GetWindowLong(HandleRef hWnd, int idx );
			[DllImport("user32.dll", 
				 CharSet=CharSet.Auto, SetLastError=true, 
				 CallingConvention=CallingConvention.StdCall)]
			private static extern int SetWindowLong(
				HandleRef hWnd, int idx, int val );
			[DllImport("user32.dll", 
				 CharSet=CharSet.Auto, SetLastError=true, 
				 CallingConvention=CallingConvention.StdCall)]
			private static extern bool EnableWindow(
				HandleRef hWnd, bool enable);
			
			/// <summary>
			/// Reading Handle creates the window handle if it does not exist yet.
			/// </summary>
			private void EnableControl(Control ctrl, bool enable)
			{
				HandleRef hwnd=new HandleRef(_ctrl,_ctrl.Handle);
				int style=GetWindowLong(hwnd,GWL_STYLE);
				if(enable)
				{
					// A control that the application disabled through Enabled stays disabled.
					if (_ctrl.Enabled)
						EnableWindow(hwnd,enable);
				}
				else
				{
					// The control is turned off by setting the disabled style bit directly, not
					// through Enabled, so Enabled does not change; turning it back on goes through
					// EnableWindow, unless Enabled is false.
					SetWindowLong(hwnd, GWL_STYLE,style|WS_DISABLED);
				}
			}
			#endregion
			ReadOnlyGroup _rog;
			Control _ctrl;
			Color _oldBackColor;
			Color _oldForeColor;
			bool _isReadOnly;
			internal ControlInfo(ReadOnlyGroup rog, Control ctrl)
			{
				if (rog == null)
					throw new ArgumentNullException("rog", 
						"ReadOnlyGroup component is required.");
				if (ctrl == null)
					throw new ArgumentNullException("ctrl", 
						"Control is required.");
				_rog = rog;
				_ctrl = ctrl;
				_oldBackColor=_ctrl.BackColor;
				_oldForeColor=_ctrl.ForeColor;
				_isReadOnly = false;
				// In design mode nothing is hooked, so ReadOnly never alters controls on the
				// design surface.
				if (!_rog.DesignMode)
				{
					// VisibleChanged uses the same handler, so a control that was hidden when
					// ReadOnly changed takes the current state once it is shown.
					_ctrl.VisibleChanged+=new EventHandler (ReadOnlyChanged_Handler);
					_rog.ReadOnlyChanged +=new EventHandler (ReadOnlyChanged_Handler);
				}
			}
			private void ReadOnlyOn()
			{
				if (!_rog.DesignMode)
				{
					if (_ctrl.Visible)
					{
						// Without the reset, a repeated call, such as one from VisibleChanged
						// while already read-only, would save the read-only colors as the
						// control's own.
						if (_isReadOnly) ReadOnlyOff(); // Reset first
						_isReadOnly=true;
						_oldBackColor=_ctrl.BackColor ;
						_oldForeColor=_ctrl.ForeColor;
						_ctrl.BackColor=_rog.ReadOnlyBackColor;
						_ctrl.ForeColor=_rog.ReadOnlyForeColor;
						EnableControl(_ctrl,false);
					}
				}
			}
			private void ReadOnlyOff()
			{
				if (!_rog.DesignMode)
				{
					_isReadOnly=false;
					// A color is put back only while the control still shows the group's read-only
					// color; a color the application set in the meantime is kept.
					if (_ctrl.ForeColor.Equals(_rog.ReadOnlyForeColor))
					{
						if (!_ctrl.ForeColor.Equals(_oldForeColor))
							_ctrl.ForeColor=_oldForeColor;
					}
					if (_ctrl.BackColor.Equals(_rog.ReadOnlyBackColor))
					{
						if (!_ctrl.BackColor.Equals(_oldBackColor))
							_ctrl.BackColor=_oldBackColor;
					}
					EnableControl(_ctrl,true);

				}
			}
			/// <summary>
			/// Called when the entry leaves the group: unhooks both handlers and gives the control
			/// back its look and state if it was made read-only.
			/// </summary>
			internal void Detach()
			{
				_ctrl.VisibleChanged-=new EventHandler (ReadOnlyChanged_Handler);
				_rog.ReadOnlyChanged -=new EventHandler (ReadOnlyChanged_Handler);
				if (_isReadOnly) ReadOnlyOff();
			}
			private void ReadOnlyChanged_Handler(object sender, EventArgs e)
			{
				if (!_rog.DesignMode)
				{
					// A control hidden while read-only keeps the read-only look until it is shown
					// again.
					if (_ctrl.Visible)
					{
						if (_rog.ReadOnly) 
							ReadOnlyOn();
						else
							ReadOnlyOff();
					}
				}
			}
		}
		event EventHandler readOnlyChanged;
		public event EventHandler ReadOnlyChanged 
		{
			add { readOnlyChanged += value; }
			remove { readOnlyChanged -= value; }
		}
		protected virtual void OnReadOnlyChanged(EventArgs e)
		{
			if (readOnlyChanged != null)
				readOnlyChanged(this, e);
		}
		#endregion
		/// <summary>
		/// Maps each member control to its ControlInfo; a control is in the group exactly when it
		/// is a key here.
		/// </summary>
		Hashtable _controlInfos = new Hashtable();
		bool _readOnly=false;
		Color _readOnlyBackColor=SystemColors.Control;
		Color _readOnlyForeColor=SystemColors.ControlText;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Joining the container lets the form dispose this component with the rest.
		/// </summary>
		public ReadOnlyGroup(System.ComponentModel.IContainer container)
		{
			container.Add(this);
			InitializeComponent();
		}
		public ReadOnlyGroup()
		{
			InitializeComponent();
		}
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}
		#endregion Component Designer generated code

		ControlInfo GetControlInfo(object ctrl)
		{
			ControlInfo info = null;
			if(_controlInfos.ContainsKey(ctrl))
			{
				info = _controlInfos[ctrl] as ControlInfo;
			}
			return info;
		}
		#region IExtenderProvider Members

		public bool CanExtend(object extendee)
		{
			return extendee is Control;
		}

		/// <summary>
		/// Null is ignored. Outside design mode a non-Control is not rejected here and fails in the
		/// ControlInfo constructor with ArgumentNullException. A control added while ReadOnly is
		/// already true keeps its normal look until ReadOnly or its visibility changes.
		/// </summary>
		public  void SetIsInGroup(object ctrl, bool isInGroup)
		{
			if (ctrl != null )
			{
				if (DesignMode && !CanExtend(ctrl))
					throw new InvalidOperationException(
						ctrl.GetType().ToString() + " is not supported.");
				ControlInfo controlInfo = GetControlInfo(ctrl);
				if (isInGroup)
				{
					if(controlInfo != null)
					{
						// Adding again replaces the entry; the old ControlInfo is unhooked first.
						controlInfo.Detach();
						_controlInfos.Remove(ctrl);
					}
					
					_controlInfos.Add(ctrl, new ControlInfo (this,ctrl as Control));
				}
				else
				{
					if(controlInfo != null)
					{
						// Taking a control out of the group unhooks its handlers and restores its
						// look.
						controlInfo.Detach();
						_controlInfos.Remove(ctrl);						
					}
				}
			}
		}
		[
		Description("Add or remove control from this ReadOnly Group."),
		Category("ReadOnlyProvider"),
		DefaultValue(false)]
		public  bool GetIsInGroup(object ctrl)
		{
			return (GetControlInfo(ctrl as Control) != null);
		}
		#endregion

		#region Properties
		/// <summary>
		/// ReadOnlyBackColor and ReadOnlyForeColor are used only when the look is applied or
		/// removed, so changing them does not repaint members that are already read-only.
		/// </summary>
		[
		Description("Get or Set BackColor of this group controls in ReadOnly state."),
		Category("Appearance")
		]
		public Color ReadOnlyBackColor 
		{
			get{return _readOnlyBackColor;}
			set{_readOnlyBackColor=value;}
		}
		[
		Description("Get or Set ForeColor of this group controls in ReadOnly state."),
		Category("Appearance")]
		public Color ReadOnlyForeColor 
		{
			get{return _readOnlyForeColor;}
			set{_readOnlyForeColor=value;}
		}
		/// <summary>
		/// Browsable(false) hides it from the property grid; ReadOnlyChanged is raised only when
		/// the value actually changes, so setting the same value does nothing.
		/// </summary>
		[
		DefaultValue(false),
		Browsable(false)]
		public bool ReadOnly 
		{
			get { return _readOnly;} 
			set
			{
				bool oldValue=_readOnly; 
				_readOnly=value;
				if (oldValue!=value) OnReadOnlyChanged(EventArgs.Empty);
			}
		}
		#endregion
	}
}
