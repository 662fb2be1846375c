using System;
using System.Collections;

namespace ralririx.src
{
	#region LinkList SubClass

	/// <summary>
	/// LinkList is a sub class which contain a collection of links associated with a LinkCtrl
	/// </summary>
	public class LinkList : ArrayList
	{
		private IMatrix			m_iMatrix;
		private bool			m_b_changed;
		/// <summary>
		/// This is set by any change made through Add or through a link's setters; only callers
		/// reset it.
		/// </summary>
		public bool Changed
		{
			get
			{
				return m_b_changed;
			}
			set
			{
				m_b_changed = value;
			}
		}

		public LinkList(IMatrix iMatrix)
		{
			m_iMatrix	= iMatrix;
		}

		/// <summary>
		/// Add a link to the list of links
		/// </summary>
		/// <param name="input">An input Port to attach a Link to</param>
		/// <param name="output">An output Port to attach a Link to</param>
		/// <param name="state">The state of this link</param>
		/// <returns>Returns a Link object</returns>
		public Link Add(Port input, Port output, Link.LINK_STATE state)
		{
			try
			{
				Link newLink = new Link(m_iMatrix, this, input, output);
				newLink.State 	= state;
				newLink.Parent	=this;

				// Changed is set only after the link is actually stored, so a failed construction
				// leaves the flag untouched.
				base.Add(newLink);
				Changed	= true;
				return newLink;
			}
			catch (Exception er)
			{
				// On failure, the error goes to the matrix and Add returns null instead of
				// throwing.
				m_iMatrix.Error(er);
			}
			return null;
		}
		/// <summary>
		/// Get a link with a given input and output
		/// </summary>
		/// <param name="input">Input Number of Link</param>
		/// <param name="output">Output Number of Link</param>
		/// <returns>Returns a Link object</returns>
		public Link GetLink(int input, int output)
		{
			try
			{
				// The first match in list order wins, and links in the OFF state are still
				// matched, so callers must check State themselves.
				foreach (Link link in this)
				{
					// A value of -1 matches any input port, and likewise for the output below, so
					// GetLink(-1, -1) returns the first link in the list.
					if (-1 == input || input == link.Input.PortNumber)
					{
						if (-1 == output || output == link.Output.PortNumber)
						{
							return link;
						}
					}
				}
			}
			catch (Exception er)
			{
				// Any failure, such as a link without ports, is reported to the matrix and the
				// lookup yields null, the same result as no match.
				m_iMatrix.Error(er);
			}
			return null;
		}
	}
	#endregion
	#region Link SubClass


	/// <summary>
	/// Link is sub class used to manage a link
	/// </summary>
	public class Link
	{
		private IMatrix m_iMatrix;

		/// <summary>
		/// This enum described the state of a link.
		/// </summary>
		public enum LINK_STATE
		{
			/// <summary>
			/// WAIT is used when a link is in progress
			/// </summary>
			WAIT	= 0,
			/// <summary>
			/// ON is used when a link exists
			/// </summary>
			ON		= 1,
			/// <summary>
			/// OFF is used when a link has been removed
			/// </summary>
			OFF		= 2
		}; 
		private LinkList		m_parent;
		public	LinkList Parent
		{
			get
			{
				return m_parent;
			}
			set
			{
				m_parent		= value;
			}
		}
		private LINK_STATE 	m_state;
		private Port		m_input;
		private Port		m_output;
		public Port Input
		{
			get
			{
				return m_input;
			}
			set
			{
				m_input			= value;
				if (Parent != null)
				{
					Parent.Changed	= true;
				}
			}
		}
		public Port Output
		{
			get
			{
				return m_output;
			}
			set
			{
				m_output		= value;
				if (Parent != null)
				{
					Parent.Changed	= true;
				}
			}
		}
		public LINK_STATE State
		{
			get
			{
				return m_state;
			}
			set
			{
				m_state			= value;
				if (Parent != null)
				{
					Parent.Changed	= true;
				}
			}
		}

		/// <summary>
		/// Constructor for Link
		/// </summary>
		/// <param name="parent">A Reference to the parent LinkList</param>
		/// <param name="input">This link's input Port</param>
		/// <param name="output">This link's output Port</param>
		public Link(IMatrix iMatrix, LinkList parent, Port input, Port output)
		{
			try
			{
				m_iMatrix		= iMatrix;
				// Parent is assigned before the ports and state so that each following setter
				// already reaches the list and marks it as changed.
				Parent			= parent;
				Input			= input;
				Output			= output;
				// Every new link starts as OFF; LinkList.Add then overwrites this with the
				// requested state.
				State 			= LINK_STATE.OFF;
			}
			catch (Exception er)
			{
				m_iMatrix.Error(er);
			}
		}
	}
	#endregion

	#region OnLinkEventArgs
	public class OnLinkEventArgs : EventArgs
	{
		private Link	m_link;
		public Link Link
		{
			get
			{
				return m_link;
			}
		}

		public OnLinkEventArgs(Link link)
		{
			m_link		= link;
		}

	}
	#endregion OnLinkEventArgs

	#region OnImageEventArgs
	public class OnImageEventArgs : EventArgs
	{
		private string	m_imageFile;
		public string ImageFile
		{
			get
			{
				return m_imageFile;
			}
		}

		public OnImageEventArgs(string imageFile)
		{
			m_imageFile		= imageFile;
		}

	} 
	#endregion OnImageEventArgs
};
