using System;
using System.Collections;

namespace FlexPlugIn
{
	/// <summary>
	/// The voting item defines the question and possible options that can be answered.
	/// </summary>
	public class VotingItem
	{
		/// <summary>
		/// This switch states the change status of the voting item
		/// </summary>
		public enum VotingItemState
		{
			/// <summary>
			/// No change at all
			/// </summary>
			IDLE,
			/// <summary>
			/// Changed in respect to the current database
			/// </summary>
			CHANGED,
			/// <summary>
			/// Not detected yet in the database
			/// </summary>
			NEW,
			/// <summary>
			/// Item is missing in the database
			/// </summary>
			DELETED
		};
		/// <summary>
		/// List of titles, first one determines the default title
		/// </summary>
		public ArrayList m_title;

		/// <summary>
		/// List of comments, this way parliament members will know what this voting is about (Wording of the vote)
		/// </summary>
		public ArrayList m_comment;
		/// <summary>
		/// Is this a secret vote
		/// </summary>
		private bool m_b_secret;
		/// <summary>
		/// This votingItem has received this number of votes (maybe all the votes are for a blank option or something in that matter)
		/// </summary>
		private int m_numberOfVotes;
		/// <summary>
		/// List of caption and the number of votes received
		/// </summary>
		private ArrayList m_optionList;
		/// <summary>
		/// Indicator
		/// </summary>
		private VotingItemState m_state;

		/// <summary>
		/// This variable is used by the voting system
		/// </summary>
		private bool m_lastVotingWasSecret;

		/// <summary>
		/// Title points to all languages again
		/// </summary>
		public ArrayList Title
		{
			get
			{
				return m_title;
			}
		}

		/// <summary>
		/// Comment points to a comment in all languages
		/// </summary>
		public ArrayList Comment
		{
			get
			{
				return m_comment;
			}
		}
		/// <summary>
		/// The vote will be secret
		/// </summary>
		public bool IsSecret
		{
			get
			{
				return m_b_secret;
			}
			set
			{
				m_b_secret = value;
			}
		}
		/// <summary>
		/// Secret flag of the last voting
		/// </summary>
		public bool LastVotingWasSecret
		{
			get
			{
				return m_lastVotingWasSecret;
			}
			set
			{
				m_lastVotingWasSecret = value;
			}
		}
		/// <summary>
		/// Number of people having voted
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
		/// Read only, number of all available options
		/// </summary>
		public int NumberOfOptions
		{
			get
			{
				return m_optionList.Count;
			}
		}
		public ArrayList OptionList
		{
			get
			{
				return m_optionList;
			}
		}
		/// <summary>
		/// The actual state of this one
		/// </summary>
		public VotingItemState State
		{
			get
			{
				return m_state;
			}
			set
			{
				m_state = value;
			}
		}

		/// <summary>
		/// constructor of this voting item
		/// </summary>
		/// <param name="title">Initializes the list with this title, corresponding with this language</param>
		/// <param name="comment">Initializes the comment list with this comment, corresponding with this language</param>
		public VotingItem(string Iso, string title, string comment)
		{
			// The first language passed here becomes the default title and comment, at index 0.
			m_state = VotingItemState.IDLE;

			m_title = new ArrayList();
			LanguageText lt = new LanguageText(Iso, title);
			m_title.Add(lt);

			m_comment = new ArrayList();
			lt = new LanguageText(Iso, comment);
			m_comment.Add(lt);
			
			m_numberOfVotes = 0;
			m_optionList = new ArrayList();
			m_b_secret = false;
		}

		/// <summary>
		/// Title and comment get one entry each, so both lists stay the same length and share
		/// language order.
		/// </summary>
		public void AddLanguage(string Iso, string title, string comment)
		{
			LanguageText lt = new LanguageText(Iso, title);
			m_title.Add(lt);
			lt = new LanguageText(Iso, comment);
			m_comment.Add(lt);

		}

		/// <summary>
		/// Resets the number of votes to zero
		/// </summary>
		public void ResetVotes()
		{
			try
			{
				m_numberOfVotes = 0;
				// Options are cleared here too, so results from the previous count do not add up.
				foreach(VotingOption vi in m_optionList)
				{
					vi.NumberOfVotes = 0;
					// clear the list of people voting for this one
					vi.ClearVotingControls();
				}
			}
			catch(Exception exc)
			{
				throw exc;
			}
		}
		/// <summary>
		/// Does the numbercrunching
		/// </summary>
		/// <param name="votingControlList">The list of all devices that are connected and can vote</param>
		public void CalculateResults(VotingControlList votingControlList)
		{
			try
			{
				// first reset the numbercrunching
				ResetVotes();
				m_numberOfVotes = 0;
	
				foreach (VotingControl vc in votingControlList)
				{
					if (vc.HasVoted)
					{
						// then start counting all controls in the controllist that have voted for this item
						// and count the votes for this item
						m_numberOfVotes++;
						// let the option calulate its own result
						foreach(VotingOption vi in m_optionList)
						{
							if (vi.ID == vc.OptionID)
							{
								vi.NumberOfVotes ++;
								// and insert this voting device into the list of devices voting for this option
								vi.AddVotingControl(vc);
							}
						}
					}
				}
			}
			catch(Exception exc)
			{
				throw exc;
			}
		}

		/// <summary>
		/// Calculates if compared to a compare item has changed.
		/// </summary>
		/// <param name="itemCompair">This item is being compared with this voting item</param>
		/// <returns>0 when equal or a negative number when different</returns>
		public int IsEqual(VotingItem itemCompair)
		{
			// The first difference found decides the code. Title, Comment and Name are compared by
			// their texts.
			try
			{
				/// The title is a language list, it should match this one
				if (TextsDiffer(Title, itemCompair.Title))
				{
					return -1;
				}
	
				/// The number of options should be the same for both items
				if (NumberOfOptions != itemCompair.NumberOfOptions)
				{
					return -2;
				}
				/// The comment also a language list
				if (TextsDiffer(Comment, itemCompair.Comment))
				{
					return -3;
				}
				/// The secretflag
				if (IsSecret != itemCompair.IsSecret)
				{
					return -4;
				}
				/// The number of votes received
				if (NumberOfVotes != itemCompair.NumberOfVotes)
				{
					return -5;
				}

				/// If number of options match, check the options too
				if (NumberOfOptions != itemCompair.NumberOfOptions)
				{
					return -6;
				}
				if (OptionList.Count != itemCompair.OptionList.Count)
				{
					return -7;
				}
				for (int j = 0; j < OptionList.Count; j++)
				{
					VotingOption o1 = (VotingOption)OptionList[j];
					VotingOption o2 = (VotingOption)itemCompair.OptionList[j];
					if (o1.ID != o2.ID)
					{
						return -8;
					}
					if (TextsDiffer(o1.Name, o2.Name))
					{
						return -9;
					}
					if (o1.NumberOfVotes != o2.NumberOfVotes)
					{
						return -10;
					}
					/// Check if all have voted for the same option so that no change was made in the outlook or anywhere
					if (o1.VotingControlList.Count != o2.VotingControlList.Count)
					{
						return -11;
					}
					// Controls are compared by position. The same voters added in a different
					// order give -12.
					for (int u = 0;u < o1.VotingControlList.Count; u++)
					{
						VotingControl vc1 = (VotingControl)o1.VotingControlList[u];
						VotingControl vc2 = (VotingControl)o2.VotingControlList[u];
						if (vc1.ControlID != vc2.ControlID)
						{
							return -12;
						}
					}
				}
				return 0;
			}
			catch(Exception exc)
			{
				throw exc;
			}
		}

		/// <summary>
		/// True when two language lists differ in length or in any text.
		/// </summary>
		private static bool TextsDiffer(ArrayList texts, ArrayList textsCompair)
		{
			if (texts.Count != textsCompair.Count)
			{
				return true;
			}
			for (int i = 0; i < texts.Count; i++)
			{
				if (texts[i].ToString() != textsCompair[i].ToString())
				{
					return true;
				}
			}
			return false;
		}
	} // voting item
}
