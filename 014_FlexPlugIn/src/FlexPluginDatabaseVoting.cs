/*
 * Runs an agenda-driven voting session for a host application: it opens agendas stored in MySQL,
 * moves between agenda items, starts, stops or cancels votes, keeps each delegate's choice in the
 * delegatevotes table and reports each change to the host as a named event through
 * FlexPlugInEvent. Calls normally go ConnectToDatabase, OpenAgenda, item navigation, StartVoting,
 * then Vote calls, then StopVoting or CancelVoting, and m_votingState gates them so that the
 * agenda and item can only change while voting is stopped. After a change the matching pages are
 * passed to WebPageSaver.SaveWebPage with a target file under WebGuiDirectory, and the event is
 * raised after the last page of the group. StartVoting launches a background thread that polls
 * vote counts once a second and shares m_votingState, m_agenda and m_onlineUsers with the calling
 * thread. When a priority vote has no majority winner, StopVoting creates run-off items for the
 * leading options and reopens the agenda on them.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Net.Sockets;
using System.Data;
using System.Threading;
using System.Globalization;

using FlexInterop;

namespace FlexPlugIn
{
    public class FlexPlugInDatabaseVoting : FlexPlugInBase, IMySQLConnection
    {
        /// <summary>
        /// Event names passed to the host's FlexPlugInEvent here and listed again by
        /// CreateSynchronizeList; receivers get exactly these strings, so renaming one changes what
        /// every listener sees.
        /// </summary>
        public const string EVENT_AGENDAOPENED = "agendaopen";
        public const string EVENT_AGENDACLOSED = "agendaclose";
        public const string EVENT_AGENDAITEMCHANGED = "agendaItemChanged";
        public const string EVENT_AGENDAITEMSTATUSCHANGED = "agendaitemstatuschanged";
        public const string EVENT_VOTE = "vote";
        public const string EVENT_VOTINGSTARTED = "start";
        public const string EVENT_VOTINGSTOPPED = "stop";
        public const string EVENT_QUORUMREACHED = "quorumreached";
        public const string EVENT_QUORUMCHANGED = "quorumchanged";
        public const string EVENT_AGENDAITEMHANDLED = "itemhandled";
        public const string EVENT_VOTINGITEMALREADYHANDLED = "votingitemalreadyhandled";
        public const string EVENT_NEWPASSWORDNEEDED = "newpasswordneeded";
        public const string EVENT_MYSQLINFO = "mysqlinfo";
        public const string EVENT_MYSQLERROR = "mysqlerror";
        public const string EVENT_MYSQLSTATE = "mysqlstate";
        public const string EVENT_MYSQLWATCHDOG = "mysqlwatch";
        public const string EVENT_VOTINGPROGRESS = "votingprogress";

        /// <summary>
        /// Created and opened by ConnectToDatabase, which passes this object as the
        /// IMySQLConnection receiving the connection's Info, Error, State, Exception and Watchdog
        /// callbacks; null until then, so every query method needs a prior connect.
        /// </summary>
        private MySQLConnection m_connection;
        /// <summary>
        /// Result of the last open(); GetAgendas returns an empty list and OpenAgenda does nothing
        /// while it is false.
        /// </summary>
        private bool m_connected;

        /// <summary>
        /// Replaced by every OpenAgenda, including a reopen of the same agenda; null before the
        /// first one, and methods such as SetAgendaItem, StartVoting and CancelVoting then fail
        /// into their catch blocks.
        /// </summary>
        private DBAgenda m_agenda;

        /// <summary>
        /// STOPPED, STARTED or STARTEDMANUALLY; written by StartVoting, StopVoting, CancelVoting,
        /// UpdateOnlineUsersVoting and Dispose, and read on each pass by the progress thread to
        /// decide when to exit.
        /// </summary>
        private VOTINGSTATE m_votingState;
        /// <summary>
        /// Set when StartVoting meets an already handled voting item; while it is true the next
        /// StartVoting call restarts that item instead of refusing, and an item change, a stop or a
        /// cancel clears it.
        /// </summary>
        private bool m_b_waitingForConfirmation;

        /// <summary>
        /// DBUser entries for connected delegates. During voting a leaving user is kept with Online
        /// false so vote rows and counts stay stable; StopVoting and CancelVoting drop those
        /// entries afterwards.
        /// </summary>
        private ArrayList m_onlineUsers;

        /// <summary>
        /// Writes each page handed to the private compilePHPPage to its target file.
        /// </summary>
        private WebPageSaver m_wps;

        private Mutex m_mutex;

        /// <summary>
        /// Base URL that page names and query strings are appended to; ConnectToDatabase and every
        /// later page refresh read it, so it has to be set before connecting.
        /// </summary>
        private string m_webGuiURL;
        /// <summary>
        /// Target folder, joined to file names by plain concatenation, so it needs its trailing
        /// separator.
        /// </summary>
        private string m_webGuiDirectory;

        /// <summary>
        /// Checked by a failed progress thread before it starts a replacement, so that no new
        /// thread appears after Dispose.
        /// </summary>
        private bool m_b_isDisposed;

        public VOTINGSTATE VotingState 
        { 
            get
            {
                return m_votingState;
            }
        }

        /// <summary>
        /// Null before the first OpenAgenda and a fresh object after each one, so a reference held
        /// by a caller goes stale on reopen.
        /// </summary>
        public DBAgenda CurrentAgenda
        {
            get
            {
                return m_agenda;
            }
        }

        /// <summary>
        /// Returns the live list itself, so a caller that changes it also changes what the quorum
        /// and progress calculations count.
        /// </summary>
        public ArrayList OnlineUsers
        {
            get
            {
                return m_onlineUsers;
            }
        }

        public MySQLConnection Connection
        {
            get
            {
                return m_connection;
            }
        }

        public string WebGuiUrl
        {
            get
            {
                return m_webGuiURL;
            }
            set
            {
                m_webGuiURL = value;
            }
        }

        public string WebGuiDirectory
        {
            get
            {
                return m_webGuiDirectory;
            }
            set
            {
                m_webGuiDirectory = value;
            }
        }

        public FlexPlugInDatabaseVoting(IFlexPlugIn iFlexPlugIn, Control parentControl) :
            base(iFlexPlugIn, parentControl)
        {
            // Only sets defaults; nothing touches the database or the web folder until
            // ConnectToDatabase. A failure is reported through the host instead of being thrown.
            try
            {
                m_b_isDisposed = false;
                m_connected = false;
                m_votingState = VOTINGSTATE.STOPPED;
                m_b_waitingForConfirmation = false;

                m_onlineUsers = new ArrayList();

                m_wps = new WebPageSaver();

                // Defaults that the WebGuiUrl and WebGuiDirectory setters can replace before
                // ConnectToDatabase first uses them.
                m_webGuiURL = "http://localhost/web/php/";
                m_webGuiDirectory = @"C:\Program Files\obrevex\web\";
            }
            catch (Exception e)
            {
                m_iFlexPlugIn.FlexPlugInError((FlexPlugInBase)this, "Error while instantiating flexplugindatabasevoting!", e.Message);
            }
        }
        public override string Type()
        {
            return("voting");
        }

        public override string Version()
        {
            return("0.01 - 2007/04/30");
        }

        public override string Author()
        {
            return("XYZ");
        }

        public override string Description()
        {
            return("Flex plugin - Voting control");
        }

        /// <summary>
        /// The disposed flag is set before closing, so a failing progress thread does not start a
        /// new one; the stopped state ends its loop.
        /// </summary>
        public override bool Dispose()
        {
            try
            {
                m_b_isDisposed = true;
                m_votingState = VOTINGSTATE.STOPPED;
                if (m_connection != null)
                {
                    m_connection.close();
                    m_connection.Dispose();
                }               
            }
            catch (Exception e)
            {
                m_iFlexPlugIn.FlexPlugInError((FlexPlugInBase)this, "Exception error in FlexPlugInDatbaseVoting.Dispose", e.ToString());
            }
            
            return true;
        }

        /// <summary>
        /// Prepares a value for a quoted MySQL string literal. Backslashes are doubled first so the
        /// ones added for quotes are not doubled again: O'Neil becomes O\'Neil, and a\"b becomes
        /// a\\\"b. Null gives an empty string.
        /// </summary>
        private static string EscapeSql(object value)
        {
            if (value == null)
            {
                return "";
            }
            return value.ToString().Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("'", "\\'");
        }

        /// <summary>
        /// Marks a returning user online or appends a new DBUser, so AddUser never adds a second
        /// entry for an id the list already holds.
        /// </summary>
        public void AddUser(int id)
        {
            try
            {
                bool found = false;
                for (int i = 0; i < m_onlineUsers.Count; i++)
                {
                    if (((DBUser)m_onlineUsers[i]).Id == id)
                    {
                        ((DBUser)m_onlineUsers[i]).Online = true;
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    m_onlineUsers.Add(new DBUser(id));
                }

                // While a vote runs, a newcomer also needs a vote row on every voting sub-item,
                // because Vote only updates an existing row and never inserts one.
                if (VotingState == VOTINGSTATE.STARTED || VotingState == VOTINGSTATE.STARTEDMANUALLY)
                {
                    DataTable dt;
                    int counter = 0;
                    DataTable result;
                    foreach (DBAgendaItem ai in m_agenda.CurrentVotingItems)
                    {
                        dt = m_connection.executeQuery("CALL SELECT_SUBAGENDAITEMS(" + ai.Id + ")");
                        foreach (DataRow dr in dt.Rows)
                        {
                            if (dr["hasVotingItem"].ToString() == "1")
                            {
                                // The row is inserted only when the count query returns 0, so a
                                // user who reconnects during the vote keeps the row and any choice
                                // already recorded.
                                if (m_agenda.StaticDelegateList == true)
                                {
                                    result = m_connection.executeQuery("select count(id) from delegatevotes where votingitem_id=" + dr["id"] + " and user_id=" + id.ToString());
                                    if ((result.Rows.Count > 0) && (result.Rows[0][0].ToString() == "0"))
                                    {
                                        m_connection.executeQuery("insert into delegatevotes(id,votingitem_id,votingoption_id,user_id,date_voted) values(null," + dr["id"].ToString() + ",null," + id.ToString() + ",now())");
                                    }

                                }
                                // The delegate count is the number of rows for the item, chosen
                                // option or not; e.g. 12 rows give NumberOfDelegates 12.
                                result = m_connection.executeQuery("select count(id) as quorum from delegatevotes where votingitem_id=" + dr["id"]);
                                m_agenda.GetAgendaItemByDatabaseId(int.Parse(dr["id"].ToString())).VotingItem.NumberOfDelegates = int.Parse(result.Rows[0]["quorum"].ToString());
                                counter++;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                m_iFlexPlugIn.FlexPlugInError((FlexPlugInBase)this, "Error while adding user!", e.Message);
            }
        }

        /// <summary>
        /// Only the first entry with this id is touched; an unknown id does nothing.
        /// </summary>
        public void RemoveUser(int id)
        {
            try
            {
                for (int i = 0; i < m_onlineUsers.Count; i++)
                {
                    if (((DBUser)m_onlineUsers[i]).Id == id)
                    {
                        // Outside voting the entry goes at once; during voting it is only marked
                        // offline so its vote rows and the counts taken at start stay as they are,
                        // and StopVoting or CancelVoting remove it later.
                        if ((m_votingState != VOTINGSTATE.STARTED) && (m_votingState != VOTINGSTATE.STARTEDMANUALLY))
                        {
                            m_onlineUsers.RemoveAt(i);
                        }
                        else
                        {
                            ((DBUser)m_onlineUsers[i]).Online = false;
                        }
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                m_iFlexPlugIn.FlexPlugInError((FlexPlugInBase)this, "Error while removing user", e.Message);
            }
        }


        /// <summary>
        /// Saves the eight base pages without any event, then replaces any existing connection.
        /// compilePHPPage catches and reports its own failures, so a page that cannot be saved does
        /// not stop the connect.
        /// </summary>
        public void ConnectToDatabase(string server, int port, string username, string password, string database)
        {
            try
            {
                compilePHPPage(m_webGuiURL + "agenda.php?agendaControl=1", m_webGuiDirectory + "c_agenda_c.php", "", null, null, "");
                compilePHPPage(m_webGuiURL + "agenda.php?agendaControl=0", m_webGuiDirectory + "c_agenda.php", "", null, null, "");
                compilePHPPage(m_webGuiURL + "voting.php", m_webGuiDirectory + "c_voting.php", "", null, null, "");
                compilePHPPage(m_webGuiURL + "ajax-votingitems.php", m_webGuiDirectory + "c_ajax-votingitems.php", "", null, null, "");
                compilePHPPage(m_webGuiURL + "ajax-detailed-votingresults.php", m_webGuiDirectory + "c_ajax-detailed-votingresults.php", "", null, null, "");
                compilePHPPage(m_webGuiURL + "ajax-votingresults.php", m_webGuiDirectory + "c_ajax-votingresults.php", "", null, null, "");
                compilePHPPage(m_webGuiURL + "votingresults.php", m_webGuiDirectory + "c_votingresults.php", "", null, null, "");
                compilePHPPage(m_webGuiURL + "delegates.php", m_webGuiDirectory + "c_delegates.php", "", null, null, "");

                // The old connection is closed and disposed before the new one is made, so only
                // one connection object is held at a time.
                if (m_connection != null || m_connected == true)
                {
                    m_connection.close();
                    m_connection.Dispose();
                    m_connection = null;
                }
                // Passing this makes the plug-in the receiver of the connection's callbacks in the
                // IMySQLConnection region at the end.
                m_connection = new MySQLConnection(this);
                m_connection.start(server, username, password, database, port);
                m_connected = m_connection.open();
            }
            catch (Exception e)
            {
                m_iFlexPlugIn.FlexPlugInError((FlexPlugInBase)this, "Exception error in FlexPlugInDatabaseVoting.ConnectToDatabase", e.ToString());
            }
        }

        /// <summary>
        /// Returns one DBAgenda per agenda row, or an empty list when not connected or when any
        /// query or parse fails.
        /// </summary>
        public ArrayList GetAgendas()
        {
            try
            {
                if (m_connected)
                {
                    ArrayList retValues = new ArrayList();
                    DataTable dt = m_connection.executeQuery("select * from agenda");
                    foreach (DataRow dr in dt.Rows)
                    {
                        retValues.Add(new DBAgenda(int.Parse(dr["id"].ToString()), dr["name"].ToString(), dr["description"].ToString(), dr["date_created"].ToString(), dr["date_last_opened"].ToString(), dr["status"].ToString(), dr["static_delegatelist"].ToString()));
                    }
                    return retValues;
                }
            }
            catch (Exception e)
            {
                
                m_iFlexPlugIn.FlexPlugInError((FlexPlugInBase)this, "Exception error in FlexPlugInDatabaseVoting.GetAgendas", e.ToString());
            }
            return new ArrayList();
        }

        /// <summary>
        /// Runs only while voting is stopped and a connection is open; otherwise the call does
        /// nothing. A missing agenda id makes Rows[0] throw before m_agenda is replaced, so the
        /// previous agenda stays loaded and the error is reported.
        /// </summary>
        public void OpenAgenda(int id)
        {
            try
            {
                if ((m_votingState == VOTINGSTATE.STOPPED) && (m_connected == true))
                {
                    bool currentAgendaIsOpened = false;
                    ArrayList currentAgendaItems = null;                 
                    ArrayList currentVotingItems = null;

                    // Reopening the agenda that is already loaded keeps the position: its current
                    // agenda and voting items are saved here and restored after the items are
                    // reloaded below.
                    if (m_agenda != null && id == m_agenda.Id)
                    {
                        currentAgendaIsOpened = true;
                        currentAgendaItems = m_agenda.CurrentAgendaItems;
                        currentVotingItems = m_agenda.CurrentVotingItems;
                    }

                    DataTable dt = m_connection.executeQuery("select * from agenda where id=" + id);
                    DataTable sdl = m_connection.executeQuery("CALL SELECT_STATIC_DELEGATELIST(" + id + ")");
                    DataRow dr = dt.Rows[0];
                    m_agenda = new DBAgenda(int.Parse(dr["id"].ToString()), dr["name"].ToString(), dr["description"].ToString(), dr["date_created"].ToString(), dr["date_last_opened"].ToString(), dr["status"].ToString(), dr["static_delegatelist"].ToString());
                    // Counts only rows whose allowed_to_vote is "1"; e.g. 25 listed delegates of
                    // whom 3 may not vote give 22.
                    m_agenda.NumberOfDelegates = 0;
                    foreach (DataRow sdlrow in sdl.Rows)
                    {
                        if (sdlrow["allowed_to_vote"].ToString() == "1")
                        {
                            m_agenda.NumberOfDelegates++;
                        }
                    }
                    // The handler is attached before the items are loaded and before any
                    // navigation on the new agenda.
                    m_agenda.ItemChanged+=new DBAgenda.m_delItemChanged(m_agenda_ItemChanged);
                    m_agenda.RetrieveAgendaItems(m_connection);
                    FlexArgList fal = new FlexArgList();                    
                    fal.Add("id", "" + m_agenda.Id);
                    fal.Add("title", m_agenda.Name);
            
                    //Create a static Agenda Page
                    compilePHPPage(m_webGuiURL + "agenda.php?agenda_id=" + m_agenda.Id + "&agendaControl=1", m_webGuiDirectory + "c_agenda_c.php","", null, null, "");
                    // The agenda-opened event is raised only after the second page's save attempt,
                    // so both agenda pages have been written when listeners hear of it.
                    compilePHPPage(m_webGuiURL + "agenda.php?agenda_id=" + m_agenda.Id + "&agendaControl=0",m_webGuiDirectory + "c_agenda.php", EVENT_AGENDAOPENED, this, fal, "Agenda \"" + m_agenda.Name + "\" has been opened");                             

                    m_votingState = VOTINGSTATE.STOPPED;                    

                    if (currentAgendaIsOpened == true)
                    {
                        // Rebuilds the saved positions as id strings with a leading 0 token and
                        // trailing separators, e.g. items 5 and 7 give "0::5::7::", the form
                        // passed to GoToAgendaItemByDatabaseIndex here.
                        string agendaItemIds = "0::";
                        foreach (DBAgendaItem ai in currentAgendaItems)
                        {
                            agendaItemIds += ai.Id.ToString() + "::";
                        }
                        string votingItemIds = "0::";
                        foreach (DBAgendaItem ai in currentVotingItems)
                        {
                            votingItemIds += ai.Id.ToString() + "::";
                        }

                        m_agenda.GoToAgendaItemByDatabaseIndex(agendaItemIds, votingItemIds);
                    }
                    else
                    {
                        // A different agenda, or the first one opened, starts at array position 0.
                        m_agenda.GoToAgendaItemByArrayIndex(0);
                    }                   
                }
            }
            catch (Exception e)
            {
                m_iFlexPlugIn.FlexPlugInError((FlexPlugInBase)this, "Exception error in FlexPlugInDatabaseVoting.OpenAgenda", e.ToString());
            }                       
        }

        /// <summary>
        /// Runs when the agenda reports an item change: it clears any pending already-handled
        /// confirmation, builds the item ids for the event, saves the five voting pages for the new
        /// voting items and raises EVENT_AGENDAITEMCHANGED after the last one.
        /// </summary>
        private void m_agenda_ItemChanged()
        {
            try
            {
                m_b_waitingForConfirmation = false;
                FlexArgList fal = new FlexArgList();
                string ids = "";

                // One current item sends its bare id; several are joined with "::" and the
                // trailing pair cut off, e.g. 4 and 9 give "4::9"; none gives an empty value.
                if (m_agenda.CurrentAgendaItems.Count == 1)
                {
                    fal.Add("agendaItemId", "" + ((DBAgendaItem)m_agenda.CurrentAgendaItems[0]).Id);
                }
                else
                {
                    if (m_agenda.CurrentAgendaItems.Count > 1)
                    {
                        //This is the frontpage, so we only want to know the ids of the agendaitems
                        foreach (DBAgendaItem ai in m_agenda.CurrentAgendaItems)
                        {
                            ids += ai.Id + "::";
                        }
                        ids = ids.Substring(0, ids.Length - 2);
                    }
                    fal.Add("agendaItemId", ids);
                }

                ids = "";
                if (m_agenda.CurrentVotingItems.Count == 1)
                {
                    fal.Add("votingItemId", "" + ((DBAgendaItem)m_agenda.CurrentVotingItems[0]).Id);
                }
                else
                {
                    if (m_agenda.CurrentVotingItems.Count > 1)
                    {
                        //This is the frontpage, so we only want to know the ids of the votingitems
                        foreach (DBAgendaItem ai in m_agenda.CurrentVotingItems)
                        {
                            ids += ai.Id + "::";
                        }
                        ids = ids.Substring(0, ids.Length - 2);
                    }
                    fal.Add("votingItemId", ids);
                }

                string serverside = "M";
                foreach (DBAgendaItem ai in m_agenda.CurrentAgendaItems)
                {   
                    serverside += "::" + ai.Id;
                }
                // Page queries use a leading M token with "::" before each id, e.g. voting items 4
                // and 9 give "M::4::9", and plain "M" when there are none.
                string votingitems = "M";
                foreach (DBAgendaItem vi in m_agenda.CurrentVotingItems)
                {
                    votingitems += "::" + vi.Id;
                }
                // Name and description come from the first current agenda item, or are empty when
                // there is none.
                if (m_agenda.CurrentAgendaItems.Count > 0)
                {
                    fal.Add("itemName", ((DBAgendaItem)m_agenda.CurrentAgendaItems[0]).Name);
                    fal.Add("itemDescription", ((DBAgendaItem)m_agenda.CurrentAgendaItems[0]).Description);
                }
                else
                {
                    fal.Add("itemName", "");
                    fal.Add("itemDescription", "");
                }
                // Only the last page raises the event, so listeners are told after all five saves
                // were attempted.
                compilePHPPage(m_webGuiURL + "voting.php?id=" + votingitems, m_webGuiDirectory + "c_voting.php", "", null, null, "");
                compilePHPPage(m_webGuiURL + "ajax-votingitems.php?id=" + votingitems, m_webGuiDirectory + "c_ajax-votingitems.php", "", null, null, "");
                compilePHPPage(m_webGuiURL + "ajax-detailed-votingresults.php?id=" + votingitems, m_webGuiDirectory + "c_ajax-detailed-votingresults.php", "", null, null, "");
                compilePHPPage(m_webGuiURL + "ajax-votingresults.php?id=" + votingitems, m_webGuiDirectory + "c_ajax-votingresults.php", "", null, null, "");
                compilePHPPage(m_webGuiURL + "votingresults.php?id=" + votingitems, m_webGuiDirectory + "c_votingresults.php", EVENT_AGENDAITEMCHANGED, this, fal, "Current agenda item: " + m_agenda.CurrentItem.Name + " with depth: " + m_agenda.CurrentItem.Depth);
            }
            catch (Exception e)
            {
                m_iFlexPlugIn.FlexPlugInError((FlexPlugInBase)this, "Exception error in FlexPlugInDatabaseVoting.ItemChanged", e.ToString());
            }
        }

        /// <summary>
        /// Unpacks an object[] of exactly five values: page URL, target file, event name,
        /// FlexArgList and info text. Any other length does nothing and a wrong element type is
        /// caught and reported; the event, if named, always comes from this plug-in.
        /// </summary>
        public void compilePHPPage(object arg)
        {
            try
            {
                object[] op = (object[])arg;
                if (op.Length == 5)
                {
                    compilePHPPage(op[0].ToString(), op[1].ToString(), op[2].ToString(), (FlexPlugInBase)this, (FlexArgList)op[3], op[4].ToString());
                }
            }
            catch (Exception e)
            {
                m_iFlexPlugIn.FlexPlugInError((FlexPlugInBase)this, "Exception error in FlexPlugInDatabaseVoting.CompilePHPPage", e.ToString());
            }
        }

        /// <summary>
        /// Saves first and raises the event only when a name is given. If saving throws, the event
        /// is skipped and the exception reported, and nothing is rethrown, so callers carry on with
        /// their next page.
        /// </summary>
        private void compilePHPPage(string page, string compiledPage, string eventToThrow, FlexPlugInBase flexplugin, FlexArgList arglist, string info)
        {
            try
            {
                m_wps.SaveWebPage(page, compiledPage);
                if (eventToThrow != "")
                {
                    m_iFlexPlugIn.FlexPlugInEvent(flexplugin, eventToThrow, arglist, info);
                }
            }
            catch (Exception e)
            {
                m_iFlexPlugIn.FlexPlugInError((FlexPlugInBase)this, "Exception error in FlexPlugInDatabaseVoting.CompilePHPPage", e.ToString());
            }
        }


        /// <summary>
        /// Ignored while a vote runs, so the items being voted on cannot change under it; both
        /// strings go unchanged to GoToAgendaItemByDatabaseIndex.
        /// </summary>
        public void SetAgendaItem(string agendaItemId, string votingItemId)
        {
            try
            {
                if (VotingState == VOTINGSTATE.STOPPED)
                {
                    m_agenda.GoToAgendaItemByDatabaseIndex(agendaItemId, votingItemId);                    
                }
            }
            catch (Exception e)
            {
                m_iFlexPlugIn.FlexPlugInError((FlexPlugInBase)this, "Exception error in FlexPlugInDatabaseVoting.SetAgendaItem", e.ToString());
            }
        }

        /// <summary>
        /// Closes a parent voting item once all its sub-items are handled. A row whose id equals
        /// the parent's own id is left out of the test, so the parent's own status cannot block it,
        /// and a parent with no sub-item rows counts as handled. Each parent that passes gets
        /// SET_AGENDAITEM_HANDLED and one EVENT_AGENDAITEMHANDLED.
        /// </summary>
        private void checkStates()
        {
            try
            {
                DataTable dd;
                foreach (DBAgendaItem currentItem in m_agenda.CurrentVotingItems)
                {
                    bool allHandled = false;
                    dd = m_connection.executeQuery("CALL SELECT_SUBAGENDAITEMS(" + currentItem.Id + ")");
                    allHandled = true;
                    foreach (DataRow d in dd.Rows)
                    {
                        if (d["status"].ToString() != "handled")
                        {
                            if (currentItem.Id.ToString() != d["id"].ToString())
                            {
                                if (currentItem.Id.ToString() != d["id"].ToString())
                                {
                                    allHandled = false;
                                }
                            }
                        }
                    }
                    if (allHandled == true)
                    {
                        m_connection.executeQuery("CALL SET_AGENDAITEM_HANDLED(" + currentItem.Id + ")");
                        FlexArgList fal = new FlexArgList();
                        fal.Add("agendaitem", currentItem.Id.ToString());
                        m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_AGENDAITEMHANDLED, fal, "an item has been handled");
                    }
                }
            }
            catch (Exception e)
            {
                m_iFlexPlugIn.FlexPlugInError((FlexPlugInBase)this, "Exception error in FlexPlugInDatabaseVoting.checkStates", e.ToString());
            }
        }
        /// <summary>
        /// Moves to the next item in agenda order; past the last one nothing changes.
        /// </summary>
        public void NextAgendaItem()
        {
            try
            {
                DBAgendaItem item = m_agenda.NextItem;
                // NextItem is a reference, so IndexOf turns it into the array position that the
                // index-based navigation expects.
                if (item != null) m_agenda.GoToAgendaItemByArrayIndex(m_agenda.AgendaItems.IndexOf(item));
            }
            catch (Exception e)
            {
                m_iFlexPlugIn.FlexPlugInError((FlexPlugInBase)this, "Exception error in FlexPlugInDatabaseVoting.NextAgendaItem", e.ToString());
            }
        }

        /// <summary>
        /// Mirror of NextAgendaItem: when PreviousItem is null nothing changes.
        /// </summary>
        public void PreviousAgendaItem()
        {
            try
            {
                DBAgendaItem item = m_agenda.PreviousItem;
                if (item != null) m_agenda.GoToAgendaItemByArrayIndex(m_agenda.AgendaItems.IndexOf(item));
            }
            catch (Exception e)
            {
                m_iFlexPlugIn.FlexPlugInError((FlexPlugInBase)this, "Exception error in FlexPlugInDatabaseVoting.PreviousAgendaItem", e.ToString());
            }
        }


        /// <summary>
        /// Records a choice only while voting runs. The vote string is "item:option", e.g. "12:3";
        /// empty parts are dropped by the split, so "12::3" also gives two parts. Returns false
        /// when voting is stopped, the string does not give exactly two integers, userId is 0 or an
        /// exception occurs, and true otherwise, even if no row was changed.
        /// </summary>
        public bool Vote(string vote, int userId)
        {
            try
            {
                if ((m_votingState == VOTINGSTATE.STARTED) || (m_votingState == VOTINGSTATE.STARTEDMANUALLY))
                {
                    string[] votes = vote.Split(":".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    int votingItemId, votingOptionId;

                    if (votes.Length == 2 && userId != 0 && int.TryParse(votes[0], out votingItemId) && int.TryParse(votes[1], out votingOptionId))
                    {
                        DataTable dt_result = m_connection.executeQuery("select votingoption_id from delegatevotes where votingitem_id=" + votes[0] + " and user_id=" + userId);

                        // A user can vote only with exactly one existing row for the item.
                        // Choosing the option already stored clears it: a second "12:3" sets
                        // votingoption_id to null and the event reports an empty option.
                        if (dt_result.Rows.Count == 1)
                        {
                            if (dt_result.Rows[0]["votingoption_id"].ToString() != votes[1])
                            {
                                m_connection.executeQuery("update delegatevotes set votingoption_id=" + votes[1] + ",date_voted=now() where votingitem_id=" + votes[0] + " and user_id=" + userId);
                            }
                            else
                            {
                                m_connection.executeQuery("update delegatevotes set votingoption_id=null,date_voted=now() where votingitem_id=" + votes[0] + " and user_id=" + userId);
                                votes[1] = "";
                            }
                        
                            FlexArgList fal = new FlexArgList();
                            fal.Add("userid", userId.ToString());
                            fal.Add("votingitem", votes[0]);
                            fal.Add("votingoption", votes[1]);
                            m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_VOTE, fal, "A vote has been cast");
                        }
                        return true;
                    }
                    return false;
                }
                return false;
            }
            catch (Exception e)
            {
                m_iFlexPlugIn.FlexPlugInError((FlexPlugInBase)this, "Exception error in FlexPlugInDatabaseVoting.Vote", e.ToString());
            }
            return false;
        }

        /// <summary>
        /// Stores the vote under originalUserId and, only when Vote returns true and the two ids
        /// differ, raises an extra vote event under userId with the item and option parsed here.
        /// </summary>
        public void VoteForPerson(string vote, int userId, int originalUserId)
        {
            try
            {
                string[] votes = vote.Split(":".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                if (Vote(vote, originalUserId) && userId != originalUserId)
                {
                    FlexArgList fal = new FlexArgList();
                    fal = new FlexArgList();
                    fal.Add("userid", userId.ToString());
                    fal.Add("votingitem", votes[0]);
                    fal.Add("votingoption", votes[1]);
                    m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_VOTE, fal, "A vote has been cast");
                }
                
            }
            catch (Exception e)
            {
                m_iFlexPlugIn.FlexPlugInError((FlexPlugInBase)this, "Exception error in FlexPlugInDataBaseVoting.VoteForPerson", e.ToString());
            }

        }
        /// <summary>
        /// Casts the same vote for every member of the group, each through Vote, so each member's
        /// stored choice toggles on its own. When the caller is not a member, one extra vote event
        /// is raised under the caller's id. There is no catch, so query and parse failures reach
        /// the caller, and a vote string with fewer than two parts throws at votes[1] in that case.
        /// </summary>
        public void VoteForGroup(string vote, int userId,int groupId)
        {
            DataTable dt = m_connection.executeQuery("select u.* from user as u,delegategroup as dg,delegatespergroup as dpg where dpg.delegategroup_id = dg.id and dpg.delegate_id = u.id and dg.id=" + groupId);
            bool found = false;
            foreach(DataRow dr in dt.Rows)
            {
                if (dr["id"].ToString() == userId.ToString())
                {
                    found = true;
                }
                Vote(vote,int.Parse(dr["id"].ToString()));
            }
            if (!found)
            {
                string[] votes = vote.Split(":".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                FlexArgList fal = new FlexArgList();
                fal = new FlexArgList();
                fal.Add("userid", userId.ToString());
                fal.Add("votingitem", votes[0]);
                fal.Add("votingoption", votes[1]);
                m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_VOTE, fal, "A vote has been cast");
            }
        }

        /// <summary>
        /// Same pattern as VoteForGroup over m_onlineUsers, which during a vote still holds users
        /// marked offline, so they are voted for too.
        /// </summary>
        public void VoteForAll(string vote, int userId)
        {
            bool found = false;
            foreach (DBUser dr in m_onlineUsers)
            {
                if (userId == dr.Id)
                {
                    found = true;
                }
                Vote(vote, dr.Id);
            }
            if (!found)
            {
                string[] votes = vote.Split(":".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                FlexArgList fal = new FlexArgList();
                fal = new FlexArgList();
                fal.Add("userid", userId.ToString());
                fal.Add("votingitem", votes[0]);
                fal.Add("votingoption", votes[1]);
                m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_VOTE, fal, "A vote has been cast");
            }
        }

        /// <summary>
        /// Prepares each voting sub-item of the current voting items, then starts the vote and the
        /// progress thread. Each item not yet handled gets a new start date and its old votes
        /// deleted. An already handled item makes the first call refuse with
        /// EVENT_VOTINGITEMALREADYHANDLED; a second call while m_b_waitingForConfirmation is still
        /// true counts as confirmation and restarts it. manualEntrance only chooses STARTEDMANUALLY
        /// and the manual flag.
        /// </summary>
        public void StartVoting(bool manualEntrance)
        {
            try
            {
                DataTable divisionArray;
                int counter = 0;
                DataTable dt;
                bool allHandled = true;

                foreach (DBAgendaItem currentItem in m_agenda.CurrentVotingItems)
                {
                    divisionArray = m_connection.executeQuery("CALL SELECT_SUBAGENDAITEMS(" + currentItem.Id + ")");
                    dt = null;
                    foreach (DataRow dr in divisionArray.Rows)
                    {
                        if (dr["hasVotingItem"].ToString() == "1")
                        {
                            dt = m_connection.executeQuery("select status from votingitem where agendaitem_id=" + dr["id"]);
                            if (dt.Rows[0]["status"].ToString() != "handled" || m_b_waitingForConfirmation == true)
                            {
                                m_connection.executeQuery("update votingitem set date_started=now() where agendaitem_id=" + dr["id"]);
                                // Deleting before inserting leaves each online user with exactly
                                // one empty row under a static delegate list, the single row Vote
                                // needs.
                                m_connection.executeQuery("delete from delegatevotes where votingitem_id=" + dr["id"]);
                                if (m_agenda.StaticDelegateList == true)
                                {
                                    foreach (DBUser d in m_onlineUsers)
                                    {
                                        m_connection.executeQuery("insert into delegatevotes(id,votingitem_id,votingoption_id,user_id,date_voted) values(null," + dr["id"].ToString() + ",null," + d.Id.ToString() + ",now())");
                                    }
                                }

                                // Rows counted after the inserts become NumberOfDelegates and
                                // NumberOfVotes starts at 0; e.g. 18 online users give 18.
                                dt = m_connection.executeQuery("select count(id) as quorum from delegatevotes where votingitem_id=" + dr["id"]);
                                m_agenda.GetAgendaItemByDatabaseId(int.Parse(dr["id"].ToString())).VotingItem.NumberOfDelegates = int.Parse(dt.Rows[0]["quorum"].ToString());
                                m_agenda.GetAgendaItemByDatabaseId(int.Parse(dr["id"].ToString())).VotingItem.NumberOfVotes = 0;
                                counter++;
                            }
                            else
                            {
                                //The voting item was not counted
                                counter = 0;
                                // Breaking here and at the outer check leaves later items
                                // untouched, and the zeroed counter keeps the start block below
                                // from running.
                                allHandled = false;
                                if (m_b_waitingForConfirmation == false)
                                {
                                    m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_VOTINGITEMALREADYHANDLED, null, "A votingitem has already been handled");
                                }
                                m_b_waitingForConfirmation = true;
                                break;
                            }
                        }
                    }
                    if (allHandled == false)
                    {
                        break;
                    }
                }

                // Voting starts only when nothing was refused and at least one sub-item had a
                // voting item; an item with no voting sub-items leaves the state STOPPED and
                // raises no event.
                if ((allHandled == true) && (counter > 0))
                {
                    m_b_waitingForConfirmation = false;
                    FlexArgList fal = new FlexArgList();
                    if (manualEntrance)
                    {
                        fal.Add("manual", "true");
                        m_votingState = VOTINGSTATE.STARTEDMANUALLY;
                    }
                    else
                    {
                        fal.Add("manual", "false");
                        m_votingState = VOTINGSTATE.STARTED;
                    }
                    m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_VOTINGSTARTED, fal, "Voting has started with " + counter + " items");
                    // Each successful start launches a new progress thread, which runs until the
                    // state leaves STARTED and STARTEDMANUALLY.
                    Thread t = new Thread(new ThreadStart(ThreadCalculateProgress));
                    t.Start();
                }
            }
            catch (Exception e)
            {
                m_iFlexPlugIn.FlexPlugInError((FlexPlugInBase)this, "Error while starting the voting", e.Message);
            }
        }

        /// <summary>
        /// Clears this user's chosen option on every sub-item with a VotingItem under the current
        /// voting items, keeping the rows so the user can vote again. It does not check the voting
        /// state and raises no event.
        /// </summary>
        public void ResetVoteForPerson(int id)
        {
            try
            {
                DataTable dt;
                DBAgendaItem aiToSet;
                foreach(DBAgendaItem tempAi in m_agenda.CurrentVotingItems)
                {
                    dt = m_connection.executeQuery("CALL SELECT_SUBAGENDAITEMS(" + tempAi.Id + ")");
                    foreach (DataRow dr in dt.Rows)
                    {
                        aiToSet = m_agenda.GetAgendaItemByDatabaseId(int.Parse(dr["id"].ToString()));
                        if (aiToSet.VotingItem != null)
                        {
                            m_connection.executeQuery("update delegatevotes set votingoption_id=null where votingitem_id=" + aiToSet.Id + " and user_id=" + id);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                m_iFlexPlugIn.FlexPlugInError((FlexPlugInBase)this, "Error while resetting vote for person", e.Message);
            }
        }

        /// <summary>
        /// Background loop reporting voting progress once a second. A first pass fixes the
        /// maximums: each voting sub-item gets the current count of allowed delegates, and
        /// countMaxQuorum and countMaxTotalVotes add up each item's rounded quorum and that count.
        /// The loop then sums live votes and online users per item until voting leaves STARTED and
        /// STARTEDMANUALLY.
        /// </summary>
        private void ThreadCalculateProgress()
        {
            DataTable divisionArray;
            DataTable divX;

            DataTable ds;
            DataTable votes;
            int countVotes;

            int countMaxVotes;
            int countMaxQuorum;
            int countMaxTotalVotes;
            decimal x;
            FlexArgList fal;

            try
            {
                divX = new DataTable();
                divisionArray = new DataTable();

                countVotes = 0;
                countMaxVotes = 0;
                countMaxQuorum = 0;
                countMaxTotalVotes = 0;

                x = new Decimal();

                //In the case somebody changes the allowed_to_vote while we are calculating
                ds = m_connection.executeQuery("CALL SELECT_STATIC_DELEGATELIST(" + m_agenda.Id + ")");
                int numberOfDelegates = 0;
                foreach (DataRow dr in ds.Rows)
                {
                    if (dr["allowed_to_vote"].ToString() == "1")
                    {
                        numberOfDelegates++;
                    }
                }

                foreach (DBAgendaItem ai in m_agenda.CurrentVotingItems)
                {
                    divisionArray = m_connection.executeQuery("CALL SELECT_SUBAGENDAITEMS(" + ai.Id + ")");
                    
                    foreach (DataRow d in divisionArray.Rows)
                    {
                        DBAgendaItem currentAgendaItem = m_agenda.GetAgendaItemByDatabaseId(int.Parse(d["id"].ToString()));
                        // Only sub-items whose agenda item has a VotingItem enter the maximums;
                        // the loop below skips the others the same way.
                        if (currentAgendaItem.VotingItem != null)
                        {
                            currentAgendaItem.VotingItem.NumberOfDelegates = numberOfDelegates;
                            // Math.Round on a decimal with 0 places rounds halves to even: quorums
                            // 12.5 and 7.6 give 12 and 8, so countMaxQuorum is 20, and with 15
                            // allowed delegates countMaxTotalVotes is 30.
                            x = Math.Round((decimal)currentAgendaItem.VotingItem.Quorum,0);
                            countMaxQuorum += int.Parse(x.ToString());
                            countMaxTotalVotes += numberOfDelegates;
                        }
                    }
                    // Merging each item's sub-item rows into divX lets the loop poll them without
                    // calling SELECT_SUBAGENDAITEMS again every second.
                    divX.Merge(divisionArray);
                }

                // The state is read on each pass, so StopVoting, CancelVoting or Dispose ends the
                // loop within about one pause.
                while ((VotingState == VOTINGSTATE.STARTED) || (m_votingState == VOTINGSTATE.STARTEDMANUALLY)) 
                {
                    countVotes = 0;
                    countMaxVotes = 0;
                    foreach (DataRow dd in divX.Rows)
                    {
                        DBAgendaItem currentAgendaItem = m_agenda.GetAgendaItemByDatabaseId(int.Parse(dd["id"].ToString()));
                        
                        if (currentAgendaItem.VotingItem != null)
                        {
                            votes = m_connection.executeQuery("CALL SELECT_NUMBER_OF_VOTES(" + currentAgendaItem.Id + ")");
                            if (votes.Rows.Count > 0)
                            {
                                countVotes += int.Parse(votes.Rows[0]["votes"].ToString());
                            }
                            // The maximum is online users times voting sub-items, e.g. 10 users
                            // and 3 items give 30; users marked offline still count because they
                            // stay in the list during voting.
                            countMaxVotes += m_onlineUsers.Count;
                        }
                    }

                    // send progress here
                    fal = new FlexArgList();
                    fal.Add("numberOfVotes", countVotes.ToString());
                    fal.Add("maxNumberOfVotes", countMaxVotes.ToString());
                    fal.Add("maxQuorumVotes", countMaxQuorum.ToString());
                    fal.Add("maxTotalVotes", countMaxTotalVotes.ToString());
                    // The info text is empty; listeners get the figures only through the argument
                    // list.
                    m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_VOTINGPROGRESS, fal, "");
                    Thread.Sleep(1000);
                }
            }
            catch (Exception e)
            {
                m_iFlexPlugIn.FlexPlugInError((FlexPlugInBase)this, "Exception error in FlexPluginDatabaseVoting while calculation progress", e.StackTrace.ToString());
                // If the loop fails, a new progress thread replaces this one after a pass's pause, while
                // voting runs and unless the plug-in is disposed. Dispose sets the flag first so that
                // this restart stops.
                Thread.Sleep(1000);
                if (m_b_isDisposed == false && ((m_votingState == VOTINGSTATE.STARTED) || (m_votingState == VOTINGSTATE.STARTEDMANUALLY)))
                {
                    Thread t = new Thread(new ThreadStart(ThreadCalculateProgress));
                    t.Start();
                }
            }
        }

        /// <summary>
        /// While voting runs, brings vote rows in line with SELECT_ONLINE_USERS_VOTING for each
        /// voting sub-item: under a static delegate list each returned user without a row gets one,
        /// then NumberOfDelegates is recounted from the rows. Once any voting sub-item has been
        /// processed, the confirmation flag is cleared and the state set to STARTED, which also
        /// turns a manual start into STARTED.
        /// </summary>
        public void UpdateOnlineUsersVoting()
        {
            try
            {
                if ((m_votingState == VOTINGSTATE.STARTED) || (m_votingState == VOTINGSTATE.STARTEDMANUALLY))
                {
                    DataTable dt;
                    DataTable divisionArray;
                    int counter = 0;
                    DataTable result;
                    
                    foreach (DBAgendaItem d in m_agenda.CurrentVotingItems)
                    {
                        divisionArray = m_connection.executeQuery("CALL SELECT_SUBAGENDAITEMS(" + d.Id + ")");
                        dt = null;

                        foreach (DataRow cDR in divisionArray.Rows)
                        {
                            dt = m_connection.executeQuery("CALL SELECT_ONLINE_USERS_VOTING(" + cDR["id"] + ")");

                            if (cDR["hasVotingItem"].ToString() == "1")
                            {
                                result = m_connection.executeQuery("select status from votingitem where agendaitem_id=" + cDR["id"]);

                                if (m_agenda.StaticDelegateList == true)
                                {
                                    foreach(DataRow onlineDR in dt.Rows)
                                    {
                                        DataTable dtOnlineUser = m_connection.executeQuery("select count(id) from delegatevotes where votingitem_id=" + cDR["id"] + " and user_id=" + onlineDR["id"]);

                                        if (dtOnlineUser.Rows[0][0].ToString() == "0")
                                        {
                                            m_connection.executeQuery("insert into delegatevotes(id,votingitem_id,votingoption_id,user_id,date_voted) values(null," + cDR["id"].ToString() + ",null," + onlineDR["id"].ToString() + ",now())");
                                        }
                                    }
                                }
                                else
                                {
                                    m_connection.executeQuery("CALL SELECT_ONLINE_USERS_VOTING(" + cDR["id"].ToString() + ")");
                                }


                                dt = m_connection.executeQuery("select count(id) as quorum from delegatevotes where votingitem_id=" + cDR["id"]);
                                m_agenda.GetAgendaItemByDatabaseId(int.Parse(cDR["id"].ToString())).VotingItem.NumberOfDelegates = int.Parse(dt.Rows[0]["quorum"].ToString());

                                counter++;
                            }
                            
                        }
                        if (counter > 0)
                        {
                            m_b_waitingForConfirmation = false;
                            m_votingState = VOTINGSTATE.STARTED;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                m_iFlexPlugIn.FlexPlugInError((FlexPlugInBase)this, "Error while updating the voting", e.Message);
            }
        }

        /// <summary>
        /// Raises EVENT_QUORUMCHANGED with the online count, the required count and whether it is
        /// met. required is the highest rounded quorum among the voting sub-items of the current
        /// voting items; the comparison uses the unrounded value, e.g. quorums 10.4 then 10.6 give
        /// 10 then 11. With required 0 the agenda's MaxQuorum is the bar; with no agenda open the
        /// event still goes out, with quorumReached "true".
        /// </summary>
        public void CheckRequiredQuorum(int numberOfDelegates)
        {
            try
            {
                int required = 0;

                if (m_agenda != null && m_agenda.CurrentItem != null)
                {
                    DBAgendaItem temp = null;
                    DataTable divisionArray;
                    foreach (DBAgendaItem ad in m_agenda.CurrentVotingItems)
                    {
                        divisionArray = m_connection.executeQuery("CALL SELECT_SUBAGENDAITEMS(" + ad.Id + ")");
                        foreach (DataRow d in divisionArray.Rows)
                        {
                            if (d["hasVotingItem"].ToString() == "1")
                            {
                                temp = m_agenda.GetAgendaItemByDatabaseId(int.Parse(d["id"].ToString()));
                                if (temp.VotingItem.Quorum > required)
                                {
                                    required = int.Parse(Math.Round(temp.VotingItem.Quorum).ToString());
                                }
                            }
                        }
                    }
                }
                {
                    FlexArgList fal = new FlexArgList();
                    fal.Add("numberOfDelegates", m_onlineUsers.Count.ToString());
                    fal.Add("numberOfRequiredDelegates", required.ToString());
                    if (m_agenda != null && required == 0)
                    {
                        fal.Add("quorumReached", (m_onlineUsers.Count >= m_agenda.MaxQuorum ? "true" : "false"));
                    }
                    else
                    {
                        fal.Add("quorumReached", (m_onlineUsers.Count >= required ? "true" : "false"));
                    }
                    m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_QUORUMCHANGED, fal, "");
                }
            }
            catch (Exception e)
            {
                m_iFlexPlugIn.FlexPlugInError((FlexPlugInBase)this, "Exception error in FlexPlugInDatabaseVoting.CheckRequiredQuorum", e.ToString());
            }
        }

        /// <summary>
        /// Uses the same required figure as CheckRequiredQuorum but returns false as soon as the
        /// online count falls below the figure reached after any voting item, e.g. quorums 8 then
        /// 12 with 10 users pass the first and fail the second. With required 0 MaxQuorum decides;
        /// with no agenda open that read throws and the catch returns false.
        /// </summary>
        public bool QuorumReached()
        {
            try
            {
                int required = 0;
                if (m_agenda != null && m_agenda.CurrentItem != null)
                {
                    DBAgendaItem temp = null;
                    DataTable divisionArray;
                    foreach (DBAgendaItem ad in m_agenda.CurrentVotingItems)
                    {
                        divisionArray = m_connection.executeQuery("CALL SELECT_SUBAGENDAITEMS(" + ad.Id + ")");
                        foreach (DataRow d in divisionArray.Rows)
                        {
                            if (d["hasVotingItem"].ToString() == "1")
                            {
                                temp = m_agenda.GetAgendaItemByDatabaseId(int.Parse(d["id"].ToString()));
                                if (temp.VotingItem.Quorum > required)
                                {
                                    required = int.Parse(Math.Round(temp.VotingItem.Quorum).ToString());
                                }
                            }
                        }
                        if (m_onlineUsers.Count < required)
                        {
                            return false;
                        }
                    }
                }
                if (required == 0)
                {
                    return (m_onlineUsers.Count >= m_agenda.MaxQuorum);
                }
                else
                {
                    return (m_onlineUsers.Count >= required);
                }
            }
            catch (Exception e)
            {
                m_iFlexPlugIn.FlexPlugInError((FlexPlugInBase)this, "Exception error in FlexPlugInDatabaseVoting.QuorumReached", e.ToString());
            }
            return false;
        }

        /// <summary>
        /// Ends the vote and closes its items. STOPPED is set first, so the progress thread exits
        /// and the OpenAgenda call inside CheckForMultipleResults, which runs only while stopped,
        /// can reload the agenda. Each voting sub-item is marked handled in both tables with one
        /// event each, checkStates closes finished parents, the result pages are saved with
        /// EVENT_VOTINGSTOPPED after the last, run-offs are made where needed, and offline users
        /// are removed.
        /// </summary>
        public void StopVoting()
        {
            try
            {
                m_b_waitingForConfirmation = false;
                m_votingState = VOTINGSTATE.STOPPED;
                if (m_agenda != null)
                {
                    DataTable dt;
                    FlexArgList fal;
                    foreach (DBAgendaItem currentItem in m_agenda.CurrentVotingItems)
                    {
                        dt = m_connection.executeQuery("CALL SELECT_SUBAGENDAITEMS(" + currentItem.Id + ")");
                        foreach (DataRow d in dt.Rows)
                        {
                            if (d["hasVotingItem"].ToString() == "1")
                            {
                                m_connection.executeQuery("update votingitem set date_stopped=now(), status=\"handled\" where agendaitem_id=" + d["id"]);
                                m_connection.executeQuery("update agendaitem set status=\"handled\" where id=" + d["id"]);
                                fal = new FlexArgList();
                                fal.Add("agendaitem", d["id"].ToString());
                                m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_AGENDAITEMHANDLED, fal, "an item has been handled");
                            }
                        }
                    }
                    checkStates();

                    string votingitems = "M";
                    foreach (DBAgendaItem vi in m_agenda.CurrentVotingItems)
                    {
                        votingitems += "::" + vi.Id;
                    }
                    fal = new FlexArgList();
                    // Type and secret come from the item when exactly one voting item is current;
                    // several send type "0" and secret "false".
                    if (m_agenda.CurrentVotingItems.Count == 1)
                    {
                        DBAgendaItem ai = (DBAgendaItem)m_agenda.CurrentVotingItems[0];
                        fal.Add("type", ai.Type.ToString());
                        if (ai.Type == (int)AGENDAITEMTYPE.VOTINGITEM)
                        {
                            fal.Add("secret", ai.VotingItem.IsSecret.ToString());
                        }
                        else
                        {
                            fal.Add("secret", "");
                        }
                    }
                    else
                    {
                        fal.Add("type", "0");
                        fal.Add("secret", "false");
                    }

                    compilePHPPage(m_webGuiURL + "votingresults.php?id=" + votingitems, m_webGuiDirectory + "c_votingresults.php", "", null, null, "");
                    compilePHPPage(m_webGuiURL + "ajax-detailed-votingresults.php?id=" + votingitems, m_webGuiDirectory + "c_ajax-detailed-votingresults.php", "", null, null, "");
                    compilePHPPage(m_webGuiURL + "ajax-votingresults.php?id=" + votingitems, m_webGuiDirectory + "c_ajax-votingresults.php", EVENT_VOTINGSTOPPED, this, fal, "Voting has stopped");                    
                    // Runs after the result pages are saved and may reopen the agenda and move the
                    // voting items to new run-off items.
                    CheckForMultipleResults();

                    // Stepping i back after RemoveAt keeps the next entry from being skipped: for
                    // [A off, B off], removing A moves B to index 0, i becomes -1 and the loop
                    // checks index 0 again.
                    for (int i = 0; i < m_onlineUsers.Count; i++)
                    {
                        if (!(((DBUser)m_onlineUsers[i]).Online))
                        {
                            m_onlineUsers.RemoveAt(i);
                            i--;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                m_iFlexPlugIn.FlexPlugInError((FlexPlugInBase)this, "Error while stopping the voting", e.Message);
            }
        }

        /// <summary>
        /// Looks for priority votes without a clear winner and creates a run-off for each. A voting
        /// sub-item is examined once, and only when its votingitem row has use_priority "1". Among
        /// options with can_be_result "1", a winner needs more votes than the majority share of
        /// their total; otherwise the leading two options, or a tie, become the options of a new
        /// sibling item whose name gets a "Ballotering: " prefix. The run-off is stored with
        /// use_priority 2, so this method never evaluates it.
        /// </summary>
        private void CheckForMultipleResults()
        {
            try
            {
                // done holds "::id::" markers, e.g. "::5::::7::", so a sub-item reached through
                // more than one parent is handled once.
                string done = "";
                DataTable dt, divisionArray, votingOptions;
                int max, currentMax;
                bool votingOptionAbstentionFound = false;
                ArrayList max2 = null;
                ArrayList idsToChange = new ArrayList();
                int counter;
                int result;
                DataRow tempRow, tResult;
                int position = -1;

                foreach (DBAgendaItem currentItem in m_agenda.CurrentVotingItems)
                {
                    divisionArray = m_connection.executeQuery("CALL SELECT_SUBAGENDAITEMS(" + currentItem.Id + ")");
                    foreach (DataRow d in divisionArray.Rows)
                    {
                        if (!done.Contains("::" + d["id"] + "::"))
                        {
                            done += "::" + d["id"] + "::";
                            if (d["hasVotingItem"].ToString() == "1")
                            {
                                dt = m_connection.executeQuery("select * from votingitem where agendaitem_id=" + d["id"]);
                                if (dt.Rows[0]["use_priority"].ToString() == "1")
                                {
                                    votingOptions = m_connection.executeQuery("CALL SELECT_VOTINGITEM_RESULTS_SIMPLE(" + d["id"] + ")");
                                    max = 0;
                                    counter = 0;
                                    currentMax = 0;
                                    max2 = new ArrayList();
                                    votingOptionAbstentionFound = false;
                                    result = 0;
                                    tempRow = null;

                                    // First pass: result sums the votes of options that can be a
                                    // result, and max with tempRow track the one with most votes;
                                    // other options are ignored. E.g. A 40, B 35, C 25 give result
                                    // 100 and max 40 on A.
                                    foreach (DataRow d2 in votingOptions.Rows)
                                    {
                                        currentMax = int.Parse(d2["number_of_votes"].ToString());
                                        if (d2["can_be_result"].ToString() == "1")
                                        {
                                            votingOptionAbstentionFound = true;
                                            result += int.Parse(d2["number_of_votes"].ToString());
                                        }
                                        else
                                        {
                                            votingOptionAbstentionFound = false;
                                        }

                                        if (votingOptionAbstentionFound == true && currentMax > max)
                                        {
                                            max = currentMax;
                                            tempRow = d2;
                                        }
                                    }
                                    
                                    // A winner needs strictly more than the majority percentage of
                                    // result. For example, with result = 100 and
                                    // votingitem_majority "50.0", the threshold is 50, so 50 votes
                                    // is not a majority and 51 is. The database writes the value
                                    // with a decimal point whatever the culture. If no option can
                                    // be a result, tempRow stays null and the catch block reports
                                    // the error.
                                    if (max <= double.Parse(result.ToString()) / 100 * double.Parse(tempRow["votingitem_majority"].ToString(), CultureInfo.InvariantCulture))
                                    {
                                        // No majority: max becomes the highest count among
                                        // can-be-result options whose always_on is "0".
                                        max = 0;
                                        foreach (DataRow d2 in votingOptions.Rows)
                                        {
                                            currentMax = int.Parse(d2["number_of_votes"].ToString());
                                            if (d2["can_be_result"].ToString() == "1")
                                            {
                                                votingOptionAbstentionFound = true;
                                            }
                                            else
                                            {
                                                votingOptionAbstentionFound = false;
                                            }

                                            if (currentMax > max)
                                            {
                                                if(votingOptionAbstentionFound == true && d2["always_on"].ToString() == "0")
                                                    max = currentMax;
                                            }
                                        }
                                    }

                                    // At most two can-be-result options with exactly max votes are
                                    // kept, in row order, and counter is reset for each item; e.g.
                                    // A 45, B 45, C 10 keeps A and B.
                                    max2 = new ArrayList();
                                    foreach (DataRow d2 in votingOptions.Rows)
                                    {
                                        currentMax = int.Parse(d2["number_of_votes"].ToString());
                                        if (d2["can_be_result"].ToString() == "1" && currentMax == max && counter < 2)
                                        {
                                            max2.Add(d2);
                                            counter++;
                                        }
                                    }
                                    // A single leader not above the threshold gets the runner-up
                                    // added. With A 40, B 35, C 25 and majority 50, 40 is not
                                    // above 50, so B joins; A 60 would stand alone and no run-off
                                    // is made.
                                    if (max2.Count == 1)
                                    {
                                        tResult = (DataRow)max2[0];

                                        if (int.Parse(((DataRow)max2[0])["number_of_votes"].ToString()) <= double.Parse(result.ToString()) / 100 * double.Parse(tResult["votingitem_majority"].ToString(), CultureInfo.InvariantCulture))
                                        {

                                            position = -1;
                                            DataRow dr = null;
                                            foreach (DataRow d2 in votingOptions.Rows)
                                            {
                                                currentMax = int.Parse(d2["number_of_votes"].ToString());
                                                // position starts at -1, so an option with 0 votes
                                                // can still be chosen as runner-up.
                                                if (d2["can_be_result"].ToString() == "1" && currentMax < max && currentMax > position)
                                                {
                                                    position = currentMax;
                                                    dr = d2;
                                                }
                                            }
                                            if (dr != null)
                                            {
                                                max2.Add(dr);
                                            }
                                        }
                                    }
                                    if (max2.Count > 1)
                                    {
                                        // Empty order numbers are replaced by the word null in the
                                        // row so the procedure call receives a SQL NULL instead of
                                        // an empty argument.
                                        if (d["dayordernumber"].ToString() == "")
                                        {
                                            d["dayordernumber"] = "null";
                                        }
                                        if (d["yearordernumber"].ToString() == "")
                                        {
                                            d["yearordernumber"] = "null";
                                        }
                                        m_connection.executeQuery("CALL INSERT_AGENDAITEM_BROTHER(" + d["id"] + ",\"Ballotering: " + EscapeSql(d["name"]) + "\",\"" + EscapeSql(d["description"]) + "\"," + d["dayordernumber"] + "," + d["yearordernumber"] + "," + d["type"] + "," + d["open_closed"] + ",null)");
                                        // The new item's id is read back as the highest id in
                                        // agendaitem, right after the insert.
                                        string agendaitem_id = m_connection.executeQuery("select id from agendaitem order by id desc limit 1").Rows[0]["id"].ToString();
                                        idsToChange.Add(agendaitem_id);                                        
                                        
                                        // The voting item copies the original's settings except
                                        // use_priority, which is 2, and uses the new agenda item's
                                        // id.
                                        m_connection.executeQuery("insert into votingitem(agendaitem_id,name,description,secret,majority,majority_type,quorum,quorum_type,use_priority) values(" + agendaitem_id + ",\"Ballotering: " + EscapeSql(dt.Rows[0]["name"]) + "\",\"" + EscapeSql(dt.Rows[0]["description"]) + "\"," + dt.Rows[0]["secret"] + "," + dt.Rows[0]["majority"] + "," + dt.Rows[0]["majority_type"] + "," + dt.Rows[0]["quorum"] + "," + dt.Rows[0]["quorum_type"] + ",2)");

                                        foreach (DataRow ri in max2)
                                        {
                                            // The leading options are copied with colour, result
                                            // text and flags; priority fills both the rank and the
                                            // priority columns.
                                            m_connection.executeQuery("insert into votingoptionspervotingitem(votingitem_id,votingoption_id,rank,color,always_on,resultstring,can_be_result,priority) values(" + agendaitem_id + "," + ri["votingoption_id"] + "," + ri["priority"] + ",\"" + EscapeSql(ri["color"]) + "\"," + ri["always_on"] + ",\"" + EscapeSql(ri["resultstring"]) + "\"," + ri["can_be_result"] + "," + ri["priority"] + ")");
                                        }
                                        // Each always-on option of the original is copied as well,
                                        // so it stays available in the run-off.
                                        foreach (DataRow ri in votingOptions.Rows)
                                        {
                                            if (ri["always_on"].ToString() == "1")
                                            {
                                                m_connection.executeQuery("insert into votingoptionspervotingitem(votingitem_id,votingoption_id,rank,color,always_on,resultstring,can_be_result,priority) values(" + agendaitem_id + "," + ri["votingoption_id"] + "," + ri["priority"] + ",\"" + EscapeSql(ri["color"]) + "\"," + ri["always_on"] + ",\"" + EscapeSql(ri["resultstring"]) + "\"," + ri["can_be_result"] + "," + ri["priority"] + ")");
                                            }
                                        }
                                    }
                                }
                            }

                        }
                    }
                }

                // After all items are done, the agenda is reloaded so the new items exist in
                // memory, and the voting selection moves to them with an "M::id" list, e.g.
                // "M::81::82".
                if (idsToChange.Count > 0)
                {
                    OpenAgenda(m_agenda.Id);
                    string agendaItemIds = "M";
                    foreach (string id in idsToChange)
                    {
                        agendaItemIds += "::" + id;
                    }
                    this.SetAgendaItem("", agendaItemIds);
                }
            }
            catch (Exception e)
            {
                m_iFlexPlugIn.FlexPlugInError((FlexPlugInBase)this, "Exception error in FlexPlugInDatabaseVoting.CheckForMultipleResults", e.ToString());
            }
        }

        /// <summary>
        /// Stops like StopVoting but discards the vote: affected sub-items, including those of type
        /// "2", are marked cancelled in both tables and their votes deleted. It skips checkStates,
        /// run-off checks and per-item events, but saves the same three result pages, raises
        /// EVENT_VOTINGSTOPPED with the same type and secret rules and drops offline users. With no
        /// agenda open the state is still STOPPED before the error is reported.
        /// </summary>
        public void CancelVoting()
        {
            try
            {
                m_b_waitingForConfirmation = false;
                m_votingState = VOTINGSTATE.STOPPED;
                DataTable dt;

                foreach (DBAgendaItem currentItem in m_agenda.CurrentVotingItems)
                {
                    dt = m_connection.executeQuery("CALL SELECT_SUBAGENDAITEMS(" + currentItem.Id + ")");
                    foreach (DataRow d in dt.Rows)
                    {
                        if (d["hasVotingItem"].ToString() == "1" || d["type"].ToString() == "2")
                        {
                            m_connection.executeQuery("update votingitem set date_stopped=now(), status=\"cancelled\" where agendaitem_id=" + d["id"]);
                            m_connection.executeQuery("update agendaitem set status=\"cancelled\" where id=" + d["id"]);
                            m_connection.executeQuery("delete from delegatevotes where votingitem_id=" + d["id"]);
                        }
                    }
                }
                string votingitems = "M";
                foreach (DBAgendaItem vi in m_agenda.CurrentVotingItems)
                {
                    votingitems += "::" + vi.Id;
                }
                FlexArgList fal = new FlexArgList();
                if (m_agenda.CurrentVotingItems.Count == 1)
                {
                    DBAgendaItem ai = (DBAgendaItem)m_agenda.CurrentVotingItems[0];
                    fal.Add("type", ai.Type.ToString());
                    if (ai.Type == (int)AGENDAITEMTYPE.VOTINGITEM)
                    {
                        fal.Add("secret", ai.VotingItem.IsSecret.ToString());
                    }
                    else
                    {
                        fal.Add("secret", "");
                    }
                }
                else
                {
                    fal.Add("type", "0");
                    fal.Add("secret", "false");
                }

                compilePHPPage(m_webGuiURL + "votingresults.php?id=" + votingitems, m_webGuiDirectory + "c_votingresults.php", "", null, null, "");
                compilePHPPage(m_webGuiURL + "ajax-detailed-votingresults.php?id=" + votingitems, m_webGuiDirectory + "c_ajax-detailed-votingresults.php", "", null, null, "");
                compilePHPPage(m_webGuiURL + "ajax-votingresults.php?id=" + votingitems, m_webGuiDirectory + "c_ajax-votingresults.php", EVENT_VOTINGSTOPPED, this, fal, "Voting has stopped");                

                for (int i = 0; i < m_onlineUsers.Count; i++)
                {
                    if (!(((DBUser)m_onlineUsers[i]).Online))
                    {
                        m_onlineUsers.RemoveAt(i);
                        i--;
                    }
                }
            }
            catch (Exception e)
            {
                m_iFlexPlugIn.FlexPlugInError((FlexPlugInBase)this, "Error while stopping the voting", e.Message);
            }
        }

        public void SetRealtime()
        {
        }

        /// <summary>
        /// id has the "M::4::9" form: it is split on "::", the first token is always skipped and
        /// tokens that are not integers are ignored, e.g. "M::4::x::9" updates items 4 and 9. The
        /// escaped status is written for each with one EVENT_AGENDAITEMSTATUSCHANGED per item, and
        /// both agenda pages are saved afterwards without an event.
        /// </summary>
        public void SetAgendaItemStatus(string id, string status)
        {
            try
            {
                string[] items = id.Split(new string[] { "::" }, StringSplitOptions.RemoveEmptyEntries);
                FlexArgList fal = new FlexArgList();
                int itemId;
                for (int i = 1; i < items.Length; i++)
                {
                    if (!int.TryParse(items[i], out itemId))
                    {
                        continue;
                    }
                    m_connection.executeQuery("update agendaitem set status='" + EscapeSql(status) + "' where id=" + items[i]);
                    fal.Add("id", items[i]);
                    fal.Add("status", status);
                    m_iFlexPlugIn.FlexPlugInEvent(this, EVENT_AGENDAITEMSTATUSCHANGED, fal, "");
                }
                compilePHPPage(m_webGuiURL + "agenda.php?agenda_id=" + m_agenda.Id + "&agendaControl=1", m_webGuiDirectory + "c_agenda_c.php", "", null, null, "");
                compilePHPPage(m_webGuiURL + "agenda.php?agenda_id=" + m_agenda.Id + "&agendaControl=0", m_webGuiDirectory + "c_agenda.php", "", null, null, "");
            }
            catch (Exception e)
            {
                m_iFlexPlugIn.FlexPlugInError((FlexPlugInBase)this, "Exception error in flexPlugInDataBaseVoting.SetAgendaItemStatus(" + id + "," + status + ")", e.Message);
            }
        }

        /// <summary>
        /// Always returns null and ignores syncList.
        /// </summary>
        public EventSyncList CreateSynchronizeResultList(EventSyncList syncList)
        {
            return null;
        }

        /// <summary>
        /// Builds, as a list of events, the state a newly joining listener needs: agenda closed
        /// when none is open; otherwise agenda opened, the current item when there is one, then
        /// voting stopped, or voting started followed by one vote event per stored result row and a
        /// quorum percentage. Any failure gives an empty list.
        /// </summary>
        public EventSyncList CreateSynchronizeList()
        {
            try
            {
                EventSyncList syncList = new EventSyncList();
                if (m_agenda != null)
                {
                    syncList.Add(EVENT_AGENDAOPENED, "id", m_agenda.Id.ToString(), "title", m_agenda.Name);

                    string ids = "";
                    string serverside = "";
                    
                    // The item-changed entry is added only when some item is current, and takes
                    // its name from CurrentItem.
                    if (m_agenda.CurrentAgendaItems.Count > 0 || m_agenda.CurrentVotingItems.Count > 0)
                    {

                        // Ids use the same format as m_agenda_ItemChanged: a bare id for one item,
                        // "4::9" for several, empty for none.
                        if (m_agenda.CurrentAgendaItems.Count == 1)
                        {
                            ids = ((DBAgendaItem)m_agenda.CurrentAgendaItems[0]).Id.ToString();
                        }
                        else if (m_agenda.CurrentAgendaItems.Count > 1)
                        {
                            //This is the frontpage, so we only want to know the ids of the agendaitems
                            foreach (DBAgendaItem ai in m_agenda.CurrentAgendaItems)
                            {
                                ids += ai.Id + "::";
                            }
                            ids = ids.Substring(0, ids.Length - 2);
                        }

                        if (m_agenda.CurrentVotingItems.Count == 1)
                        {
                            serverside = ((DBAgendaItem)m_agenda.CurrentVotingItems[0]).Id.ToString();
                        }
                        else if (m_agenda.CurrentVotingItems.Count > 1)
                        {
                            //This is the frontpage, so we only want to know the ids of the votingitems
                            foreach (DBAgendaItem ai in m_agenda.CurrentVotingItems)
                            {
                                serverside += ai.Id + "::";
                            }
                            serverside = serverside.Substring(0, serverside.Length - 2);
                        }
                        syncList.Add(EVENT_AGENDAITEMCHANGED, "agendaItemId", ids, "votingItemId", serverside, "itemName", m_agenda.CurrentItem.Name);   
                    }
                    
                    if (VotingState == VOTINGSTATE.STARTED || VotingState == VOTINGSTATE.STARTEDMANUALLY)
                    {
                        
                        if (VotingState == VOTINGSTATE.STARTED)
                        {
                            syncList.Add(EVENT_VOTINGSTARTED, "manual", "false");
                        }
                        else
                        {
                            syncList.Add(EVENT_VOTINGSTARTED, "manual", "true");
                        }
                        double numberOfVotes = 0.0;
                        double quorum = 0.0;
                        foreach (DBAgendaItem currentItem in m_agenda.CurrentVotingItems)
                        {
                            DataTable divisionArray = m_connection.executeQuery("CALL SELECT_SUBAGENDAITEMS(" + currentItem.Id + ")");

                            foreach (DataRow d in divisionArray.Rows)
                            {
                                if (d["hasVotingItem"].ToString() == "1")
                                {
                                    DBAgendaItem ai = m_agenda.GetAgendaItemByDatabaseId(int.Parse(d["id"].ToString()));

                                    numberOfVotes += ai.VotingItem.NumberOfVotes;
                                    quorum += ai.VotingItem.Quorum;
                                    double votesA = ai.VotingItem.NumberOfVotes;
                                    double quorumA = ai.VotingItem.Quorum;

                                    DataTable dt = m_connection.executeQuery("CALL SELECT_VOTINGITEM_RESULTS(" + d["id"] + ")");
                                    foreach (DataRow dr in dt.Rows)
                                    {
                                        syncList.Add(EVENT_VOTE, "userid", dr["user_id"].ToString(), "votingitem", dr["votingitem_id"].ToString(), "votingoption", dr["votingoption_id"].ToString());
                                    }
                                }
                            }
                        }
                        // The percentage is the summed vote counts over the summed quorums, e.g.
                        // 30 votes against quorums totalling 40 give 75.
                        double perc = numberOfVotes / quorum * 100;
                        syncList.Add(EVENT_QUORUMREACHED, "percentageReached", perc.ToString());
                    }
                    else
                    {
                        syncList.Add(EVENT_VOTINGSTOPPED);
                    }
                }
                else
                {
                    syncList.Add(EVENT_AGENDACLOSED);
                }
                return syncList;
            }
            catch (Exception e)
            {
                m_iFlexPlugIn.FlexPlugInError((FlexPlugInBase)this, "Exception error in FlexPlugInDatabaseVoting.CreateSynchronizeList", e.ToString());
            }
            return new EventSyncList();
        }
        #region IMySQLConnection Members

        /// <summary>
        /// The IMySQLConnection callbacks turn connection messages into plug-in output: Info, State
        /// and Watchdog become events, Error and Exception go to FlexPlugInError.
        /// </summary>
        public void Info(string info)
        {
            m_iFlexPlugIn.FlexPlugInEvent(this, FlexPlugInDatabaseVoting.EVENT_MYSQLINFO, null, info);
        }

        public void Error(string error)
        {
            m_iFlexPlugIn.FlexPlugInError((FlexPlugInBase)this, "Error in database connection", error);
        }

        /// <summary>
        /// The state name becomes the info text, and the connection's own text travels in the info
        /// argument.
        /// </summary>
        public void State(MySQLConnectionState state, string info)
        {
            FlexArgList fal = new FlexArgList();
            fal.Add("info", info);
            m_iFlexPlugIn.FlexPlugInEvent(this, FlexPlugInDatabaseVoting.EVENT_MYSQLSTATE, fal, state.ToString());
        }

        /// <summary>
        /// The exception message becomes the error title and the caller's info the detail.
        /// </summary>
        public void Exception(Exception exc, string info)
        {
            m_iFlexPlugIn.FlexPlugInError((FlexPlugInBase)this, exc.Message, info);
        }

        /// <summary>
        /// Explicit implementation, reachable only through the interface. Pairs keys with values by
        /// index into a space-separated string, e.g. {"open","queries"} with {1,42} gives " open=1
        /// queries=42 "; values must be at least as long as keys, and there is no catch here.
        /// </summary>
        void IMySQLConnection.Watchdog(string[] keys, int[] values)
        {
            string msg = " ";
            for (int i = 0; i < keys.Length; i++)
            {
                msg += keys[i] + "=" + values[i] + " ";
            }
            m_iFlexPlugIn.FlexPlugInEvent(this, FlexPlugInDatabaseVoting.EVENT_MYSQLWATCHDOG, null, msg);
        }

        #endregion
    }
}
