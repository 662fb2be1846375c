/*
 * Models one agenda loaded from the database and tracks which of its items are currently shown and
 * voted on. The constructor takes raw string columns. RetrieveAgendaItems then fills the item
 * list, attaches voting items with their quorum rules and computes MaxQuorum, so NumberOfDelegates
 * must be set before it runs. The navigation methods move the current index and rebuild the
 * current agenda and voting lists, then raise ItemChanged. Listeners then read CurrentItem,
 * NextItem and PreviousItem, which all resolve through GetAgendaItem's bounds check.
 */
using System;
using System.Collections;

using System.Data.SqlTypes;

using System.Data;
using System.Globalization;
using System.ComponentModel;

namespace FlexPlugIn
{
    public class DBAgenda
    {
        private String m_name;
        private int m_id;
        private String m_description;
        private DateTime m_dateCreated;
        private DateTime m_dateLastOpened;
        private ArrayList m_items;
        private String m_status;
        /// <summary>
        /// Position in m_items, not a database id; it starts at 0, so CurrentItem is the first item
        /// once items are loaded.
        /// </summary>
        private int m_currentItemIndex;
        private bool m_staticDelegateList;
        /// <summary>
        /// Selections set by the navigation methods; they hold references to items in m_items.
        /// </summary>
        private ArrayList m_currentAgendaItems;
        private ArrayList m_currentVotingItems;
        private int m_numberOfDelegates;
        /// <summary>
        /// Highest rounded quorum among sub-items that have a voting item, computed by
        /// RetrieveAgendaItems.
        /// </summary>
        private int m_maxQuorum;

        /// <summary>
        /// Raised by both navigation methods after the current selection is rebuilt.
        /// </summary>
        public event m_delItemChanged ItemChanged;
        public event m_delVotingItemOpened VotingItemOpened;
        public event m_delVotingItemClosed VotingItemClosed;
        public delegate void m_delItemChanged();
        public delegate void m_delVotingItemOpened();
        public delegate void m_delVotingItemClosed();

        public String Name { get { return m_name; } }
        public int Id { get { return m_id; } }
        public String Description { get { return m_description; } }
        public DateTime Created { get { return m_dateCreated; } }
        public DateTime LastOpened { get { return m_dateLastOpened; } }
        public String Status { get { return m_status; } }

        public ArrayList AgendaItems { get { return m_items; } }
        /// <summary>
        /// Null when the current index falls outside the item list, for example before items are
        /// loaded; NextItem at the last item and PreviousItem at the first also give null.
        /// </summary>
        public DBAgendaItem CurrentItem { get { return GetAgendaItem(m_currentItemIndex); } }
        public DBAgendaItem NextItem { get { return GetAgendaItem(m_currentItemIndex + 1); } }
        public DBAgendaItem PreviousItem { get { return GetAgendaItem(m_currentItemIndex - 1); } }
        public bool StaticDelegateList { get { return m_staticDelegateList; } }
        public ArrayList CurrentAgendaItems { get { return m_currentAgendaItems; } }
        public ArrayList CurrentVotingItems { get { return m_currentVotingItems; } }
        public int NumberOfDelegates { get { return m_numberOfDelegates; } set { m_numberOfDelegates = value; } }
        public int MaxQuorum { get { return m_maxQuorum; } set { m_maxQuorum = value; } }


        /// <summary>
        /// Only the exact string "1" makes the delegate list static, and a date that fails to parse
        /// is left at DateTime.MinValue without an error.
        /// </summary>
        public DBAgenda(int id, String name, String description, String dateCreated, String dateLastOpened, String status, String staticDelegateList)
        {
            try
            {
                m_currentAgendaItems = new ArrayList();
                m_currentVotingItems = new ArrayList();
                m_name = name;
                m_id = id;
                m_description = description;
                m_staticDelegateList = (staticDelegateList == "1");
                DateTime.TryParse(dateCreated, out m_dateCreated);
                DateTime.TryParse(dateLastOpened, out m_dateLastOpened);
                m_status = status;
                m_items = new ArrayList();
            }
            catch (Exception exception)
            {
                throw exception;
            }
        }

        /// <summary>
        /// Replaces the item list with the rows of SELECT_AGENDAITEMS in returned order, then runs
        /// one query per item for its voting row and, in a second pass, one per item for its
        /// sub-items. Each voting item copies NumberOfDelegates at load time, so a relative quorum
        /// uses the count set before this call.
        /// </summary>
        internal void RetrieveAgendaItems(MySQLConnection connection)
        {
            try
            {
                DataTable dtAgendaItems = connection.executeQuery("CALL SELECT_AGENDAITEMS(" + Id + ");");

                // Clearing first keeps a reload from duplicating items, but the unchanged current
                // index may now point at a different item.
                m_items.Clear();
                //for every agendaitem, create a item and add it to the list:
                foreach (DataRow dataRow in dtAgendaItems.Rows)
                {
                    DBAgendaItem agendaItem = new DBAgendaItem(Int32.Parse(dataRow["id"].ToString()), dataRow["name"].ToString(), dataRow["description"].ToString(), Int32.Parse(dataRow["depth"].ToString()), Int32.Parse(dataRow["type"].ToString()));
                    agendaItem.Left = Int32.Parse(dataRow["lft"].ToString());
                    agendaItem.Right = Int32.Parse(dataRow["rgt"].ToString());
                    //add votingitem if available:
                    DataTable dtVotingItems = connection.executeQuery("select * from votingitem where agendaitem_id=" + dataRow["id"]);
                    DBVotingItem votingItem;
                    // Only the first matching votingitem row is used.
                    if (dtVotingItems.Rows.Count > 0) //is a voting item
                    {
                        votingItem = new DBVotingItem(dtVotingItems.Rows[0]["name"].ToString(), dtVotingItems.Rows[0]["description"].ToString());
                        votingItem.NumberOfDelegates = this.NumberOfDelegates;
                        // quorum_type "0" means the quorum column is an absolute vote count; any
                        // other value means a percentage of attending delegates.
                        votingItem.StaticQuorum = (dtVotingItems.Rows[0]["quorum_type"].ToString() == "0");
                        if (votingItem.StaticQuorum)
                        {
                            double d = 0;
                            dtVotingItems.Rows[0]["quorum"].ToString();
                            // The database writes a decimal point whatever the culture; a failed
                            // parse leaves the quorum at 0.
                            double.TryParse(dtVotingItems.Rows[0]["quorum"].ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out d);
                            votingItem.Quorum = d;
                        }
                        else if (dtVotingItems.Rows[0]["quorum"].ToString() != "")
                        {
                            // A relative quorum arrives as a percentage and is kept as a fraction:
                            // "50" becomes 0.5, and with 40 delegates the Quorum getter later
                            // yields 20.
                            votingItem.Quorum = Double.Parse(dtVotingItems.Rows[0]["quorum"].ToString(), CultureInfo.InvariantCulture) / 100;
                        }
                        else
                        {
                            votingItem.Quorum = 0;
                        }

                        votingItem.IsSecret = dtVotingItems.Rows[0]["secret"].ToString() == "1";
                        agendaItem.VotingItem = votingItem;
                    }


                    m_items.Add(agendaItem);
                }
                // Runs after all items exist, because sub-items are looked up among the loaded
                // items by database id.
                DBAgendaItem lastItem = null;
                int maxQuorum = 0;
                foreach (DBAgendaItem agendaItem in AgendaItems)
                {
                    DataTable dtSubitems = connection.executeQuery("CALL SELECT_SUBAGENDAITEMS(" + agendaItem.Id.ToString() + ")");
                    foreach (DataRow dataRow in dtSubitems.Rows)
                    {
                        if (dataRow["hasVotingItem"].ToString() == "1")
                        {
                            lastItem = this.GetAgendaItemByDatabaseId(Int32.Parse(dataRow["id"].ToString()));
                            if (lastItem.VotingItem.Quorum > maxQuorum)
                            {
                                // A static quorum of 7.6 beats a running maximum of 2 and is
                                // stored as 8. Math.Round rounds halves to even, so 2.5 becomes 2.
                                maxQuorum = Int32.Parse(Math.Round(lastItem.VotingItem.Quorum).ToString());
                            }
                        }
                    }
                }
                this.MaxQuorum = maxQuorum;
            }
            catch (Exception exception)
            {
                throw exception;
            }
        }

        /// <summary>
        /// Returns null for negative positions or any at or past Count, so callers must handle
        /// null.
        /// </summary>
        internal DBAgendaItem GetAgendaItem(int number)
        {
            if (m_items.Count > number && number >= 0)
                return (DBAgendaItem)m_items[number];

            return null;
        }

        /// <summary>
        /// Linear search by database id; returns the first match, or null when none matches.
        /// </summary>
        internal DBAgendaItem GetAgendaItemByDatabaseId(int id)
        {
            foreach (DBAgendaItem item in m_items)
            {
                if (item.Id == id)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Selects a single item by position: the current agenda list holds just that item, the
        /// voting list is left as it was, and ItemChanged fires. A number at or past Count leaves
        /// everything unchanged and raises no event.
        /// </summary>
        internal void GoToAgendaItemByArrayIndex(int number)
        {
            if (m_items.Count > number)
            {
                m_currentItemIndex = number;
                m_currentAgendaItems.Clear();
                m_currentAgendaItems.Add(CurrentItem);
                ItemChanged();
            }
        }

        /// <summary>
        /// Both arguments are "::"-separated id lists whose first token is skipped after empty
        /// tokens are dropped. With "A::12::15" ids 12 and 15 are selected, while "::12::15"
        /// selects only 15. Matches are added in token order, a repeated id is added twice, and ids
        /// with no item are ignored.
        /// </summary>
        internal void GoToAgendaItemByDatabaseIndex(string agendaItemId, string votingItemId)
        {
            //AgendaItems
            string[] agendaItemIDs = agendaItemId.Split(new string[] { "::" }, StringSplitOptions.RemoveEmptyEntries);
            m_currentAgendaItems.Clear();
            bool firstAgendaItem = false;
            // The current index follows the first agenda match.
            for (int i = 1; i < agendaItemIDs.Length; i++)
            {
                foreach (DBAgendaItem item in m_items)
                {
                    if (item.Id.ToString() == agendaItemIDs[i])
                    {
                        m_currentAgendaItems.Add(item);
                        if (!firstAgendaItem)
                        {
                            m_currentItemIndex = m_items.IndexOf(item);
                            firstAgendaItem = true;
                        }
                    }
                }
            }

            //VotingItems
            string[] votingItemIDs = votingItemId.Split(new string[] { "::" }, StringSplitOptions.RemoveEmptyEntries);
            m_currentVotingItems.Clear();
            // Reset so that the first voting match, if any, overrides the index set by the agenda
            // pass.
            firstAgendaItem = false;
            for (int i = 1; i < votingItemIDs.Length; i++)
            {
                foreach (DBAgendaItem item in m_items)
                {
                    if (item.Id.ToString() == votingItemIDs[i])
                    {
                        m_currentVotingItems.Add(item);
                        if (!firstAgendaItem)
                        {
                            m_currentItemIndex = m_items.IndexOf(item);
                            firstAgendaItem = true;
                        }
                    }
                }
            }

            // Raised even when no id matched; both lists are then empty and the index is
            // unchanged.
            ItemChanged();
        }
    }
}
