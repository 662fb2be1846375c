using System;
using System.Collections;

namespace FlexPlugIn
{
	/// <summary>
	/// Aan optionitem is one of the options a user can vote for. By default there is an option yes, no and blank, but there can be more as wel.
	/// The option contains a list of language items, all language items add a title on at least one language to this option.
	/// </summary>
	public class VotingOption
	{
		/// <summary>
		/// Unique id
		/// </summary>
		private int m_id;
		/// <summary>
		/// Language items
		/// </summary>
		private LanguageTextList m_name;
		/// <summary>
		/// This votingitem has received this number of votes for this option
		/// </summary>
		private int m_numberOfVotes;
		/// <summary>
		/// List of voting controls have voted for this option
		/// </summary>
		private ArrayList m_controlList;
		/// <summary>
		/// Points to the color list
		/// </summary>
		private OptionColor m_color;

		/// <summary>
		/// id identifies this option
		/// </summary>
		public int ID
		{
			get
			{
				return m_id;
			}
		}

		/// <summary>
		/// Name identifies this option
		/// </summary>
		public LanguageTextList Name
		{
			get
			{
				return m_name;
			}
		}
		/// <summary>
		/// Voting member has received votes
		/// </summary>
		public int NumberOfVotes
		{
			get
			{
				return m_numberOfVotes;
			}
			set
			{
				m_numberOfVotes = value;
			}
		}
		/// <summary>
		/// When counting all control that have voted are attached here
		/// </summary>
		public ArrayList VotingControlList
		{
			get
			{
				return m_controlList;
			}
		}
		/// <summary>
		/// Unique reference to the color of this option
		/// </summary>
		public OptionColor Color
		{
			get
			{
				return m_color;
			}
		}

		/// <summary>
		/// Constructs this option with a reference to the default language
		/// </summary>
		/// <param name="id">Unique id of this option</param>
		/// <param name="ISO">The first one is the iso that it is being initialized with, the rest of the languages are not initialized yet</param>
		/// <param name="name">Initialized with this name</param>
		/// <param name="languages">List of languages</param>
		/// <param name="optionColorList">Points to the list of all color of options</param>
		public VotingOption(int id, string ISO, string name, ArrayList languages, OptionColorList optionColorList)
		{
			m_id = id;
			m_name = new LanguageTextList();
			// One empty title is created per known language. Then only the entry matching ISO gets
			// the name. If ISO is not among the languages, every title stays empty.
			for (int i = 0; i < languages.Count; i++)
			{
				m_name.Add(new LanguageText(((Language)(languages[i])).ISO, ""));
			}
			for (int i = 0; i < m_name.Count; i++)
			{
				if (m_name[i].ISO == ISO)
				{
					m_name[i].Text = name;
				}
			}
			m_numberOfVotes = 0;
			m_controlList = new ArrayList();
			// get the reference to the color for this option - loaded from the home of the chairman
			m_color = null;
			if (null != optionColorList)
			{
				// The color is looked up by name and id. If there is no list or no match, a random
				// color is created, so Color is never null after this constructor.
				m_color = optionColorList.GetOptionColor(name, id);
			}
			// and if not found, a random one is selected
			if (null == m_color)
			{
				m_color = new OptionColor(id, OptionColor.CreateRandomOptionColor());
			}
		}
		/// <summary>
		/// Constructs this option with the known language names but with an empty text
		/// The name should be again set with the language ISO.
		/// </summary>
		/// <param name="languages">List of language texts</param>
		public VotingOption(ArrayList languages)
		{
			// This constructor expects LanguageText entries, not Language entries as above. It
			// leaves the id 0 and Color null.
			m_id = 0;
			// This time: languages contain the title directly, initialized with an empty text
			m_name = new LanguageTextList();
			for (int i = 0; i < languages.Count; i++)
			{
				m_name.Add(new LanguageText(((LanguageText)(languages[i])).ISO, ""));
			}
			m_numberOfVotes = 0;
			m_controlList = new ArrayList();
		}

		/// <summary>
		/// Method to set the title in a language
		/// </summary>
		/// <param name="ISO">Language of the title</param>
		/// <param name="pTxt">New title</param>
		public void AddNameLanguage(string ISO, string pTxt)
		{

			// An ISO with no matching entry is ignored. Every entry with that ISO is updated.
			for (int i=0; i < m_name.Count; i++)
			{
				if (m_name[i].ISO == ISO)
				{
					m_name[i].Text = pTxt;
				}
			}
		}

		/// <summary>
		/// Clear the list of vote controls for this option.
		/// Do this before a count of votes.
		/// </summary>
		public void ClearVotingControls()
		{
			m_controlList.Clear();
		}

		/// <summary>
		/// Add a vote control to this option
		/// </summary>
		public void AddVotingControl(VotingControl votingControl)
		{
			m_controlList.Add(votingControl);
		}
	} // class VotingOption


	/// <summary>
	/// This class is disposable for serializing the options of a votingitem to a combobox template in the information control
	/// </summary>
	public class VotingOptionsTemplate
	{
		private VotingItem m_item;
		public VotingItem Item
		{
			get { return m_item; }
		}
		public VotingOptionsTemplate(VotingItem item)
		{
			m_item = item;
		}
		/// <summary>
		/// just return the first item's name, it has no meaning anyway
		/// </summary>
		public override string ToString()
		{
			// This throws when the item has no titles.
			LanguageText lt = (LanguageText)(m_item.Title[0]);
			return lt.Text;
		}
		/// <summary>
		/// Called just before the current template is copied into a new one in the information control.
		/// String was again like Yes@No@Abstain
		/// </summary>
		/// <param name="iso"></param>
		/// <returns></returns>
		public string Serialize(string iso)
		{
			// The result is null when there are no options, otherwise the option names joined by
			// '@', for example "Yes@No@Abstain".
			string s = null;
			s = null;

			if (Item.OptionList.Count > 0)
			{
				foreach (VotingOption vo in Item.OptionList)
				{
					// take the first one as the default result
					LanguageText lt = (LanguageText)vo.Name[0];
					// then search for the matching one:
					for (int i = 0; i < vo.Name.Count; i++)
					{
						if (iso == vo.Name[i].ISO)
						{
							lt = (LanguageText)vo.Name[i];
							break;
						}
					}
					s += lt.Text + "@";
				}
				// strip the last one @
				s = s.Substring(0, s.Length - 1);
			}
			return s;
		}
	}
}
