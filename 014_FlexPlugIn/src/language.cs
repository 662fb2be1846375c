using System.Collections;

namespace FlexPlugIn
{
	/// <summary>
	/// Defines one language
	/// </summary>
	public class Language
	{
		private string						m_ISO;
		private string						m_text;
		private string						m_flowDirection;
		/// <summary>
		/// ISO points to so called language triple code
		/// </summary>
		public string ISO
		{
			get
			{
				return m_ISO;
			}
			set
			{
				m_ISO = value;
			}
		}

		/// <summary>
		/// Text points to the own name
		/// </summary>
		public string Text
		{
			get
			{
				return m_text;
			}
			set
			{
				m_text = value;
			}
		}
		/// <summary>
		/// FlowDirection can be LeftToRight (Default) or RightToLeft
		/// </summary>
		public string FlowDirection
		{
			get
			{
				return m_flowDirection;
			}
			set
			{
				m_flowDirection = value;
			}
		}

		/// <summary>
		/// Constructor initializes language, text points to own name
		/// </summary>
		/// <param name="Iso">This string defines this language</param>
		/// <param name="text">Own name</param>
		public Language(string Iso, string text)
		{
			m_ISO = Iso;
			m_text = text;
			// Direction defaults to "LeftToRight" when none is given.
			m_flowDirection = "LeftToRight";
		}
		/// <summary>
		/// Constructor initializes language, text points to own name
		/// </summary>
		/// <param name="Iso">This string defines this language</param>
		/// <param name="text">Own name</param>
		/// <param name="flowDirection">Right to left or left to right (Default)</param>
		public Language(string Iso, string text, string flowDirection)
		{
			m_ISO = Iso;
			m_text = text;
			m_flowDirection = flowDirection;
		}

		/// <summary>
		/// Returns the own name of the language
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return this.Text;
		}
	} // class Language


	/// <summary>
	/// A text in one language.
	/// </summary>
	public class LanguageText
	{
		private string m_ISO;
		private string m_Text;
		public string ISO
		{
			get
			{
				return m_ISO;
			}
			set
			{
				m_ISO = value;
			}
		}
		public string Text
		{
			get
			{
				return m_Text;
			}
			set
			{
				m_Text = value;
			}
		}
		/// <summary>
		/// Constructor of the languagetext item
		/// </summary>
		/// <param name="sIso">This ISO string identifies the language, translation in respect to the current setup language</param>
		/// <param name="sText">Title always translated in the corresponding languages</param>
		public LanguageText(string sIso, string sText)
		{
			m_ISO = sIso;
			m_Text = sText;
		}

		/// <summary>
		/// Text associated to this LanguageText item
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return m_Text;
		}
	} // class LanguageText
	/// <summary>
	/// List of language texts
	/// </summary>
	public class LanguageTextList : ArrayList
	{
		/// <summary>
		/// This hides the ArrayList indexer. Access through an ArrayList reference returns object
		/// and allows storing non-LanguageText values.
		/// </summary>
		public new LanguageText this[int index]
		{
			get 
			{
				return (LanguageText)base[index];
			}
			set
			{
				base[index] = value;
			}
		}
		public string this[string iso]
		{
			get
			{
				// When iso is not found, the first text is returned. The getter returns null only
				// for an empty list.
				foreach (LanguageText lt in this)
				{
					if (iso == lt.ISO)
					{
						return lt.Text;
					}
				}
				// When not found, return the first one
				if (this.Count > 0)
				{
					return this[0].Text;
				}
				return null;
			}
			set
			{
				// When iso is not found, nothing is set; there is no fallback to the first entry
				// as in the getter.
				foreach (LanguageText lt in this)
				{
					if (iso == lt.ISO)
					{
						lt.Text = value;
					}
				}
			}
		}
	}
}
