/*
 * Holds a user's id and an online flag, which starts true at construction and can be changed
 * later.
 */
using System.Data.SqlTypes;


namespace FlexPlugIn
{
    public class DBUser
    {
        int m_id;
        bool m_b_online;

        public int Id { get { return m_id; } }
        public bool Online { get { return m_b_online; } set { m_b_online = value; } }

        public DBUser(int id)
        {
            m_id = id;
            m_b_online = true;
        }
    }
}
