/*
 * Describes one voting item: name, description, secrecy, attending delegate count, vote count and
 * a quorum that is either an absolute number or a fraction of attending delegates. New items start
 * with a static quorum of 0.
 */
using System;

namespace FlexPlugIn
{
    public class DBVotingItem
    {
        string m_name;
        string m_description;
        bool m_b_secret;
        int m_numberOfAttendingDelegates;
        double m_quorum;//(static) number of required votes or (relative) fraction of total number of attending delegates.
        bool m_b_staticQuorum;
        int m_numberOfVotes;

        public string Name { get { return m_name; } }
        public string Description { get { return m_description; } }
        public bool IsSecret { get { return m_b_secret; } set { m_b_secret = value; } }
        public int NumberOfDelegates { get { return m_numberOfAttendingDelegates; } set { m_numberOfAttendingDelegates = value; } }
        public int NumberOfVotes { get { return m_numberOfVotes; } set { m_numberOfVotes = value; } }
        /// <summary>
        /// Static quorums are returned as stored. A relative quorum is multiplied by the attending
        /// delegates and rounded with halves to even, so 0.5 with 25 delegates gives 12. The setter
        /// stores the raw value, so a relative quorum reads back differently from what was written.
        /// </summary>
        public double Quorum { get { if (m_b_staticQuorum) return m_quorum; else return Math.Round((m_numberOfAttendingDelegates * m_quorum),0); } set { m_quorum = value; } }
        public bool StaticQuorum { get { return m_b_staticQuorum; } set { m_b_staticQuorum = value; } }

        public DBVotingItem(string name, string description)
        {
            m_name = name;
            m_description = description;
            m_b_secret = false;
            m_numberOfAttendingDelegates = 0;
            m_quorum = 0;
            m_b_staticQuorum = true;
            m_numberOfVotes = 0;
        }
    }
}
