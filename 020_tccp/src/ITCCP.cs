/*
 * Declares the callbacks a TCCP instance reports to, along with the connection-state and
 * body-format enums. In the shown transports, TCCP_RS232 and TCCP_TCP report failures through
 * OnError with a fixed Guid per call site plus a message. TCCP_TCP also traces link changes
 * through OnTrace and tells an ITCCP_TCP listener whether its link is connected.
 */
using System;

namespace tccp
{
public enum BODY_TYPE { UNSPECIFIED, XML, XML_ALIKE }
public enum TCCP_STATE { IDLE, DISCONNECTED, TRYING2CONNECT, CONNECTED }

#region ITCCP

	public interface	ITCCP
	{
	bool	OnState(TCCP tccp, TCCP_STATE state);
	void	OnError(TCCP tccp, Guid guid, string error);
	void	OnError(TCCP tccp, Guid guid, string error, Exception exc);
	void	OnTrace(TCCP tccp, string trace);

	bool	OnIdentify(TCCP tccp, TCCPIdentification idy, out string state, out string stateInfo);
	bool	OnHelp(TCCP tccp, out string help, out string state, out string stateInfo);

	bool	OnConnect(TCCP tccp, TCCPIdentification idy, out string state, out string stateInfo);

	bool	OnCall(TCCP tccp, string name, TCCPParamList paramList);
	bool	OnFunction(TCCP tccp, string name, TCCPParamList paramListIn, out TCCPParamList paramListOut, out string state, out string stateInfo);
	bool	OnProcess(TCCP tccp, string name, TCCPParamList paramListIn, out TCCPParamList paramListOut, out string state, out string stateInfo);

	bool	OnSet(TCCP tccp, string name, TCCPParamList propertyList);
	bool	OnGet(TCCP tccp, string name, TCCPParamList propertyListIn, out TCCPParamList propertyListOut, out string state, out string stateInfo);

	bool	OnEvent(TCCP tccp, string name, TCCPParamList paramList);
	bool	OnMessage(TCCP tccp, string text);
	}

#endregion // ITCCP

#region ITCCP_TCP

	public interface	ITCCP_TCP
	{
	void	IsConnected(bool b_connected);
	}

#endregion // ITCCP_TCP
}
