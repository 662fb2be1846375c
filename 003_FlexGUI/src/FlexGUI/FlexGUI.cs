/*
 * Carries remote text requests to a FlexGUI instance, and also supplies several WinForms helpers:
 * a text box that ignores input, a one-row editor for a configuration value, and a list of
 * launched applications that can be stopped by id. FlexPlugInFlexGUI decodes each request into a
 * command and an argument list, then forwards it to the FlexGUI set through SetFlexGUI, so that
 * setter must run before any request arrives. Each PanelItem places a caption label in one
 * container and an editing panel in another, and advances a shared y offset so the rows stack.
 * Edits stay in PanelItem.Value until Accept copies them into the FlexValueConfig.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using FlexControl;
using FlexAnimation;
using FlexInterop;
using FlexPlugIn;
using FlexPlugInManager;
using System.Drawing;
//-----------------------------------------------------------------------------

namespace FlexGUI
{
	/// <summary>
	/// Plug-in adapter that turns remote command strings into calls on the FlexGUI it holds; every
	/// failure is reported through FlexPlugInError rather than thrown.
	/// </summary>
	public class FlexPlugInFlexGUI : FlexPlugInBase
	{
		/// <summary>
		/// Command names for variables, variants and functions; HandleRequest compares them against
		/// the de-formatted request.
		/// </summary>
		public const string REMOTE_VARIABLE			= "variable";
		public const string REMOTE_VARIANT			= "variant";
		public const string REMOTE_FUNCTION			= "function";

		private FlexGUI m_flexGUI = null;

		public FlexGUI FlexGUI
		{
			get { return m_flexGUI; }
		}

		public FlexPlugInFlexGUI(IFlexPlugIn iFlexPlugIn, System.Windows.Forms.Control parentControl) :
			base(iFlexPlugIn, parentControl)
		{
		}

		public void SetFlexGUI(FlexGUI flexGUI)
		{
			m_flexGUI = flexGUI;
		}

		/// <summary>
		/// Decodes the request, reads its "name" argument as the target id, and dispatches on the
		/// command word. A command that matches no case is silently ignored, and any exception is
		/// reported as an error instead of escaping.
		/// </summary>
		public override void HandleRequest(string request)
		{
			try
			{
				// Checked before de-formatting, so nothing is parsed while no FlexGUI has been
				// attached.
				if ( null == m_flexGUI )
				{
					m_iFlexPlugIn.FlexPlugInError(this, "Error handling remote request.", "Invalid FlexGUI instance.");
					return;
				}
				FlexArgList argList;
				// RequestDeFormat returns the command word and fills argList; a null return means
				// the request could not be parsed.
				request = RequestDeFormat(request, out argList);
				if ( null == request)
				{
					m_iFlexPlugIn.FlexPlugInError(this, "Error while de-formatting remote command.", "Invalid command structure");
					return;
				}
				string id = argList.GetArgValue("name");
				switch ( request )
				{
					case "action":
					{
						m_flexGUI.Execute(id, argList);
						break;
					}
					case "property":
					{
						// The final true is passed on to SetProperty unchanged; it is the same
						// flag that the event, variable and function cases pass.
						m_flexGUI.SetProperty(id, argList, true);
						break;
					}
					case "event":
					{
						// The id for an event has the form "control.event". For example,
						// "btnStart.click" splits at the first dot into control "btnStart" and
						// event "click". Because the split is at the first dot, any later dots
						// stay in the event name.
						int index = id.IndexOf(".");
						if ( -1 == index )
						{
							m_iFlexPlugIn.FlexPlugInError(this, "Error handling remote event request.", "Invalid event specifiation. Missing control/event separater character '.'.");
							return;
						}
						string controlId = id.Substring(0, index);
						// The control must already exist in the FlexGUI's plug-in control list,
						// otherwise an error is reported and the event is dropped.
						PlugInControl plugInControl = m_flexGUI.PlugInControlList.Find(controlId);
						if ( null == plugInControl )
						{
							m_iFlexPlugIn.FlexPlugInError(this, "Error handling remote event request.", "Invalid control '" + controlId + "'.");
							return;
						}
						// The sender is null because the event comes from a remote request, not
						// from a WinForms control; the optional "info" argument is passed as extra
						// data.
						plugInControl.HandleEvent(null, id.Substring(index+1), argList, argList.GetArgValue("info"), true);
						break;
					}
					case REMOTE_VARIABLE:
					{
						if ( null != m_flexGUI )
						{
							m_flexGUI.SetVariable(id, argList.GetArgValue("value"), true, true);
						}
						break;
					}
					case REMOTE_VARIANT:
					{
						if ( null != m_flexGUI )
						{
							m_flexGUI.ActivateVariant(id);
						}
						break;
					}
					case REMOTE_FUNCTION:
					{
						if ( null != m_flexGUI )
						{
							m_flexGUI.CallFunction(id, true);
						}
						break;
					}
				}
			}
			catch ( Exception e )
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error", e.ToString());
			}
		}
	}
	
	//-----------------------------------------------------------------------------

	public class TextboxNoEdit : TextBox
	{
		/// <summary>
		/// Window messages that WndProc drops before the native edit control can handle them.
		/// </summary>
		private const int WM_LBUTTONDOWN 	= 513; 
		private const int WM_KEYDOWN 		= 256; 
		private const int WM_KEYUP 			= 257; 
		private const int WM_GETTEXTLENGTH	= 14; 

		[System.Runtime.InteropServices.DllImport("user32.dll")]
		public static extern int HideCaret(IntPtr hwnd);

		/// <summary>
		/// Multiline with both scroll bars, so long text can still be scrolled while editing is
		/// blocked.
		/// </summary>
		public TextboxNoEdit()
		{
			this.Cursor = Cursors.Default;
			this.Multiline = true;
			this.ScrollBars = ScrollBars.Both;
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus (e);
			// The caret is hidden again on every focus gain, because Windows shows it each time
			// the box is focused. Hosts without user32 (Mono on Linux) keep their caret.
			try
			{
				HideCaret(this.Handle);
			}
			catch(Exception)
			{
			}
		}

		/// <summary>
		/// Keyboard and left-button messages are discarded, so the user cannot type into the box or
		/// place a selection with a left click. The text-length query is also dropped, and every
		/// other message goes to the base handler.
		/// </summary>
		protected override void  WndProc(ref Message m)
		{
			switch (m.Msg)
			{
				case WM_GETTEXTLENGTH:
				case WM_KEYDOWN:
				case WM_KEYUP:
				case WM_LBUTTONDOWN:
					break;
				default:
					base.WndProc (ref m);
					break;
			}
		}
	}
	
	/// <summary>
	/// One editor row for a FlexValueConfig. The editing controls it builds depend on config.Type,
	/// and it keeps a working value that is separate from the config until Accept runs.
	/// </summary>
	public class PanelItem : Panel
	{
		/// <summary>
		/// m_value holds the working value. m_valueControl shows that value as text, and m_control
		/// holds type-specific state. For dlgcolor both point to the same label; for text-only
		/// types m_control stays null.
		/// </summary>
		private FlexValueConfig m_config;
		private string m_value;
		private Control m_valueControl;
		private Control m_control;

		public FlexValueConfig FlexValueConfig
		{
			get { return m_config; }
		}
		public string Value
		{
			get { return m_value; }
			// Writes the new value to the text control first, then syncs the type-specific
			// control. For a trackbar, the control's ValueChanged handler comes back into this
			// setter; this ends because the second pass assigns a value the trackbar already has.
			set
			{
				m_value = value;
				if ( null != m_valueControl )
				{
					m_valueControl.Text = value;
				}
				if ( null != m_control )
				{
					switch ( m_config.Type )
					{
						// These types show their value only as text, so the text control updated
						// above is all they need.
						case "textbox":
						case "combobox":
						case "dlgfileopen":
						case "dlgdirectory":
						{
							break;
						}
						case "checkbox":
						{
							CheckBox chk = (CheckBox) m_control;
							// Boolean.Parse accepts "true" or "false" in any case and throws on
							// anything else.
							chk.Checked = Boolean.Parse(value);
							break;
						}
						case "trackbar":
						{
							TrackBar trb = (TrackBar) m_control;
							int val = ( null != value ) ? int.Parse(value) : 0;
							// Values outside the trackbar's range fall back to Minimum. For
							// example, with range 0..10, "15" gives 0 and "7" gives 7.
							trb.Value = ( val >= trb.Minimum && val <= trb.Maximum ) ? val : trb.Minimum;
							break;
						}
						case "dlgcolor":
						{
							SetControlColor(m_control, m_value);
							break;
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Builds the caption label in parentName and this panel in parentValue, both at the
		/// current y. After the call y has moved forward by 45: 30 for the row, 5 of padding and 10
		/// of gap. The panel itself ends up 35 pixels high.
		/// </summary>
		public PanelItem(Control parentName, Control parentValue, FlexValueConfig config, ref int y, Color backcolor, Color forecolor, ToolTip toolTip)
		{
			m_value = config.Value;
			m_config = config;
			m_valueControl = null;
			m_control = null;

			int height = 0;
			
			const int lvheight = 30;
			// Every control in the row gets the same tooltip: the help text followed by the
			// initial (default) value.
			string tip = config.Help + " [default = " + config.Initial + "]";

			Label lbl = new Label();
			lbl.SetBounds(0, y, parentName.Width, lvheight);
			lbl.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			lbl.Text = config.Text;
			// The caption label uses swapped colours, so it stands out against the value panel.
			lbl.BackColor = forecolor;
			lbl.ForeColor = backcolor;
			lbl.BorderStyle = BorderStyle.None;
			lbl.TextAlign = ContentAlignment.MiddleLeft;
			toolTip.SetToolTip(lbl, tip);
			parentName.Controls.Add(lbl);
			
			this.SetBounds(0, y, parentValue.Width, height);
			this.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.BackColor = backcolor;
			this.ForeColor = forecolor;
			// Builds an opaque ARGB hex string from the fore colour, "FF" plus RRGGBB, in the form
			// that SetButtonColor and CreateColor parse.
			string forecolorhex = "FF" + forecolor.R.ToString("X2") + forecolor.G.ToString("X2") + forecolor.B.ToString("X2");
			this.BorderStyle = BorderStyle.FixedSingle;
			toolTip.SetToolTip(this, tip);

			// Each layout is narrowed by 40 pixels. The reset button sits 10 pixels into that
			// strip and is 30 pixels wide.
			int width = this.Width - 40;	// last 40 used for reset button

			switch ( config.Type )
			{
				case "textbox":
				{
					TextBox textbox = new TextBox();
					m_valueControl = textbox;
					textbox.Text = config.Value;
					textbox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
					textbox.BackColor = backcolor;
					textbox.ForeColor = forecolor;
					textbox.SetBounds(0, height, width, lvheight);
					textbox.TextChanged += new System.EventHandler(this.config_TextChanged);
					toolTip.SetToolTip(textbox, tip);
					this.Controls.Add(textbox);
					y += lvheight; 
					height += lvheight;
					break;
				}
				case "combobox":
				{
					ComboBox combobox = new ComboBox();
					m_valueControl = combobox;
					combobox.Text = config.Value;
					combobox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
					combobox.BackColor = backcolor;
					combobox.ForeColor = forecolor;
					combobox.SetBounds(0, height, width, lvheight);
					// config.Data is cast to ArrayList here, while the trackbar case reads
					// config.Data by string key.
					foreach ( ConfigDataItem item in (ArrayList) config.Data )
					{
						combobox.Items.Add(item.Data);
					}
					combobox.TextChanged += new System.EventHandler(this.config_TextChanged);
					toolTip.SetToolTip(combobox, tip);
					this.Controls.Add(combobox);
					y += lvheight; 
					height += lvheight;
					break;
				}
				case "checkbox":
				{
					CheckBox chkbox = new CheckBox();
					m_control = chkbox;
					chkbox.Checked = Boolean.Parse(config.Value);
					chkbox.Text = config.Text;
					chkbox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
					chkbox.BackColor = backcolor;
					chkbox.ForeColor = forecolor;
					chkbox.SetBounds(0, height, width, lvheight);
					chkbox.CheckedChanged += new System.EventHandler(this.chkValue_CheckedChanged);
					toolTip.SetToolTip(chkbox, tip);
					this.Controls.Add(chkbox);
					y += lvheight; 
					height += lvheight;
					break;
				}
				case "trackbar":
				{
					const int labelwidth = 60;

					Label lblnum = new Label();
					m_valueControl = lblnum;
					lblnum.Text = config.Value;
					lblnum.BackColor = backcolor;
					lblnum.ForeColor = forecolor;
					lblnum.TextAlign = ContentAlignment.MiddleLeft;
					lblnum.BorderStyle = BorderStyle.Fixed3D;
					lblnum.SetBounds(0, height, labelwidth, lvheight);
					toolTip.SetToolTip(lblnum, tip);
					this.Controls.Add(lblnum);
					
					TrackBar trackbar = new TrackBar();
					m_control = trackbar;
					int val = 0;
					trackbar.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
					// Missing minimum, maximum or step keys default to 0, so a config without them
					// gives a zero-width range.
					trackbar.Minimum = ( null != config.Data["minimum"] ) ? int.Parse(config.Data["minimum"]) : 0;
					trackbar.Maximum = ( null != config.Data["maximum"] ) ? int.Parse(config.Data["maximum"]) : 0;
					trackbar.TickFrequency = ( null != config.Data["step"] ) ? int.Parse(config.Data["step"]) : 0;
					val = ( null != m_value ) ? int.Parse(m_value) : 0;
					trackbar.Value = ( val >= trackbar.Minimum && val <= trackbar.Maximum ) ? val : trackbar.Minimum;
					trackbar.TickStyle = TickStyle.None;
					trackbar.AutoSize = false;
					trackbar.SetBounds(labelwidth, height, width-labelwidth, lvheight);
					trackbar.ValueChanged += new System.EventHandler(this.trbValue_ValueChanged);
					toolTip.SetToolTip(trackbar, tip);
					this.Controls.Add(trackbar);
					y += lvheight; 
					height += lvheight;
					break;
				}
				case "dlgcolor":
				{
					const int btnwidth = 70;

					Label lblcolor = new Label();
					m_valueControl = lblcolor;
					m_control = lblcolor;
					lblcolor.Text = config.Value;
					lblcolor.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
					lblcolor.TextAlign = ContentAlignment.MiddleLeft;
					lblcolor.BorderStyle = BorderStyle.FixedSingle;
					lblcolor.SetBounds(0, height, width-btnwidth-10, lvheight);
					SetControlColor(lblcolor, config.Value);
					toolTip.SetToolTip(lblcolor, tip);
					this.Controls.Add(lblcolor);
					
					Button btncolor = new Button();
					btncolor.Text = "Select";
					btncolor.Anchor = AnchorStyles.Top | AnchorStyles.Right;
					btncolor.Click += new System.EventHandler(this.btnColor_Click);
					btncolor.SetBounds(width-btnwidth, height, btnwidth, lvheight);
					SetButtonColor(btncolor, forecolorhex);
					toolTip.SetToolTip(btncolor, tip);
					this.Controls.Add(btncolor);
					y += lvheight; 
					height += lvheight;
					break;
				}
				case "dlgfileopen":
				{
					const int btnwidth = 70;

					TextBox textbox = new TextBox();
					m_valueControl = textbox;
					textbox.Text = config.Value;
					textbox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
					textbox.BackColor = backcolor;
					textbox.ForeColor = forecolor;
					textbox.SetBounds(0, height, width-btnwidth-10, lvheight);
					toolTip.SetToolTip(textbox, tip);
					textbox.TextChanged += new System.EventHandler(this.config_TextChanged);
					this.Controls.Add(textbox);
					
					Button btnfileopen = new Button();
					btnfileopen.Text = "Select";
					btnfileopen.Anchor = AnchorStyles.Top | AnchorStyles.Right;
					btnfileopen.BackColor = forecolor;
					btnfileopen.ForeColor = backcolor;
					btnfileopen.Click += new System.EventHandler(this.btnFileOpen_Click);
					btnfileopen.SetBounds(width-btnwidth, height, btnwidth, lvheight);
					SetButtonColor(btnfileopen, forecolorhex);
					toolTip.SetToolTip(btnfileopen, tip);
					this.Controls.Add(btnfileopen);
					y += lvheight; 
					height += lvheight;
					break;
				}
				case "dlgdirectory":
				{
					const int btnwidth = 70;

					TextBox textbox = new TextBox();
					m_valueControl = textbox;
					textbox.Text = config.Value;
					textbox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
					textbox.BackColor = backcolor;
					textbox.ForeColor = forecolor;
					textbox.SetBounds(0, height, width-btnwidth-10, lvheight);
					toolTip.SetToolTip(textbox, tip);
					textbox.TextChanged += new System.EventHandler(this.config_TextChanged);
					this.Controls.Add(textbox);
					
					Button btndirectory = new Button();
					btndirectory.Text = "Select";
					btndirectory.Anchor = AnchorStyles.Top | AnchorStyles.Right;
					btndirectory.Click += new System.EventHandler(this.btnDirectory_Click);
					btndirectory.SetBounds(width-btnwidth, height, btnwidth, lvheight);
					SetButtonColor(btndirectory, forecolorhex);
					toolTip.SetToolTip(btndirectory, tip);
					this.Controls.Add(btndirectory);
					y += lvheight; 
					height += lvheight;
					break;
				}
			}
			
			Button btnreset = new Button();
			// Placed at height-lvheight so it sits level with the row just added. Any type not
			// listed above leaves height at 0, so the button lands at y = -30.
			btnreset.SetBounds(width+10, height-lvheight, lvheight, lvheight);
			btnreset.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			btnreset.Text = "R";
			btnreset.Click +=new System.EventHandler(this.btnReset_Click);
			SetButtonColor(btnreset, forecolorhex);
			this.Controls.Add(btnreset);

			height += 5;
			y += 5;
			// The panel is created with height 0; it is resized here only after its children are
			// placed and the total height is known.
			this.SetBounds(this.Location.X, this.Location.Y, this.Width, height);

			parentValue.Controls.Add(this);

			y += 10;
		}
		
		/// <summary>
		/// Reads color as a hex ARGB integer. When inverted, the RGB bits are flipped and alpha is
		/// forced to opaque. For example, "FF000000" gives opaque black, or opaque white when
		/// inverted. Text that does not parse gives Black.
		/// </summary>
		private Color CreateColor(string color, bool b_inverted)
		{
            try
            {
                if (false == b_inverted)
                {
					return Color.FromArgb(Int32.Parse(color, System.Globalization.NumberStyles.HexNumber));
                }
				// Masking with 0xFFFFFF drops alpha, and subtracting from 0xFFFFFFFF sets alpha to
				// FF and inverts each colour channel. The unchecked cast keeps the result as a
				// negative Int32 without an overflow error.
				return Color.FromArgb(unchecked( (int) (0xFFFFFFFFL - (Int32.Parse(color, System.Globalization.NumberStyles.HexNumber) & 0xFFFFFF)) ));			
            }
            catch
            {
            }
            return Color.Black;
		}

		/// <summary>
		/// The background takes the colour and the text takes its inverse, so the hex text stays
		/// readable on its own colour.
		/// </summary>
		private void SetControlColor(Control ctrl, string color)
        {
            try
            {
                ctrl.BackColor = CreateColor(color, false);
                ctrl.ForeColor = CreateColor(color, true);
			}
			catch
			{
			}
		}
		
		/// <summary>
		/// Flat style and zero border let the custom colours fill the whole button face.
		/// </summary>
		private void SetButtonColor(Button btn, string color)
        {
            try
            {
                btn.FlatStyle = FlatStyle.Flat;
                btn.BackColor = CreateColor(color, false);
                btn.ForeColor = CreateColor(color, true);
                btn.FlatAppearance.BorderSize = 0;
			}
			catch
			{
			}
		}
		
		/// <summary>
		/// Changes only the working value; the config's stored Value keeps its old content until
		/// Accept.
		/// </summary>
		public void RestoreDefault()
		{
			this.Value = m_config.Initial;
		}

		private void btnReset_Click(object sender, System.EventArgs e)
		{
			RestoreDefault();
		}

		private void trbValue_ValueChanged(object sender, System.EventArgs e)
		{
			TrackBar trb = (TrackBar) sender;
			this.Value = trb.Value.ToString();
		}
		
		private void chkValue_CheckedChanged(object sender, System.EventArgs e)
		{
			CheckBox chk = (CheckBox) sender;
			// Lower-cased so the value matches the "true"/"false" form, which the Value setter
			// parses again with Boolean.Parse.
			this.Value = chk.Checked.ToString().ToLower();
		}
		
		private void config_TextChanged(object sender, EventArgs e)
		{
			Control ctrl = sender as Control;
			if ( null != ctrl )
			{
				this.Value = ctrl.Text;
			}
		}
		
		private void btnColor_Click(object sender, System.EventArgs e)
		{
			ColorDialog colDlg = new ColorDialog();

			try
			{
				colDlg.AnyColor = false;
				colDlg.SolidColorOnly = false;
				colDlg.FullOpen = true;
				// Seeds the dialog with the current colour; unparsable text leaves it at Black by
				// way of CreateColor.
				colDlg.Color = CreateColor(m_value, false);
			}
			catch ( Exception )
			{
			}

			if(colDlg.ShowDialog() == DialogResult.OK)
			{
				// Stored as unpadded uppercase hex of the ARGB integer, which CreateColor can read
				// back.
				this.Value = colDlg.Color.ToArgb().ToString("X");
				// Repaints the colour label again after the setter has already painted it through
				// the dlgcolor case.
				this.SetControlColor(m_control, m_value);
			}
		}
		
		private void btnFileOpen_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog fileDlg = new OpenFileDialog();	
			fileDlg.RestoreDirectory = true;
			
			if(fileDlg.ShowDialog() == DialogResult.OK)
			{
				this.Value = fileDlg.FileName;
			}
		}

		private void btnDirectory_Click(object sender, System.EventArgs e)
		{
			FolderBrowserDialog folderDlg = new FolderBrowserDialog();

			if(folderDlg.ShowDialog() == DialogResult.OK)
			{
				this.Value = folderDlg.SelectedPath;
			}
		}
		
		/// <summary>
		/// Commits the working value into the shared FlexValueConfig; without this call, edits and
		/// resets are not saved.
		/// </summary>
		public void Accept()
		{
			m_config.Value = this.m_value;
		}

	}
	
	//-----------------------------------------------------------------------------
	
	class InvokeApplication
	{
		/// <summary>
		/// m_application is expected to be a Process or a ForegroundApplication; Kill ignores any
		/// other type.
		/// </summary>
		private string m_id;
		private object m_application;

		public string ID
		{
			get { return this.m_id; }
		}
		
		public InvokeApplication(string id, object application)
		{
			m_id = id;
			m_application = application;
		}
		
		/// <summary>
		/// A Process is killed only while it is still running, so a process that has already exited
		/// is left alone. A ForegroundApplication is asked to Stop instead.
		/// </summary>
		public void Kill()
		{
			// handle Process
			if ( m_application is System.Diagnostics.Process)
			{
				Process procObj = (Process) m_application;
				if ( !procObj.HasExited )
				{
					procObj.Kill();
				}
			}
			// handle ForegroundApplication
			else if ( m_application is ForegroundApplication)
			{
				ForegroundApplication fgObj = (ForegroundApplication) m_application;
				fgObj.Stop();
			}
			
		}
	}
	
	/// <summary>
	/// Ids are not unique: Add appends without checking, so several entries may share one id.
	/// </summary>
	class InvokeApplicationList : ArrayList
	{
		public InvokeApplicationList()
		{
		}

		public InvokeApplication Add(string id, object application)
		{
			InvokeApplication newApp = new InvokeApplication(id, application);
			base.Add(newApp);
			return newApp;
		}
		
		/// <summary>
		/// Removes only the first entry with this id. It returns straight after modifying the list,
		/// so the foreach enumerator is never advanced over the changed collection.
		/// </summary>
		public bool Remove(string id)
		{
			foreach ( InvokeApplication app in this )
			{
				if ( app.ID == id )
				{
					base.Remove(app);
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Kills every entry with the id first, then removes them one at a time through Remove
		/// until none are left. Removing inside the first loop would break its enumeration.
		/// </summary>
		public void Kill(string id)
		{
			foreach ( InvokeApplication app in this )
			{
				if ( app.ID == id )
				{
					app.Kill();
				}
			}
			while ( this.Remove(id) );
		}

		/// <summary>
		/// Stops every entry before emptying the list, so no launched application is left untracked
		/// while still running.
		/// </summary>
		public void KillAll()
		{
			foreach ( InvokeApplication app in this )
			{
				app.Kill();
			}
			this.Clear();
		}
	}
	//-----------------------------------------------------------------------------
	
}
