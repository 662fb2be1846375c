/*
 * A combo box that fills its list from the text attributes of the node's item children and
 * forwards text and selection changes to FlexControl.HandleEvent. When Filter is non-null it works
 * as a masked editor: each position holding '.' in the filter is an editable slot. The focus,
 * mouse and key overrides all call SelectOneChar so that exactly one slot character stays
 * selected. They also suppress Backspace, Delete and any key pressed without a single-character
 * selection, so typing can only overwrite the selected slot.
 */
using System;
using System.Windows.Forms;
using System.Xml.XPath;
using FlexXML;

namespace FlexControl
{
	public class FlexComboBox : System.Windows.Forms.ComboBox
	{
		#region Private Attributes
		private FlexControl m_flexControl;
		private string m_filter;
		#endregion //Private Attributes


		#region Public Properties
		public string Filter
		{
			get
			{
				return m_filter;
			}
			set
			{
				m_filter = value;
			}
		}
		#endregion //Public Properties


		#region Constructors
		public FlexComboBox(XPathNodeIterator iter, FlexControl parent, IFlexControl iFlexControl)
			: base()
		{
			try
			{
				m_flexControl = new FlexControl(iter, this, true, parent, iFlexControl, false);

				this.TextChanged += new EventHandler(OnTextChanged);
				this.SelectedIndexChanged += new EventHandler(OnSelectedIndexChanged);

				// Masking stays off until a caller assigns Filter.
				m_filter = null;

				XPathNodeIterator i = iter.Current.Select("item");
				while (i.MoveNext())
				{
					// Item nodes without a text attribute give null and are skipped.
					string val = FlexXML.FlexXML.GetAttributeString(i, "text", null);
					if (val != null)
						this.Items.Add(val);
				}
			}
			catch (Exception exp)
			{
				throw exp;
			}
		}
		#endregion //Constructors


		#region Event Handling
		private void OnTextChanged(object sender, EventArgs e)
		{
			try
			{
				// Slot selection runs before the event is forwarded, so handlers see the text
				// after the caret has been moved to the next slot.
				if (m_filter != null)
					SelectOneChar();

				m_flexControl.HandleEvent(e, "textchanged", null,
					"Text has changed.", true);
			}
			catch (Exception exp)
			{
				throw exp;
			}
		}

		private void OnSelectedIndexChanged(object sender, EventArgs e)
		{
			try
			{
				m_flexControl.HandleEvent(e, "selectedindexchanged", null,
					"Selected index has changed.", true);
			}
			catch (Exception exp)
			{
				throw exp;
			}
		}

		/// <summary>
		/// Scans forward from the caret to the next '.' in the filter. It stops at the last index
		/// of the filter or of the text, so reads stay in range. For example, with filter "..-.."
		/// and caret 2, index 2 is '-', so the scan moves to 3, finds '.', and selects that one
		/// character. If no '.' is reached, the selection collapses to position 0.
		/// </summary>
		private void SelectOneChar()
		{
			int i = this.SelectionStart;
			if (m_filter != null && "" != m_filter && i < m_filter.Length)
			{
				while (m_filter[i] != ('.') &&
					i < m_filter.Length - 1 &&
					i < this.Text.Length - 1)
					i++;

				if (m_filter[i] == '.')
				{
					this.SelectionStart = i;
					this.SelectionLength = 1;
				}
				else
				{
					this.SelectionStart = 0;
					this.SelectionLength = 0;
				}
			}
		}

		protected override void OnMouseUp(MouseEventArgs mevent)
		{
			base.OnMouseUp (mevent);
			if (m_filter != null)
			{
				// Length is set to 1 first, so the key filter in OnKeyDown accepts typing even if
				// no slot is found later.
				this.SelectionLength = 1;
				SelectOneChar();
			}
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (m_filter != null)
			{
				// A selection length other than 1 blocks every key, not just deletions, which
				// keeps the text length fixed.
				if (e.KeyCode == Keys.Back || e.KeyCode == Keys.Delete ||
					1 != this.SelectionLength)
				{
					e.SuppressKeyPress = true;
					return;
				}
			}
			
			base.OnKeyDown (e);
		}

		protected override void OnKeyUp(KeyEventArgs e)
		{
			if (m_filter != null)
			{
				if (e.KeyCode == Keys.Back || e.KeyCode == Keys.Delete)
				{
					e.SuppressKeyPress = true;
					return;
				}
				else if (e.KeyCode == Keys.Left)
				{
					// Steps back one place, so the slot search after Left lands on the slot at or
					// near the new caret.
					if (this.SelectionStart > 0)
						this.SelectionStart--;
				}

				SelectOneChar();
			}

			base.OnKeyUp (e);
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus (e);

			if (m_filter != null)
			{
				// Focus always starts at the first slot at or after position 0.
				this.SelectionStart = 0;
				this.SelectOneChar();
			}
		}
		#endregion //Event Handling
	} //ComboBox
}
