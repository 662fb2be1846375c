using System;
using System.Windows.Forms;
using System.Xml.XPath;

using FlexControl;

namespace FlexControl
{
	/// <summary>
	/// Text box that, once Filter is set, acts as a fixed-position mask: only the '.' positions of
	/// the filter can be selected and typed over, one at a time.
	/// </summary>
	public class FlexTextBox : TextBox
  	{
    		private FlexControl m_flexControl;
		private string m_filter;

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

		public FlexControl FlexControl
    		{
      			get 
			{
        			return m_flexControl;
      			}
      			set
      			{
      			}
		}
    
    		public FlexTextBox(XPathNodeIterator iter, FlexControl parent, IFlexControl iFlexControl )
    		{
			try 
			{
				this.AutoSize = false;
				m_flexControl = new FlexControl(iter, this, true, parent, iFlexControl, false);

				this.TextChanged += new EventHandler(this.OnTextChanged);
				m_filter = null;
			}
			catch (Exception ex)
			{
				throw ex;
			}
    		}
    
		/// <summary>
		/// Selects the first '.' in the filter at or right of the caret; when none is found the
		/// selection is cleared.
		/// </summary>
		void SelectOneChar()
    		{
			int pos = this.SelectionStart;
			// The Length check keeps m_filter[pos] in range when the caret is past the end of the
			// filter.
			if( (null != m_filter) && ("" != m_filter) && (pos < m_filter.Length) )
			{
				// Find next decimal point or end of string to the right.
				while( ('.' != m_filter[pos]) && (pos < m_filter.Length - 1) && (pos < this.TextLength - 1) )
				{
					pos += 1;
				}
				
				// Did we find the decimal point?
				if( '.' == m_filter[pos] )
				{
					this.SelectionStart = pos;
					this.SelectionLength = 1;
				}
				else
				{
					// No, so don't select anything
					this.SelectionStart = 0;
					this.SelectionLength = 0;
				}
			}
    		}

		void OnTextChanged (object sender, System.EventArgs e)
    		{
			try 
			{
				if( null != m_filter)
				{
					// Typing over a slot changes the text, which moves the selection on to the
					// next slot.
					SelectOneChar();
				}

				m_flexControl.HandleEvent(e, "textchanged", null, "Text has changed.", true);
			}
			catch (Exception ex)
			{
				throw ex;
			}
    		}

		protected override void OnMouseUp (MouseEventArgs mevent)
		{
			base.OnMouseUp (mevent);

			if( null != m_filter)
			{
				// Length is set to 1 before the search so the selection ends as one character even
				// if the search finds no slot.
				this.SelectionLength = 1;
				SelectOneChar();
			}
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			if( null != m_filter)
			{
				// Disable backspace and delete, they don't make any sense in this context
				// And also if user has managed to select more than one char we disable key presses.
				if( (e.KeyCode == Keys.Back) || (e.KeyCode == Keys.Delete) || (this.SelectionLength != 1) )
				{
					e.SuppressKeyPress = true;
				}
				else
				{
					base.OnKeyDown (e);
				}
			}
			else
			{
				base.OnKeyDown (e);
			}
		}

		protected override void OnKeyUp (KeyEventArgs e)
		{
			if( null != m_filter)
			{
				if( (e.KeyCode == Keys.Back) || (e.KeyCode == Keys.Delete) )
				{
					e.SuppressKeyPress = true;
					return;
				}
				else
				{
					// Left and right keys can move us into non selectable areas. For Left, try compensating by
					// moving the cursor back one index when it happens.
					if( e.KeyCode == Keys.Left )
					{
						// Moving back one first lets the forward search land on the slot at or
						// near the new caret.
						if(this.SelectionStart > 0)
						{
							this.SelectionStart -= 1;
						}
					}
					SelectOneChar();
				}
			}
			base.OnKeyUp (e);
		}

		protected override void OnGotFocus( System.EventArgs e)
		{
			base.OnGotFocus (e);
			// filter Text box functionality
			if( null != m_filter)
			{
				// Focus always starts at the first slot, wherever the caret was before.
				this.SelectionStart = 0;
				SelectOneChar();
			}
		}
    
  	}
}
