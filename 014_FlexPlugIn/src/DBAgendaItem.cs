/*
 * Holds one agenda row: id, name, description, depth and type, plus lft and rgt values that are
 * set after construction. It also carries an optional voting item, which DBAgenda fills in while
 * loading.
 */
using System;

namespace FlexPlugIn
{
    public class DBAgendaItem
    {
        private int m_id;
        private string m_name;
        private string m_description;
        private int m_depth;
        private int m_type;
        private int m_left;
        private int m_right;

        private DBVotingItem m_votingItem;

        public string Name { get { return m_name; } }
        public string Description { get { return m_description; } }
        public int Id { get { return m_id; } }
        public int Depth { get { return m_depth; } }

        public DBVotingItem VotingItem { get { return m_votingItem; } set { m_votingItem = value; } }
        public int Type { get { return m_type; } set { m_type = value; } }
        public int Left { get { return m_left; } set { m_left = value; } }
        public int Right { get { return m_right; } set { m_right = value; } }

        public DBAgendaItem(int id, string name, string description, int depth, int type)
        {
            m_id = id;
            m_name = name;
            m_depth = depth;
            m_description = description;
            // Null marks a plain agenda item; RetrieveAgendaItems assigns a voting item only when
            // the votingitem table has a row for this id.
            m_votingItem = null;
            m_type = type;
        }
    }
}
