/*
 * Tracks expected replies. Each Reply pairs an id with a reply type and a packet type, plus a wait
 * handle and the body, state and info that are filled in later. BodyParserXML uses a Reply's
 * PacketType to pick the element it reads.
 */
using System.Threading;
using System.Collections;

namespace tccp
	{
	#region Reply

	public class Reply
		{
		private	int				m_id;
		private	string			m_replyType;
		private	string			m_packetType;
		private	ManualResetEvent	m_event;
		private	Body			m_body;
		private	string			m_state;
		private	string			m_info;

			// PROPERTIES
		public	int			ID		{ get { return m_id;		} set { m_id	= value;	} }
		public	string		ReplyType	{ get { return m_replyType;	} set { m_replyType	= value;	} }
		public	string		PacketType	{ get { return m_packetType;	} set { m_packetType	= value;	} }
		public	ManualResetEvent	Event		{ get { return m_event;		} }
		public	Body		Body		{ get { return m_body;	} set { m_body	= value;	} }
		public	string		State		{ get { return m_state;	} set { m_state	= value;	} }
		public	string		Info		{ get { return m_info;	} set { m_info	= value;	} }
		
		public		Reply(int id, string replyType, string packetType)
					{
					m_id		= id;
					m_replyType	= replyType;
					m_packetType	= packetType;

					// Starts unsignaled, so a wait on Event blocks until something sets it.
					m_event		= new ManualResetEvent(false);
					m_body		= null;
					m_state		= null;
					m_info		= null;
					}
		}

	#endregion // Reply

	#region ReplyList

	/// <summary>
	/// Neither Add checks for a duplicate id, and each returns the stored Reply so the caller can
	/// keep it and wait on it.
	/// </summary>
	public class ReplyList : ArrayList
		{
		public 	Reply	Add(int id, string type, string packetType)
			{
			Reply	reply	= new Reply(id, type, packetType);

			base.Add(reply);

			return reply;
			}

		public 	Reply	Add(Reply reply)
			{
			base.Add(reply);

			return reply;
			}
		}
	#endregion // ReplyList
	}
