/*
 * Runs the voting side of a Flex plug-in: it holds the current agenda of voting items, takes
 * handset votes and reports every change to the host as named events through
 * m_iFlexPlugIn.FlexPlugInEvent. Editing and navigation calls change the agenda only while no vote
 * runs. StartVoting raises m_params.IsVoting and starts a background thread that, in realtime
 * mode, sends fresh results at most every 500 ms until StopVoting clears the flag, sends final
 * results and saves the agenda. Vote and CancelVote run alongside that thread, so m_params,
 * m_agenda and m_votingControlList serve as locks around the shared result state and the optional
 * XML vote trace. CreateSynchronizeList rebuilds the whole current state as one event list.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Threading;
using System.Xml;
using FlexInterop;

namespace FlexPlugIn
{
	//==============================================================================
	//  Define all events, that can be sent or received by FlexSynchron
	//==============================================================================
	//  type  ->  event, event ...
	//==============================================================================
	//  voting:  numberofoptions, numberofvotes, option, agendaopen,  
	//           agendaclose, agendanew, agendarefresh, itemset,
	//           realtime, secret, start, stop, result, clientVoted
	//==============================================================================
	//  controller:   voting
	//==============================================================================
    //  argument:   type  ->  use-> event
	//==============================================================================
	//  IsRealtime	    boolean	 ->  set    ->  realtime
	//  IsSecret		boolean	 ->  set    ->  secret
	//  FileName		string	 ->  open   ->  agendaopen
	//    			        ->  open   ->  agendarefresh
	//==============================================================================

	/// <summary>
	/// Flex feature voting
	/// </summary>
	public class FlexPlugInVoting: FlexPlugInBase
	{
		/// <summary>
		/// Event names passed to the host in FlexPlugInEvent; VotingEvent also writes them as
		/// element names into the vote trace file.
		/// </summary>
		public const String EVENT_NUMBEROFOPTIONS = "numberofoptions";
		public const String EVENT_NUMBEROFVOTES = "numberofvotes";
		public const String EVENT_OPTION = "option";
		public const String EVENT_AGENDAOPEN = "agendaopen";
		public const String EVENT_AGENDACLOSE = "agendaclose";
		public const String EVENT_AGENDANEW = "agendanew";
		public const String EVENT_AGENDAREFRESH = "agendarefresh";
		public const String EVENT_ITEMSET = "itemset";
		public const String EVENT_REALTIME = "realtime";
		public const String EVENT_SECRET = "secret";
		public const String EVENT_START = "start";
		public const String EVENT_RESULT = "result";
		public const String EVENT_STOP = "stop";
		public const String EVENT_CLIENTVOTED = "clientVoted";
		/// <summary>
		/// Argument names for the realtime, secret and agenda events; Realtime and Secret send
		/// their value as lowercase "true" or "false".
		/// </summary>
		public const String ARG_ISREALTIME = "IsRealtime";
		public const String ARG_ISSECRET = "IsSecret";
		public const String ARG_FILENAME = "FileName";

		/// <summary>
		/// Every handset known to the plug-in. It is handed to each agenda created here, and it is
		/// the lock object that Vote, ResetControlVotes and CreateSynchronizeResultList take while
		/// they touch the list.
		/// </summary>
		private VotingControlList		m_votingControlList;			//  List of all voting controls
		/// <summary>
		/// Colour table handed to each agenda and to each option built by AddVotingOptions and
		/// CreateNewItem; it starts as DefaultVotingOptionColorList.
		/// </summary>
		private OptionColorList			m_optionColorList;				//  List of all option colors

		/// <summary>
		/// Background thread running ThreadResults; StartVoting creates a new one for each vote.
		/// </summary>
		private Thread					m_threadResults;				//  Thread to notify result messages

		/// <summary>
		/// Null before the first agenda is opened and after CloseVotingAgenda; it is also the lock
		/// taken around result calculation, vote resets and saving.
		/// </summary>
		private VotingAgenda			m_agenda;						//  Current agenda

		/// <summary>
		/// Holds the flags shared with the result thread; locking it guards GotNewResult and every
		/// write to m_twTraceVote.
		/// </summary>
		private VotingParams			m_params;						//  To coordinate thread access
		/// <summary>
		/// Null unless tracing is on between TraceVoteStart and TraceVoteStop; VotingEvent and
		/// TraceVote write nothing while it is null.
		/// </summary>
		private XmlTextWriter			m_twTraceVote;					//  Voting trace xml writer

		/// <summary>
		/// Body of the result thread: it polls until m_params.IsVoting turns false and, in realtime
		/// mode, sends a result round only when a vote or cancel has arrived since the last poll.
		/// With realtime off nothing is sent from here and the flag stays set until realtime
		/// returns.
		/// </summary>
		public void ThreadResults()
		{
			try
			{
				while (m_params.IsVoting)
				{
					if (Realtime)
					{
						bool send = false;
						// GotNewResult is read and cleared in one locked step, so a vote arriving
						// meanwhile sets it again and is sent next round rather than lost; the
						// send itself runs after the lock is released.
						lock (m_params)
						{
							if (m_params.GotNewResult)
							{
								m_params.GotNewResult = false;
								send = true;
							}
						}
						if (send)
						{
							NotifyVotingResults();
						}
					}
					// Polling every 500 ms caps result rounds at about two per second; many votes
					// between two polls, say 30 within 400 ms, give a single round.
					Thread.Sleep(500);
				}
			}
			catch (Exception exc)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInVoting.ThreadResults", exc.ToString());
			}
		}
		//------------------------------------------------------------------------------

		//  Default voting option colors
		public static OptionColorList DefaultVotingOptionColorList()
		{
			try
			{
				OptionColorList optionColorList = new OptionColorList();
				// Entries with ID -1 tie a colour to an option name, for the ++/+/0/-/-- scale and
				// its worded counterparts, where matching steps share a colour.
				optionColorList.Add(-1, "++", "#00FF00");
				optionColorList.Add(-1, "+", "#009F00");
				optionColorList.Add(-1, "0", "#FFFFFF");
				optionColorList.Add(-1, "-", "#9F0000");
				optionColorList.Add(-1, "--", "#FF0000");
				optionColorList.Add(-1, "Strong Yes", "#00FF00");
				optionColorList.Add(-1, "Yes", "#009F00");
				optionColorList.Add(-1, "Abstain", "#FFFFFF");
				optionColorList.Add(-1, "No", "#9F0000");
				optionColorList.Add(-1, "Strong No", "#FF0000");
				// Entries with a null name give option IDs 1 to 13 a gray that is darkest at ID 7
				// and symmetrical around it, so IDs 6 and 8 share a gray, as do 1 and 13.
				optionColorList.Add(1, null, "#DFDFDF");
				optionColorList.Add(2, null, "#BFBFBF");
				optionColorList.Add(3, null, "#9F9F9F");
				optionColorList.Add(4, null, "#7F7F7F");
				optionColorList.Add(5, null, "#5F5F5F");
				optionColorList.Add(6, null, "#3F3F3F");
				optionColorList.Add(7, null, "#1F1F1F");
				optionColorList.Add(8, null, "#3F3F3F");
				optionColorList.Add(9, null, "#5F5F5F");
				optionColorList.Add(10, null, "#7F7F7F");
				optionColorList.Add(11, null, "#9F9F9F");
				optionColorList.Add(12, null, "#BFBFBF");
				optionColorList.Add(13, null, "#DFDFDF");
				return optionColorList;
			}
			catch(Exception)
			{
			}
			// Reached only when building the list throws; the caller then gets null.
			return null;
		}

		/// <summary>
		/// Sets up the idle state: no agenda, the default colour table, an empty handset list with
		/// votes reset, realtime mode on and no result thread.
		/// </summary>
		public FlexPlugInVoting(IFlexPlugIn iFlexPlugIn, Control parentControl): base(iFlexPlugIn, parentControl)
		{
			try
			{
				m_agenda = null;
				m_optionColorList = DefaultVotingOptionColorList();
				m_votingControlList = new VotingControlList();
				ResetControlVotes();
				m_params = new VotingParams();
				// Assigned on m_params directly rather than through the Realtime property, so no
				// realtime event is sent during construction.
				m_params.IsRealtime = true;
				m_params.IsVoting = false;
				m_params.GotNewResult = false;
				m_threadResults = null;
			}
			catch (Exception exc)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInVoting.FlexPlugInVoting", exc.ToString());
			}
		}

		public override string Type()
		{
			return "voting";
		}
		//------------------------------------------------------------------------------

		public override string Version()
		{
			return "0.01 - 2006/08/22";
		}
		//------------------------------------------------------------------------------

		public override string Author()
		{
			return "XYZ";
		}
		//------------------------------------------------------------------------------

		public override string Description()
		{
			return "Flex plugin - Voting control";
		}
		//------------------------------------------------------------------------------

		public override bool Dispose()
		{
			try
			{
				// Only clears the voting flag, so a running result thread leaves its loop after
				// its current sleep; true is returned even if this throws.
				m_params.IsVoting = false;
			}
			catch (Exception exc)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInVoting.Dispose", exc.ToString());
			}
			return true;
		}
		//------------------------------------------------------------------------------

		public VotingAgenda Agenda
		{
			get
			{
				return m_agenda;
			}
		}
		//------------------------------------------------------------------------------

		public bool Realtime
		{
			get
			{
				return m_params.IsRealtime;
			}
			set
			{
				try
				{
					// The mode is stored before the event goes out; votes received while realtime
					// is off leave GotNewResult set, so the thread sends them at its first poll
					// after realtime is turned back on.
					m_params.IsRealtime = value;
					FlexArgList args = new FlexArgList();
					// bool.ToString gives "True" or "False", lowered here to the same "true" or
					// "false" spelling that CreateSynchronizeList uses.
					args.Add(ARG_ISREALTIME, value.ToString().ToLower());
					VotingEvent(EVENT_REALTIME, args, "Changed realtime run mode.");
				}
				catch (Exception exc)
				{
					m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInVoting.Realtime", exc.ToString());
				}
			}
		}
		//------------------------------------------------------------------------------

		public bool Secret
		{
			get
			{
				return m_params.IsSecret;
			}
			set
			{
				try
				{
					// NotifyCurrentVotingItem assigns this once per agenda language, so each
					// itemset it sends is followed by a secret event.
					m_params.IsSecret = value;
					FlexArgList args = new FlexArgList();
					args.Add(ARG_ISSECRET, value.ToString().ToLower());
					VotingEvent(EVENT_SECRET, args, "Changed secret mode.");
				}
				catch (Exception exc)
				{
					m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInVoting.Secret", exc.ToString());
				}
			}
		}
		//------------------------------------------------------------------------------

		public bool NotifyAgendaEdit
		{
			get
			{
				return m_params.NotifyAgendaEdit;
			}
			set
			{
				// When true, ChangeCurrentItem, DeleteCurrentItem, InsertNewItem and AppendNewItem
				// send an agendarefresh with reloaded file data after saving.
				m_params.NotifyAgendaEdit = value;
			}
		}
		//------------------------------------------------------------------------------

		public bool NotifyAgendaResults
		{
			get
			{
				return m_params.NotifyAgendaResults;
			}
			set
			{
				// When true, ClearVotingResults and StopVoting send an agendarefresh with reloaded
				// file data after the agenda is saved.
				m_params.NotifyAgendaResults = value;
			}
		}
		//------------------------------------------------------------------------------

		public VotingControlList VotingControlList
		{
			get
			{
				return m_votingControlList;
			}
		}
		//------------------------------------------------------------------------------

		public OptionColorList OptionColorList
		{
			get
			{
				return m_optionColorList;
			}
			set
			{
				m_optionColorList = value;
			}
		}
		//------------------------------------------------------------------------------

		private void VotingEvent(String votingEvent, FlexArgList args, String comment)
		{
			try
			{
				// The host is notified before the trace is written, so a trace failure cannot hold
				// back the event, while an exception from the host skips the trace entry.
				m_iFlexPlugIn.FlexPlugInEvent(this, votingEvent, args, comment);

				//  Add event to vote trace file; the result thread's events are traced too, so
				//  under the lock that Vote holds while it traces
				lock (m_params)
				{
					if (m_twTraceVote != null)
					{
						m_twTraceVote.WriteStartElement(votingEvent);
						// Null args give an element without attributes, as for start, stop,
						// agendanew and agendaclose.
						if (args != null)
						{
							foreach (FlexArg arg in args)
							{
								m_twTraceVote.WriteAttributeString(arg.Name, arg.Value);
							}
						}
						m_twTraceVote.WriteEndElement();
					}
				}
			}
			catch(Exception exc)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInVoting.VotingEvent", exc.ToString());
			}
		}
		//------------------------------------------------------------------------------

		private void ResetControlVotes()
		{
			try
			{
				// Reset under the list's lock so it cannot interleave with Vote adding a handset
				// or with CreateSynchronizeResultList walking the list.
				lock (m_votingControlList)
				{
					m_votingControlList.ResetVotes();
				}
			}
			catch (Exception exc)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInVoting.ResetControlVotes", exc.ToString());
			}
		}
		//------------------------------------------------------------------------------

		public void ClearVotingResults()
		{
			try
			{
				// Needs an open agenda with a current item, or the exception is reported. Clients
				// first get the emptied item and its zero results, then the item is marked CHANGED
				// and saved with individual votes but without overwriting the file.
				m_agenda.VotingItem.ResetVotes();
				NotifyCurrentVotingItem();
				m_agenda.VotingItem.State = VotingItem.VotingItemState.CHANGED;
				SaveAgenda(true, false);
				if (m_params.NotifyAgendaResults)
				{
					CreateSynchronizeAgendaRefresh(true, true);
				}
			}
			catch (Exception exc)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInVoting.ClearVotingResults", exc.ToString());
			}
		}
		//------------------------------------------------------------------------------

		public void ClearVotingControlList()
		{
			// Empties the handset list; a handset that votes afterwards is added again by Vote
			// under its ID.
			m_votingControlList.Clear();
		}
		//------------------------------------------------------------------------------

		public void AddVotingControl(int controlID, String controlName)
		{
			try
			{
				// Registers a handset with a display name; Vote adds unknown handsets by itself,
				// named after their ID.
				m_votingControlList.Add(controlID, controlName);
			}
			catch (Exception exc)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInVoting.AddVotingControl", exc.ToString());
			}
		}
		//------------------------------------------------------------------------------

		private FlexArgList CreateSynchronizeAgendaRefresh(bool b_notify, bool b_reload)
		{
			// Builds the agendarefresh arguments with title, comment, file name and the agenda
			// file's data and returns them, or null when no agenda is open. b_reload makes
			// GetFileData read again; otherwise it runs only when no file data is cached. b_notify
			// also sends the list as an event.
			FlexArgList args = null;
			try
			{
				if (m_agenda != null)
				{
					args = new FlexArgList(EVENT_AGENDAREFRESH);
					args.Add("Title", m_agenda.Title);
					args.Add("Comment", m_agenda.Comment);
					args.Add(ARG_FILENAME, m_agenda.FileName);
					if ((m_agenda.FileData == null) || (b_reload))
					{
						m_agenda.GetFileData();
					}
					args.Add("FileData", m_agenda.FileData);
					if (b_notify)
						VotingEvent(EVENT_AGENDAREFRESH, args, "Voting agenda has to be refreshed.");
				}
			}
			catch(Exception exc)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInVoting.CreateSynchronizeAgendaRefresh", exc.ToString());
			}
			return args;
		}
		//------------------------------------------------------------------------------

		public bool OpenVotingAgenda(String fileName)
		{
			try
			{
				// Refused while a vote runs, returning false.
				if (m_params.IsVoting)
				{
					return false;
				}
				
				//  Create a new agenda and load it from file
				CloseVotingAgenda(false);
				// The previous agenda has just been closed, which sends agendaclose, while the
				// refresh that follows it sends nothing because m_agenda is null at that point;
				// the new agenda is then loaded from fileName with the shared handset list and
				// colour table.
				m_agenda = new VotingAgenda(fileName, m_votingControlList, this, m_iFlexPlugIn, this.OptionColorList);
				// When the file does not give a valid agenda, m_agenda still holds the new object
				// and false is returned without any open events.
				if ((m_agenda != null) && (m_agenda.IsValid))
				{
					// Clients get agendaopen, then agendarefresh with freshly read file data, then
					// the current item and its results.
					VotingEvent(EVENT_AGENDAOPEN, new FlexArgList(null,  
                        "Title", m_agenda.Title,
                        "Comment", m_agenda.Comment,
						ARG_FILENAME, m_agenda.FileName), "Voting agenda has been opened.");
					CreateSynchronizeAgendaRefresh(true, true);
					//  Start with the latest item of the agenda
					NotifyCurrentVotingItem();			
					return true;
				}
				return false;
			}
			catch(Exception exc)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInVoting.OpenVotingAgenda", exc.ToString());
			}
			return false;
		}
		//------------------------------------------------------------------------------

		public void NewVotingAgenda()
		{
			try
			{
				// Refused while a vote runs.
				if (m_params.IsVoting)
				{
					return;
				}
				
				//  Create a clean agenda without any items
				m_agenda = new VotingAgenda(null, m_votingControlList, this, m_iFlexPlugIn, this.OptionColorList);
				// Unlike OpenVotingAgenda, the previous agenda is replaced without
				// CloseVotingAgenda, so no agendaclose is sent, and no current item or results are
				// announced afterwards.
				if ((m_agenda != null) && (m_agenda.IsValid))
				{
					VotingEvent(EVENT_AGENDANEW, null, "New voting agenda is created.");
					CreateSynchronizeAgendaRefresh(true, true);
				}
			}
			catch(Exception exc)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInVoting.NewVotingAgenda", exc.ToString());
			}
		}
		//------------------------------------------------------------------------------

		public void CloseVotingAgenda(bool b_individualVotes)
		{
			try
			{
				// A running vote is stopped first, which saves the agenda with the given
				// individual-votes choice and without overwriting the file; when no vote runs,
				// StopVoting returns at once.
				StopVoting(b_individualVotes, false);
				if (m_agenda != null)
				{
					m_agenda.Clear();
					m_agenda = null;
				}
				// agendaclose is sent even when no agenda was open; the refresh after it sends
				// nothing because m_agenda is now null.
				VotingEvent(EVENT_AGENDACLOSE, null, "Voting agenda is closed.");
				CreateSynchronizeAgendaRefresh(true, true);
			}
			catch(Exception exc)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInVoting.SetVotingAgenda", exc.ToString());
			}
		}
		//------------------------------------------------------------------------------

		public bool ReOpenVotingAgenda()
		{
			try
			{
				// Reloads the agenda from its current file name, for example after
				// ChangeVotingAgendaFileName; true means only that an agenda existed, since the
				// result of OpenVotingAgenda, which refuses during a vote, is not passed on.
				if (m_agenda == null)
				{
					return false;
				}
				OpenVotingAgenda(m_agenda.FileName);
				return true;
			}
			catch(Exception exc)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInVoting.ReOpenVotingAgenda", exc.ToString());
			}
			return false;
		}
		//------------------------------------------------------------------------------

		//---  Voting item related display functions  --------------------------
		public void ChangeVotingAgendaFileName(String fileName)
		{
			try
			{
				// Only the stored name changes; no event is sent and nothing is loaded or saved
				// here.
				if (m_agenda != null)
				{
					m_agenda.FileName = fileName;
				}
			}
			catch(Exception exc)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInVoting.NewVotingAgenda", exc.ToString());
			}
		}
		//------------------------------------------------------------------------------

		private void AddVotingOptions(VotingItem votingItem, String optionList, String ISO)
		{
			// optionList holds entries split by '|', each an ID and a text split by ','; for
			// example "1,Yes|2,No" adds option 1 "Yes" and option 2 "No" in language ISO. A null
			// optionList adds no options.
			char[] chars = {'|'};
			char[] charv = {','};
			try
			{
				if ((votingItem != null) && (optionList != null))
				{
					String[] opts = optionList.Split(chars);
					if (opts != null)
					{
						foreach (String opt in opts)
						{
							String[] oc = opt.Split(charv);
							// Entries without a comma are skipped, and text after a second comma
							// is dropped, so "3,Yes, please" adds option 3 "Yes".
							if ((oc != null) && (oc.Length >= 2))
							{
								int oid;
								// An ID that does not parse leaves oid at 0, and the option is
								// still added with ID 0.
								int.TryParse(oc[0], out oid);
								votingItem.OptionList.Add(new VotingOption(oid, ISO, oc[1], m_agenda.m_languages, this.OptionColorList));
							}
						}
					}
				}
			}
			catch(Exception exc)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInVoting.AddVotingTypes", exc.ToString());
			}
		}
		//------------------------------------------------------------------------------

		public void AppendVotingItem(String title, String comment, String optionList, String ISO)
		{
			try
			{
				// Without an agenda an error is reported; during a vote the call is ignored
				// without any message.
				if (m_agenda == null)
				{
					m_iFlexPlugIn.FlexPlugInError(this, "Error in FlexPlugInVoting.AppendVotingItem", "No valid agenda selected.");
					return;
				}

				if (!m_params.IsVoting)
				{
					// The item is added last and read back from index Count-1 to attach its
					// options; this method sends no event.
					m_agenda.Add(new VotingItem(ISO, title, comment));
					VotingItem votingItem = (VotingItem)m_agenda[m_agenda.Count-1];
					AddVotingOptions(votingItem, optionList, ISO);
				}
			}
			catch(Exception exc)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInVoting.AppendVotingItem", exc.ToString());
			}
		}
		//------------------------------------------------------------------------------

		public void InsertVotingItem(String title, String comment, int index, String optionList, String ISO)
		{
			try
			{
				if (m_agenda == null)
				{
					m_iFlexPlugIn.FlexPlugInError(this, "Error in FlexPlugInVoting.InsertVotingItem", "No valid agenda selected.");
					return;
				}

				if (!m_params.IsVoting)
				{
					// The index is clamped to 0..Count, so an index past the end appends.
					if (index < 0)
					{
						index = 0;
					}
					else if (index > m_agenda.Count)
					{
						index = m_agenda.Count;
					}
					m_agenda.Insert(index, new VotingItem(ISO, title, comment));
					// The item is read back from the clamped index to attach its options; no event
					// is sent here either.
					VotingItem votingItem = (VotingItem)m_agenda[index];
					AddVotingOptions(votingItem, optionList, ISO);
				}
			}
			catch(Exception exc)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInVoting.InsertVotingItem", exc.ToString());
			}
		}
		//------------------------------------------------------------------------------

		public void ChangeCurrentItem(String title, String comment, String votingOptions)
		{
			try
			{
				// Replaces the current item with one parsed by CreateNewItem; a parse failure
				// yields null and leaves the agenda untouched.
				VotingItem votingItem = CreateNewItem(title, comment, votingOptions);
				if (votingItem == null)
				{
					return;
				}
				VotingItem votingItemOld = m_agenda.VotingItem;
				// The old item is marked DELETED and stays in the agenda until after the save, and
				// the replacement is inserted at the current index and marked NEW, so Save sees
				// both items with their states; only then is the old item removed.
				m_agenda.VotingItem.State = VotingItem.VotingItemState.DELETED;
				m_agenda.Insert(m_agenda.VotingItemIndex, votingItem);
				m_agenda.VotingItem.State = VotingItem.VotingItemState.NEW;
				m_agenda.Save(true, false);
				m_agenda.Remove(votingItemOld);
				if (m_params.NotifyAgendaEdit)
				{
					CreateSynchronizeAgendaRefresh(true, true);
				}
				NotifyCurrentVotingItem();
			}
			catch(Exception exc)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInVoting.ChangeCurrentItem", exc.ToString());
			}
		}
		//------------------------------------------------------------------------------

		public void DeleteCurrentItem()
		{
			if (m_agenda != null && m_agenda.VotingItem != null)
			{
				// The item is marked DELETED and saved before it is removed; the selection is then
				// set again from the unchanged index, after the removal has shifted the following
				// items down.
				m_agenda.VotingItem.State = VotingItem.VotingItemState.DELETED;
				m_agenda.Save(true, false);
				m_agenda.Remove(m_agenda.VotingItem);
				m_agenda.SetVotingItem(m_agenda.VotingItemIndex);
				if (m_params.NotifyAgendaEdit)
				{
					CreateSynchronizeAgendaRefresh(true, true);
				}
				NotifyCurrentVotingItem();
			}
		}
		//------------------------------------------------------------------------------

		private VotingItem CreateNewItem(String title, String comment, String votingOptions)
		{
			try
			{
				// Parses the editor's strings: title and comment are "ISO##text" per language
				// joined by ";;", options are "ISO##text@text..." per language joined by ";;". For
				// example title "en##Budget;;de##Haushalt" with options "en##Yes@No;;de##Ja@Nein"
				// gives option 1 Yes/Ja and option 2 No/Nein. A malformed part, such as an empty
				// title or one without "##", throws inside the try, is reported and yields null.
				String[] newTitles = title.Split(new String[] {";;"}, StringSplitOptions.RemoveEmptyEntries);
				String[] newComments = comment.Split(new String[] {";;"}, StringSplitOptions.RemoveEmptyEntries);
				String[] newOptionsGroups = votingOptions.Split(new String[] {";;"}, StringSplitOptions.RemoveEmptyEntries);

				String[] initialItem = newTitles[0].Split(new String[] {"##"}, StringSplitOptions.None);
				// An empty comment gives the item an empty comment in the title's language.
				String[] initialComment = newComments.Length > 0 ? newComments[0].Split(new String[] {"##"}, StringSplitOptions.None) : new String[] {initialItem[0], ""};
				// The first title sets the item's language and text; only the text of the first
				// comment is used, and with no comment at all the item gets an empty one. Later
				// titles and comments are appended as further translations.
				VotingItem newItem = new VotingItem(initialItem[0], initialItem[1], initialComment[1]);

				for(int i = 1; i < newTitles.Length; i++)
				{
					String[] newItem2 = newTitles[i].Split(new String[] {"##"}, StringSplitOptions.None);
					newItem.Title.Add(new LanguageText(newItem2[0], newItem2[1]));
				}
				for(int c = 1; c < newComments.Length; c++)
				{
					String[] newComment = newComments[c].Split(new String[] {"##"}, StringSplitOptions.None);
					newItem.Comment.Add(new LanguageText(newComment[0], newComment[1]));
				}

				int optionscount = 0;
				foreach (String newOptionsGroup in newOptionsGroups)
				{
					String[] optionGroup = newOptionsGroup.Split(new String[] {"##"}, StringSplitOptions.RemoveEmptyEntries);
					// Groups that do not split into exactly an ISO code and a text are skipped;
					// the first group kept creates the options, numbered from 1 in order.
					if(optionGroup.Length == 2)
					{
						String[] optionText = optionGroup[1].Split(new String[] {"@"}, StringSplitOptions.None);
						if (newItem.OptionList.Count == 0)
						{
							foreach(String optionTextString in optionText)
							{
								optionscount++;
								VotingOption votingOption = new VotingOption(optionscount, optionGroup[0], optionTextString, new ArrayList(), OptionColorList);
								votingOption.Name.Add(new LanguageText(optionGroup[0], optionTextString));
								newItem.OptionList.Add(votingOption);
							}
						}
						else
						{
							// Later groups add one translation per existing option by position;
							// fewer texts than options throw and make the whole item fail, while
							// extra texts are ignored.
							int optioncount = 0;
							foreach(VotingOption votingOption in newItem.OptionList)
							{
								votingOption.Name.Add(new LanguageText(optionGroup[0], optionText[optioncount++]));
							}
						}
					}
				}

				return newItem;
			}
			catch(Exception exc)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Error while creating new item", exc.ToString());
			}
			return null;
		}
		//------------------------------------------------------------------------------

		public void InsertNewItem(String title, String comment, String votingOptions)
		{
			try
			{
				VotingItem newItem = CreateNewItem(title, comment, votingOptions);
				if (newItem == null)
				{
					return;
				}
				// The new item is inserted at the current index, ahead of the item that was
				// current, then marked NEW through m_agenda.VotingItem and saved with individual
				// votes.
				m_agenda.Insert(m_agenda.VotingItemIndex, newItem);
				m_agenda.VotingItem.State = VotingItem.VotingItemState.NEW;
				m_agenda.Save(true, false);
				if (m_params.NotifyAgendaEdit)
				{
					CreateSynchronizeAgendaRefresh(true, true);
				}
				NotifyCurrentVotingItem();
			}
			catch(Exception exc)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInVoting.InsertNewItem", exc.ToString());
			}
		}
		//------------------------------------------------------------------------------

		public void AppendNewItem(String title, String comment, String votingOptions)
		{
			try
			{
				VotingItem newItem = CreateNewItem(title, comment, votingOptions);
				if (newItem == null)
				{
					return;
				}
				// In a non-empty agenda the item goes right after the current one; in an empty
				// agenda it goes at the current index.
				if (m_agenda.Count > 0)
				{
					m_agenda.Insert(m_agenda.VotingItemIndex + 1, newItem);
				}
				else
				{
					m_agenda.Insert(m_agenda.VotingItemIndex, newItem);
				}
				newItem.State = VotingItem.VotingItemState.NEW;
				m_agenda.Save(true, false);
				if (m_params.NotifyAgendaEdit)
				{
					CreateSynchronizeAgendaRefresh(true, true);
				}
				// NextVotingItem moves the selection onto the new item and announces it when the
				// index changes, and the next line announces the current item again, so clients
				// may receive the itemset events twice; during a vote NextVotingItem changes
				// nothing.
				NextVotingItem();
				NotifyCurrentVotingItem();
			}
			catch(Exception exc)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInVoting.AppendNewItem", exc.ToString());
			}
		}
		//------------------------------------------------------------------------------

		private void NotifyCurrentVotingItem()
		{
			// Sends one itemset event per agenda language, then the current results. The item's
			// Title and Comment are read by the language's position, so every item needs one text
			// per agenda language in the same order. With m_agenda null the exception is reported
			// and nothing is sent.
			FlexArgList args = new FlexArgList();
			try
			{
				if (m_agenda.VotingItem != null)
				{
					for(int langCount = 0; langCount < m_agenda.m_languages.Count; langCount++)
					{
						args = new FlexArgList();
						args.Add("ISO", ((Language)m_agenda.m_languages[langCount]).ISO);
						args.Add("Language", ((Language)m_agenda.m_languages[langCount]).Text);
						args.Add("Title", ((LanguageText)m_agenda.VotingItem.Title[langCount]).Text);
						args.Add("Comment", ((LanguageText)m_agenda.VotingItem.Comment[langCount]).Text);
						args.Add("NumberOfOptions", m_agenda.VotingItem.NumberOfOptions.ToString());
						args.Add("VotingItemIndex", m_agenda.VotingItemIndex.ToString());
						VotingEvent(EVENT_ITEMSET, args, "Voting item has been set.");
						args = new FlexArgList();
						Secret = m_agenda.VotingItem.IsSecret;
					}
				}
					// If there is no item, clear the display with the empty item generator
				else
				{
					// With no current item each language gets a placeholder title, zero options
					// and index 0, and secret mode is switched off.
					for(int langCount = 0; langCount < m_agenda.m_languages.Count; langCount++)
					{
						args = new FlexArgList();
						args.Add("ISO", ((Language)m_agenda.m_languages[langCount]).ISO);
						args.Add("Language", ((Language)m_agenda.m_languages[langCount]).Text);
						args.Add("Title", "Empty agenda - no voting items");
						args.Add("Comment", "Empty agenda - no voting items");
						args.Add("NumberOfOptions", "0");
						args.Add("VotingItemIndex", "0");
						VotingEvent(EVENT_ITEMSET, args, "Voting item has been set.");
						Secret = false;
					}
				}
				// Results follow the item events so clients show the counts of the newly selected
				// item.
				NotifyVotingResults();
			}
			catch (Exception exc)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInVoting.NotifyCurrentVotingItem", exc.ToString());
			}
		}
		//------------------------------------------------------------------------------

		public void SetVotingItem(int index)
		{
			try
			{
				if (m_agenda == null)
				{
					m_iFlexPlugIn.FlexPlugInError(this, "Error in FlexPlugInVoting.SetVotingItem", "No valid agenda selected.");
					return;
				}

				if (!m_params.IsVoting)
				{
					// The left operand is read before the call runs, so the index before and after
					// the move are compared and itemset is sent only when the selection actually
					// changed; during a vote the selection cannot move.
					if (m_agenda.VotingItemIndex != m_agenda.SetVotingItem(index))
					{
						NotifyCurrentVotingItem();
					}
				}
			}
			catch (Exception exc)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInVoting.SetVotingItem", exc.ToString());
			}
		}
		//------------------------------------------------------------------------------

		public void PreviousVotingItem()
		{
			try
			{
				if (m_agenda == null)
				{
					m_iFlexPlugIn.FlexPlugInError(this, "Error in FlexPlugInVoting.PreviousVotingItem", "No valid agenda selected.");
					return;
				}

				if (!m_params.IsVoting)
				{
					// Same before-and-after index comparison as in SetVotingItem.
					if (m_agenda.VotingItemIndex != m_agenda.PreviousVotingItem())
					{
						NotifyCurrentVotingItem();
					}
				}
			}
			catch (Exception exc)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInVoting.PreviousVotingItem", exc.ToString());
			}
		}
		//------------------------------------------------------------------------------

		public void NextVotingItem()
		{
			try
			{
				if (m_agenda == null)
				{
					m_iFlexPlugIn.FlexPlugInError(this, "Error in FlexPlugInVoting.NextVotingItem", "No valid agenda selected.");
					return;
				}

				if (!m_params.IsVoting)
				{
					// Same before-and-after index comparison as in SetVotingItem.
					if (m_agenda.VotingItemIndex != m_agenda.NextVotingItemIndex())
					{
						NotifyCurrentVotingItem();
					}
				}
			}
			catch (Exception exc)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInVoting.NextVotingItem", exc.ToString());
			}
		}
		//------------------------------------------------------------------------------

		public void StartVoting()
		{
			try
			{
				// A second call during a vote returns here, so only one result thread runs per
				// vote.
				if (m_params.IsVoting)
				{
					return;
				}
				
				// The flag is raised before the thread starts, since ThreadResults leaves its loop
				// at once while the flag is false.
				m_params.IsVoting = true;
				//  Clear voting results for current voting item
				if (m_agenda != null)
				{
					lock(m_agenda)
					{
						if (m_agenda.VotingItem != null)
						{
							m_agenda.VotingItem.ResetVotes();
							// The item keeps the secret mode in force when the vote starts; its
							// votes are reset under the agenda lock that Vote and CancelVote also
							// take.
							m_agenda.VotingItem.IsSecret = Secret;
						}
					}
				}
				ResetControlVotes();
				VotingEvent(EVENT_START, null, "Voting has started.");
				// Zero results are sent at once; later rounds come from the result thread.
				NotifyVotingResults();
			
				//  Create a thread to send new results from time to time
				m_threadResults = new Thread(new ThreadStart(ThreadResults));
				m_threadResults.Start();
			}
			catch (Exception exc)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInVoting.StartVoting", exc.ToString());
			}
		}
		//------------------------------------------------------------------------------

		public void StopVoting(bool b_individualVotes, bool b_overwriteFile)
		{
			try
			{
				if (!m_params.IsVoting)
				{
					return;
				}
				
				// Clearing the flag ends the result thread after at most one 500 ms sleep; this
				// method does not wait for the thread.
				m_params.IsVoting = false;
				if (m_agenda != null)
				{
					if (m_agenda.VotingItem != null)
					{
						m_agenda.VotingItem.State = VotingItem.VotingItemState.CHANGED;
					}
					// Final results go out here whatever the realtime mode, then the agenda is
					// saved with its stop time.
					NotifyVotingResults();
					SaveAgenda(b_individualVotes, b_overwriteFile);
				}
				// Handset votes are reset only after the agenda has been saved.
				ResetControlVotes();
				VotingEvent(EVENT_STOP, null, "Voting has stopped.");
				if ((m_agenda != null) && m_params.NotifyAgendaResults)
				{
					CreateSynchronizeAgendaRefresh(true, true);
				}
			}
			catch (Exception exc)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInVoting.StopVoting", exc.ToString());
			}
		}
		//------------------------------------------------------------------------------

		public void TraceVoteStart(String fileName)
		{
			try
			{
				// Opens an indented UTF-8 XML file whose root Votes element collects one element
				// per event and per vote until TraceVoteStop closes the root and the file; the
				// stylesheet instruction is written raw right after the XML declaration.
				m_twTraceVote = new XmlTextWriter(fileName, System.Text.Encoding.UTF8);
				m_twTraceVote.Formatting = Formatting.Indented;
				m_twTraceVote.WriteStartDocument();
				m_twTraceVote.WriteRaw("\n<?xml-stylesheet type=\"text/xsl\" href=\"agenda.xsl\"?>");
				m_twTraceVote.WriteStartElement("Votes");
			}
			catch (Exception exc)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInVoting.TraceVoteStart", exc.ToString());
			}
		}
		//------------------------------------------------------------------------------

		public void TraceVoteStop()
		{
			try
			{
				// Closed and cleared under the m_params lock, so the result thread cannot write to
				// the writer while it is being closed.
				lock (m_params)
				{
					if (m_twTraceVote != null)
					{
						m_twTraceVote.WriteEndElement();
						m_twTraceVote.Close();
						m_twTraceVote = null;
					}
				}
			}
			catch (Exception exc)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInVoting.TraceVoteStop", exc.ToString());
			}
		}
		//------------------------------------------------------------------------------

		private void TraceVote(String controlID, String optionID)
		{
			try
			{
				// Takes no lock itself; both callers, Vote and CancelVote, hold m_params while
				// calling it.
				if (m_twTraceVote != null)
				{
					m_twTraceVote.WriteStartElement("Vote");
					m_twTraceVote.WriteAttributeString("ControlID", controlID);
					m_twTraceVote.WriteAttributeString("OptionID", optionID);
					m_twTraceVote.WriteEndElement();
				}
			}
			catch (Exception exc)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInVoting.TraceVote", exc.ToString());
			}
		}
		//------------------------------------------------------------------------------

		public void Vote(int controlID, int optionID)
		{
			try
			{
				// Votes outside a running vote and handset IDs of zero or below are dropped
				// without any message.
				if (!m_params.IsVoting)
				{
					return;
				}
				
				if (controlID <= 0)
				{
					return;
				}
				VotingControl control;
				// A handset not registered before is added on its first vote, with its ID as its
				// name; the result thread reads the list under the same lock.
				lock (m_votingControlList)
				{
					// Lookup and add happen in one lock, so two votes from a new handset cannot
					// add it twice.
					control = m_votingControlList.Find(controlID);
					if (control == null)
					{
						control = m_votingControlList.Add(controlID, controlID.ToString());
					}
				}
				if (control != null)
				{
					// A handset keeps a single OptionID, so a second vote from it replaces the
					// first.
					control.OptionID = optionID;
					control.HasVoted = true;
					// Inside the m_params lock the result thread's flag is raised, the current
					// item's results are recalculated from the whole handset list under the agenda
					// lock, and the vote is traced before clientVoted is sent, so the trace lists
					// the vote ahead of its event.
					lock (m_params)
					{
						m_params.GotNewResult = true;
						if (m_agenda != null)
						{
							lock (m_agenda)
							{
								m_agenda.VotingItem.CalculateResults(m_votingControlList);
							}
						}
						TraceVote(control.ControlID.ToString(), control.OptionID.ToString());
						FlexArgList args = new FlexArgList();
						args.Add("controlID", controlID.ToString());
						args.Add("optionID", optionID.ToString());
						VotingEvent(EVENT_CLIENTVOTED, args, "A client has voted");
					}
				}
			}
			catch (Exception exc)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInVoting.Vote", exc.ToString());
			}
		}
		//------------------------------------------------------------------------------

		public void CancelVote(int controlID)
		{
			try
			{
				if (!m_params.IsVoting)
				{
					return;
				}
				// Unlike Vote, an unknown handset is not added, and the call then does nothing.
				VotingControl control = m_votingControlList.Find(controlID);
				if (control != null)
				{
					control.HasVoted = false;
					// OptionID -1 marks the handset as having no vote; this -1 is what the trace
					// and the clientVoted event carry.
					control.OptionID = -1;
					lock (m_params)
					{
						m_params.GotNewResult = true;
						if (m_agenda != null)
						{
							lock (m_agenda)
							{
								m_agenda.VotingItem.CalculateResults(m_votingControlList);
							}
						}
						TraceVote(control.ControlID.ToString(), control.OptionID.ToString());
						FlexArgList args = new FlexArgList();
						args.Add("controlID", controlID.ToString());
						args.Add("optionID", "-1");
						VotingEvent(EVENT_CLIENTVOTED, args, "A client has voted");
					 }
				}
			}
			catch (Exception exc)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInVoting.CancelVote", exc.ToString());
			}
		}
		//------------------------------------------------------------------------------

		public void SaveAgenda(bool b_individualVotes, bool b_overwriteFile)
		{
			try
			{
				if (m_agenda == null)
				{
					m_iFlexPlugIn.FlexPlugInError(this, "Error in FlexPlugInVoting.SaveAgenda", "No valid agenda selected.");
					return;
				}
	
				lock (m_agenda)
				{
					// Stop date and time are stamped without zero padding, so 9:05:03 becomes
					// "9:5:3", and the date is year/month/day in the same style.
					m_agenda.StopDate = DateTime.Now.Date.Year.ToString() + "/" + DateTime.Now.Date.Month.ToString() + "/" +  DateTime.Now.Date.Day.ToString();
					m_agenda.StopTime = DateTime.Now.Hour.ToString() + ":" + DateTime.Now.Minute.ToString() + ":" +  DateTime.Now.Second.ToString();
					// The save runs under the agenda lock, so Vote and CancelVote cannot
					// recalculate results while the agenda is written.
					m_agenda.Save(b_individualVotes, b_overwriteFile);
				}
			}
			catch (Exception exc)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInVoting.SaveAgenda", exc.ToString());
			}
		}
		//------------------------------------------------------------------------------

		public int CompairAgendaVotingResults(String fileName1, String fileName2)
		{
			VotingAgenda agenda1 = null;
			VotingAgenda agenda2 = null;
			int percentage = 0;
			try
			{
				// Both files are loaded as separate agendas sharing the handset list and disposed
				// again; the value from CompairVotingResults is multiplied by 100, so a result of
				// 1 yields 100. An exception before the comparison leaves 0.
				agenda1 = new VotingAgenda(fileName1, m_votingControlList, this, m_iFlexPlugIn, this.OptionColorList);
				agenda2 = new VotingAgenda(fileName2, m_votingControlList, this, m_iFlexPlugIn, this.OptionColorList);
				if ((agenda1 == null) || (agenda2 == null))
				{
					percentage = -1;
				}
				else
				{
					percentage = 100 * agenda1.CompairVotingResults(agenda2);
				}

				if (agenda1 != null)
				{
					agenda1.Dispose();
				}
				if (agenda2 != null)
				{
					agenda2.Dispose();
				}
			}
			catch (Exception exc)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInVoting.CompairAgendaVotingResults", exc.ToString());
			}
			return percentage;
		}
		//------------------------------------------------------------------------------

		public EventSyncList CreateSynchronizeResultList(EventSyncList syncList)
		{
			// Appends one result entry per option and language of the current item, then one
			// closing entry with OptionID 0 listing handsets that have not voted. It fills the
			// given syncList, so CreateSynchronizeList can append to its own list, or starts a new
			// one; without an agenda it returns null.
			int maxCount, percentage, percentageNormalized;
			String vControls;
			FlexArgList args;
			try
			{
				if (m_agenda == null)
				{
					return null;
				}
	
				lock (m_agenda)
				{
					maxCount = 0;
					// vControls starts with a space and holds each handset as "ID, ", for example
					// " 3, 7, 12, "; removing " ID," for each voter leaves the non-voters, and the
					// leading space keeps " 3," from matching inside " 13,".
					vControls = " ";
					lock (m_votingControlList)
					{
						foreach (VotingControl vControl in m_votingControlList)
						{
							vControls += vControl.ControlID + ", ";
						}
					}
					if (syncList == null)
					{
						syncList = new EventSyncList();
					}
					if (m_agenda.VotingItem != null)
					{
						//  Calculate max count
						foreach (VotingOption option in m_agenda.VotingItem.OptionList)
						{
							// maxCount is the highest vote count of any option and is the base of
							// the normalized percentage.
							maxCount = option.NumberOfVotes > maxCount ? option.NumberOfVotes : maxCount;
						}
						foreach (VotingOption option in m_agenda.VotingItem.OptionList)
						{
							for(int langCount = 0; langCount < m_agenda.m_languages.Count; langCount++)
							{
								args = new FlexArgList(EVENT_RESULT);
								args.Add("NumberOfVotes", m_agenda.VotingItem.NumberOfVotes.ToString());
								args.Add("OptionID", option.ID.ToString());
								args.Add("ISO", ((Language)m_agenda.m_languages[langCount]).ISO);
								args.Add("Language", ((Language)m_agenda.m_languages[langCount]).Text);
								args.Add("OptionName", option.Name[langCount].Text);
								args.Add("OptionNumberOfVotes", option.NumberOfVotes.ToString());
								args.Add("Color", option.Color.Color);
								String votingControls = "";
								// In secret mode no handset IDs are sent per option and none are
								// removed from vControls, so the closing entry lists every
								// handset.
								if (!Secret)
								{
									foreach (VotingControl vControl in option.VotingControlList)
									{
										votingControls += vControl.ControlID + ",";
										// This runs once per language, but after the first
										// language the handset is already gone and Replace changes
										// nothing.
										vControls = vControls.Replace(" " + vControl.ControlID + ",", "");
									}
								}
								args.Add("OptionControls", votingControls);
								if (m_agenda.VotingItem.NumberOfVotes != 0)
								{
									// Integer division truncates: 3 of 7 votes give 42, and with a
									// top count of 4 the normalized value is 75, so the option
									// with the top count shows 100 whenever any option has votes.
									percentage = option.NumberOfVotes * 100 / m_agenda.VotingItem.NumberOfVotes;
									if (maxCount == 0)
									{
										percentageNormalized = 0;
									}
									else
									{
										percentageNormalized = option.NumberOfVotes * 100 / maxCount;
									}
								}
								else
								{
									// With no votes on the item both percentages are 0, avoiding a
									// division by zero.
									percentage = 0;
									percentageNormalized = 0;
								}
								args.Add("OptionPercentage", percentage.ToString());
								args.Add("OptionPercentageNormalized", percentageNormalized.ToString());
                            
								syncList.Add(args);
							}
						}
					}

					args = new FlexArgList(EVENT_RESULT);
					args.Add("OptionID", "0");
					// Spaces are stripped, so in the example where 3 and 7 have voted the closing
					// entry carries "12,".
					args.Add("OptionControls", vControls.Replace(" ", ""));
					syncList.Add(args);
				}
			}
			catch(Exception exc)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInVoting.CreateSynchronizeResultList", exc.ToString());
			}
			return syncList;
		}
		//------------------------------------------------------------------------------

		private void NotifyVotingResults()
		{
			try
			{
				// Builds a fresh result list and sends each entry, the closing OptionID 0 entry
				// included, as its own result event; without an agenda nothing is sent.
				EventSyncList syncList = CreateSynchronizeResultList(null);
				if (syncList != null)
				{
					foreach(FlexArgList args in syncList)
					{
						VotingEvent(EVENT_RESULT, args, "Received voting results.");
					}
				}
			}
			catch(Exception exc)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInVoting.NotifyVotingResults", exc.ToString());
			}
		}
		//------------------------------------------------------------------------------

		//---  Synchronize voting environment -----------------------------------
		public EventSyncList CreateSynchronizeList()
		{
			EventSyncList syncList;
			FlexArgList args;
			try
			{
				// Builds the full state for a client that joins late: realtime and secret modes,
				// then with an agenda open agendaopen, agendarefresh, itemset per language, the
				// results and a start event when a vote runs. Without an agenda only the two modes
				// are listed; an exception gives null.
				syncList = new EventSyncList();
				syncList.Add(EVENT_REALTIME, ARG_ISREALTIME, m_params.IsRealtime ? "true" : "false");
				syncList.Add(EVENT_SECRET, ARG_ISSECRET, Secret ? "true" : "false");
				
				if (m_agenda != null)
				{
					syncList.Add(EVENT_AGENDAOPEN, "Title", m_agenda.Title, "Comment", m_agenda.Comment, ARG_FILENAME, m_agenda.FileName);
					// Passing false for both flags neither sends the refresh nor rereads the file,
					// unless no file data is cached yet.
					syncList.Add(CreateSynchronizeAgendaRefresh(false, false));

					if (m_agenda.VotingItem != null)
					{
						for (int keycount = 0; keycount < m_agenda.m_languages.Count; keycount++)
						{
							args = new FlexArgList(EVENT_ITEMSET);
							args.Add("ISO", ((Language)m_agenda.m_languages[keycount]).ISO);
							args.Add("Language", ((Language)m_agenda.m_languages[keycount]).Text);
							args.Add("Title", ((LanguageText)m_agenda.VotingItem.Title[keycount]).Text);
							args.Add("Comment",  ((LanguageText)m_agenda.VotingItem.Comment[keycount]).Text);
							args.Add("NumberOfOptions", m_agenda.VotingItem.NumberOfOptions.ToString());
							args.Add("VotingItemIndex", m_agenda.VotingItemIndex.ToString());

							syncList.Add(args);
						}
					}
					else
					{
						// These placeholder entries carry no VotingItemIndex, unlike those sent by
						// NotifyCurrentVotingItem.
						for(int keycount = 0; keycount < m_agenda.m_languages.Count; keycount++)
						{
							args = new FlexArgList(EVENT_ITEMSET);
							args.Add("ISO", ((Language)m_agenda.m_languages[keycount]).ISO);
							args.Add("Language", ((Language)m_agenda.m_languages[keycount]).Text);
							args.Add("Title", "Empty agenda - no voting items");
							args.Add("Comment", "Empty agenda - no voting items");
							args.Add("NumberOfOptions", "0");
							syncList.Add(args);
						}
					}
					CreateSynchronizeResultList(syncList);
					if (m_params.IsVoting)
					{
						// start is listed after the agenda, item and result entries.
						syncList.Add(EVENT_START);
					}
				}
				return syncList;
			}
			catch (Exception exc)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInVoting.CreateSynchronizeList", exc.ToString());
			}
			return null;
		}
	}
}
