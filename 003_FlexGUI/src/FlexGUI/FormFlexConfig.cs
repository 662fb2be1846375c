using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using FlexControl;

namespace FlexGUI
{
	/// <summary>
	/// The settings dialog: one PanelItem per setting, names on the left in a column of nameWidth,
	/// values on the right, scrolling. OK puts the edits into the settings' values (FlexValueConfig),
	/// Cancel drops them; the caller sets them to the variables and saves them.
	/// </summary>
	public class FormFlexConfig : Form
	{
		private const int MARGIN		= 10;
		private const int BUTTONWIDTH	= 80;
		private const int BUTTONHEIGHT	= 30;

		private ArrayList	m_itemList;
		private bool		m_b_ok;

		public bool OK { get { return m_b_ok; } }

		/// <summary>
		/// The rows are the settings of the category, or all settings when it is null, loaded from
		/// the current values of their variables. The look of button, when given, is copied to OK and
		/// Cancel.
		/// </summary>
		public FormFlexConfig(FlexGUI flexGUI, string caption, string category, Color backcolorForms, Color backcolorPanels, Color backcolorControls, Color forecolor,
			int width, int height, int nameWidth, Button button)
		{
			m_itemList = new ArrayList();
			this.Text = caption;
			this.ClientSize = new Size(width, height);
			this.BackColor = backcolorForms;
			this.ForeColor = forecolor;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.MinimizeBox = false;
			this.MaximizeBox = false;

			Panel pnlItems = new Panel();
			pnlItems.SetBounds(MARGIN, MARGIN, width - 2 * MARGIN, height - 3 * MARGIN - BUTTONHEIGHT);
			pnlItems.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			pnlItems.AutoScroll = true;
			pnlItems.BackColor = backcolorPanels;
			this.Controls.Add(pnlItems);

			// The value column leaves room for the vertical scroll bar.
			Panel pnlNames = new Panel();
			pnlNames.SetBounds(0, 0, nameWidth, 0);
			Panel pnlValues = new Panel();
			pnlValues.Name = "pnlValues";
			pnlValues.SetBounds(nameWidth + MARGIN, 0, pnlItems.ClientSize.Width - nameWidth - MARGIN - SystemInformation.VerticalScrollBarWidth, 0);
			pnlValues.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			pnlItems.Controls.Add(pnlNames);
			pnlItems.Controls.Add(pnlValues);

			flexGUI.FlexVariableList.ApplyVariableValues2ConfigValues();
			ToolTip toolTip = new ToolTip();
			int y = 0;
			foreach(FlexValue variable in flexGUI.FlexVariableList)
			{
				FlexValueConfig config = variable.FlexValueConfig;
				if(config == null || (category != null && category != config.Category))
				{
					continue;
				}
				// A value its type can't show throws from PanelItem, after the name label is
				// added; the label is taken away again and the other rows are still built.
				int names = pnlNames.Controls.Count;
				int top = y;
				try
				{
					m_itemList.Add(new PanelItem(pnlNames, pnlValues, config, ref y, backcolorControls, forecolor, toolTip));
				}
				catch(Exception e)
				{
					while(pnlNames.Controls.Count > names)
					{
						pnlNames.Controls.RemoveAt(names);
					}
					y = top;
					flexGUI.OnError(null, "Setting '" + variable.Name + "': " + e.Message);
				}
			}
			pnlNames.Height = y;
			pnlValues.Height = y;

			AddButton("btnOK", "OK", width - 2 * (MARGIN + BUTTONWIDTH), height - MARGIN - BUTTONHEIGHT, button, new EventHandler(this.btnOK_Click));
			AddButton("btnCancel", "Cancel", width - MARGIN - BUTTONWIDTH, height - MARGIN - BUTTONHEIGHT, button, new EventHandler(this.btnCancel_Click));
		}

		private void AddButton(string name, string text, int x, int y, Button look, EventHandler click)
		{
			Button btn = new Button();
			btn.Name = name;
			btn.Text = text;
			btn.SetBounds(x, y, BUTTONWIDTH, BUTTONHEIGHT);
			btn.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			if(look != null)
			{
				btn.FlatStyle = look.FlatStyle;
				btn.BackColor = look.BackColor;
				btn.ForeColor = look.ForeColor;
				btn.BackgroundImage = look.BackgroundImage;
				btn.BackgroundImageLayout = look.BackgroundImageLayout;
			}
			btn.Click += click;
			this.Controls.Add(btn);
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			foreach(PanelItem item in m_itemList)
			{
				item.Accept();
			}
			m_b_ok = true;
			this.Close();
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
			this.Close();
		}
	}
}
