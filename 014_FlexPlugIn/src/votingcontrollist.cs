using System.Collections;


namespace FlexPlugIn
{
	/// <summary>
	/// This class is used by each votingcontrol
	/// </summary>
	public class VotingControl
	{
		private int m_controlID;
		private string m_controlName;
		private int m_optionID;
		private bool m_b_hasVoted;
		public int ControlID
		{
			get { return m_controlID; }
			set { m_controlID = value; }
		}
		public string ControlName
		{
			get { return m_controlName; }
			set { m_controlName = value; }
		}
		public int OptionID
		{
			get { return m_optionID; }
			set { m_optionID = value; }
		}
		public bool HasVoted
		{
			get { return m_b_hasVoted; }
			set { m_b_hasVoted = value; }
		}

		public VotingControl(int controlID, string controlName)
		{
			m_controlID = controlID;
			m_controlName = controlName;
			// -1 marks "no option chosen"; option ids compared against it in CalculateResults
			// should not be -1.
			m_optionID = -1;
			m_b_hasVoted = false;
		}
	}
	/// <summary>
	/// This class is used by the voting item. It keeps track of all device that are able to vote.
	/// </summary>
	public class VotingControlList : ArrayList
	{
		/// <summary>
		/// Add a new voting control
		/// </summary>
		/// <param name="controlID"></param>
		/// <param name="controlName"></param>
		/// <returns></returns>
		public VotingControl Add(int controlID, string controlName)
		{
			// Constructing never yields null, so this always adds and returns the new control.
			// Duplicate ids are not rejected.
			VotingControl vc = new VotingControl(controlID, controlName);
			if (null != vc)
			{
				this.Add(vc);
				return vc;
			}
			return null;
		}
		/// <summary>
		/// Find a control with this id
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public VotingControl Find(int id)
		{
			// With duplicate ids, the first one added is returned.
			foreach(VotingControl vc in this)
			{
				if (id == vc.ControlID)
				{
					return vc;
				}
			}
			return null;
		}
		/// <summary>
		/// Set all controls in the list to not voted and with option cleared
		/// </summary>
		public void ResetVotes()
		{
			foreach (VotingControl vc in this)
			{
				vc.HasVoted = false;
				// This restores the same state the constructor sets.
				vc.OptionID = -1;
			}
		}
	} // voting control list
}
