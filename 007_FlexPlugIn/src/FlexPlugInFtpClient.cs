/*
 * Wraps an ftpclient.FtpClient as a Flex plugin. The constructor creates the client, stores it in
 * the inherited m_ftp and registers this object for its IFtpEvent callbacks, so traffic and state
 * changes reach the host through FlexPlugInFtp. Start opens the control connection and then logs
 * in. Send, Get, Put and List work on that session, and Stop or Dispose closes it. Most calls
 * catch exceptions and report them through FlexPlugInError instead of throwing.
 */
using ftp;
using ftpclient;
using FlexInterop;
using System;
using System.Windows.Forms;

namespace FlexPlugIn
{
	/******************/
	/* FlexPlugInFtpClient */
	/******************/
	public class FlexPlugInFtpClient: FlexPlugInFtp
	{
		/// <summary>
		/// This is the same object as m_ftp, kept with its concrete type for client-only members.
		/// It stays null if the constructor threw.
		/// </summary>
		private FtpClient m_ftpClient;			// Client object

		public FlexPlugInFtpClient(IFlexPlugIn iFlexPlugIn, Control parentControl) : base(iFlexPlugIn, parentControl)
		{
			try
			{
				m_ftpClient = new FtpClient();
				m_ftp = m_ftpClient; // m_ftp required by methodes in FlexPlugInFtp
				// Notify this(interface ftp.IFtpEvent) about the communication
				m_ftpClient.CatchEvent(this);
			}
			catch(Exception e)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInFtpClient.FlexPlugInFtpClient", e.ToString());
			}
		}

		public override string Type()
		{
			return "ftpclient";
		}

		public override string Version()
		{
			return "0.01 - 2005/11/23";
		}

		public override string Author()
		{
			return "Jane Doe";
		}

		public override string Description()
		{
			return "Flex plugin - FTP client";
		}

		/// <summary>
		/// Closes the session before disposing the client, swallows any exception and returns true
		/// in every case.
		/// </summary>
		public override bool Dispose()
		{
			try
			{
				Stop();

				if(m_ftpClient != null)
				{
					m_ftpClient.Dispose();
				}
			}
			catch(Exception)
			{
			}
			
			return true;
		}


		/************/
		/* Property */
		/************/
		public bool LoggedIn
		{
			get
			{
				// Returns false both when there is no connection object and when the connection is
				// not logged in.
				return (m_ftpClient.FtpConnection != null && m_ftpClient.FtpConnection.LoggedIn);
			}
		}

		/// <summary>
		/// These pass-through properties read and write the FtpClient directly, and nothing is
		/// cached here.
		/// </summary>
		public bool UseAsTcpIpOnly
		{
			set
			{
				m_ftpClient.UseAsTcpIpOnly = value;
			}
			get
			{
				return m_ftpClient.UseAsTcpIpOnly;
			}
		}

		public int BufferSize
		{
			set
			{
				m_ftpClient.BufferSize = value;
			}
			get
			{
				return m_ftpClient.BufferSize;
			}
		}

		public bool ASyncReceive
		{
			set
			{
				m_ftpClient.ASyncReceive = value;
			}
			get
			{
				return m_ftpClient.ASyncReceive;
			}
		}

		public bool ASyncSend
		{
			set
			{
				m_ftpClient.ASyncSend = value;
			}
			get
			{
				return m_ftpClient.ASyncSend;
			}
		}



		/*************************/
		/* Start and Stop */
		/*************************/
		public bool Start(string ip, int portRemote, int portLocal, string user, string password)
		{
			try
			{
				// Open must succeed before Login is tried. A failure in either step returns false
				// with no error report; only exceptions go to FlexPlugInError.
				if (m_ftpClient.Open(ip, portRemote, portLocal) != FTP_ERR.OK)
				{
					return false;
				}

				if (m_ftpClient.Login(user, password) != FTP_ERR.OK)
				{
					return false;
				}

				return true;
			}
			catch(Exception e)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInFtpClient.Start", e.ToString());
			}
			
			return false;
		}

		public void Stop()
		{
			try
			{
				m_ftpClient.Close();
			}
			catch(Exception e)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInFtpClient.Stop", e.ToString());
			}
		}
		public bool IsConnected()
		{
			try
			{
				return m_ftpClient.IsConnected() ? true : false;
			}
			catch(Exception e)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInFtpClient.Stop", e.ToString());
			}
			return false;
		}

		public override FTP_ERR Send(string send)
		{
			try
			{
				// Command valid only in connected state
				if(m_ftpClient.IsConnected())
				{
					// The second argument is null. When not connected, control reaches the
					// WRONG_FORMAT return below, the same code an exception produces.
					return m_ftpClient.Command(send, null);
				}
			}
			catch(Exception e)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInFtpClient.Command", e.ToString());
			}

			return FTP_ERR.WRONG_FORMAT;
		}

		public void Get(string fileLocal, string fileRemote)
		{
			try
			{
				// The argument order here is local then remote, while Put takes remote then local.
				m_ftpClient.Get(fileLocal, fileRemote);
			}
			catch(Exception e)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInFtpClient.Get", e.ToString());
			}
		}

		public void Put(string fileRemote, string fileLocal)
		{
			try
			{
				m_ftpClient.Put(fileRemote, fileLocal);
			}
			catch(Exception e)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInFtpClient.Put", e.ToString());
			}
		}

		public void List()
		{
			try
			{
				string list = null;

				// List fills list through the ref argument, and a null result raises no event.
				m_ftpClient.List(true, ref list);
				if(list != null)
				{
					// A fresh list holding only DataIn is sent instead of the shared m_eventArgs,
					// so this event carries no IP, Port or ConnectionID.
					FlexInterop.FlexArgList args = new FlexInterop.FlexArgList();
					args.Add(FlexPlugInFtp.ARG_DATAIN, list);
					m_iFlexPlugIn.FlexPlugInEvent(this, FlexPlugInFtp.EVENT_DATAIN, args, "Received some data.");
				}
			}
			catch(Exception e)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInFtpClient.Put", e.ToString());
			}
		}

		public void EnableLogging(string loggingFile)
		{
			try
			{
				m_ftpClient.SetLogging(loggingFile);
			}
			catch(Exception e)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInFtpClient.EnableLogging", e.ToString());
			}
		}

		public void DisableLogging()
		{
			try
			{
				// Passing null to SetLogging is how logging is turned off.
				m_ftpClient.SetLogging(null);
			}
			catch(Exception e)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInFtpClient.DisableLogging", e.ToString());
			}
		}
	}
}
