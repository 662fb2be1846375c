/*
 * Exercises TCCP endpoints end to end. Two TccpPeer owners answer requests from fixed values and
 * log the calls, sets, events, messages and state changes that reach them, while the tests drive a
 * TCP pair opened by Open and a serial pair over a PtyPair. Requests that return a reply (IDY,
 * HLP, GET, FNC, PRO) are checked from their out values. One-way sends (SET, CAL, EVT, MSG) are
 * checked by polling the receiving peer's log with WaitFor. Each test closes both ends in finally,
 * so a failed assertion never leaves a listener or port open.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ftpclient;
using rs232;
using tccp;
using Xunit;

namespace FlexGUI.Tests
{
  /// <summary>
  /// One TCCP endpoint's owner: answers requests from fixed values and records what reaches it.
  /// </summary>
  class TccpPeer : ITCCP, ITCCP_TCP
  {
    /// <summary>
    /// Written by the endpoint's callbacks and read by the test thread, so every access locks the
    /// list itself.
    /// </summary>
    readonly List<string> m_log = new List<string>();
    /// <summary>
    /// Returned as stateInfo by every handler that succeeds; one test sets it to empty to check
    /// that empty values survive the body encoding.
    /// </summary>
    public string Info = "done";

    void Add(string entry) { lock (m_log) m_log.Add(entry); }
    /// <summary>
    /// Renders a parameter list as " name=value" pairs in list order; e.g. a=2, b=3 gives " a=2
    /// b=3". A null list gives an empty string, so a parameterless call logs just its name.
    /// </summary>
    static string Params(TCCPParamList list)
    {
      string s = "";
      if (list != null)
        foreach (TCCPParam p in list) s += " " + p.Name + "=" + p.Value;
      return s;
    }

    /// <summary>
    /// Polls every 50 ms until the condition holds or ms elapses, then evaluates it once more, so a
    /// condition that turns true right at the deadline still counts.
    /// </summary>
    public bool WaitFor(Func<bool> condition, int ms = 15000)
    {
      Stopwatch watch = Stopwatch.StartNew();
      while (!condition() && watch.ElapsedMilliseconds < ms) Thread.Sleep(50);
      return condition();
    }
    /// <summary>
    /// Waits up to 5 seconds for an exact log entry such as "set volume level=9"; partial matches
    /// do not count.
    /// </summary>
    public bool WaitFor(string entry) { return WaitFor(() => { lock (m_log) return m_log.Contains(entry); }, 5000); }

    /// <summary>
    /// Logs entries such as "state DISCONNECTED", which the tests wait for after either end closes.
    /// </summary>
    public bool OnState(TCCP tccp, TCCP_STATE state) { Add("state " + state); return true; }
    public void OnError(TCCP tccp, Guid guid, string error) { Add("error " + error); }
    public void OnError(TCCP tccp, Guid guid, string error, Exception exc) { Add("error " + error + " " + exc); }
    public void OnTrace(TCCP tccp, string trace) { }
    public bool OnIdentify(TCCP tccp, TCCPIdentification idy, out string state, out string stateInfo)
    {
      // Answers with the endpoint's own identification, so a client's IDY receives the server's
      // six fields.
      tccp.Identification.CopyTo(idy);
      state = "0"; stateInfo = Info;
      return true;
    }
    public bool OnHelp(TCCP tccp, out string help, out string state, out string stateInfo)
    {
      help = "volume, add, count"; state = "0"; stateInfo = Info;
      return true;
    }
    public bool OnConnect(TCCP tccp, TCCPIdentification idy, out string state, out string stateInfo)
    {
      state = "0"; stateInfo = Info;
      return true;
    }
    public bool OnCall(TCCP tccp, string name, TCCPParamList paramList) { Add("cal " + name + Params(paramList)); return true; }
    public bool OnFunction(TCCP tccp, string name, TCCPParamList paramListIn, out TCCPParamList paramListOut, out string state, out string stateInfo)
    {
      // Any name but "add" fails with state -3; the client test relies on this reply coming back
      // at once as a failure.
      paramListOut = null; state = "-3"; stateInfo = "unknown function";
      if (name != "add") return false;
      // A missing a or b counts as 0; e.g. a=2, b=3 gives sum=5. A value that is not a number
      // throws from int.Parse.
      paramListOut = new TCCPParamList("sum", (int.Parse(paramListIn.GetValue("a", "0")) + int.Parse(paramListIn.GetValue("b", "0"))).ToString());
      state = "0"; stateInfo = Info;
      return true;
    }
    public bool OnProcess(TCCP tccp, string name, TCCPParamList paramListIn, out TCCPParamList paramListOut, out string state, out string stateInfo)
    {
      // Echoes the process name with its parameters, e.g. "count to=3", so the client can check
      // that both arrived.
      paramListOut = new TCCPParamList("started", name + Params(paramListIn));
      state = "0"; stateInfo = Info;
      return true;
    }
    public bool OnSet(TCCP tccp, string name, TCCPParamList propertyList) { Add("set " + name + Params(propertyList)); return true; }
    public bool OnGet(TCCP tccp, string name, TCCPParamList propertyListIn, out TCCPParamList propertyListOut, out string state, out string stateInfo)
    {
      // Replies with level 7, an empty note, and the request's channel echoed back, or null if it
      // is absent. The XML_ALIKE test relies on the empty note.
      propertyListOut = new TCCPParamList("level", "7", "note", "", "channel", propertyListIn.GetValue("channel", null));
      state = "0"; stateInfo = Info;
      return true;
    }
    public bool OnEvent(TCCP tccp, string name, TCCPParamList paramList) { Add("evt " + name + Params(paramList)); return true; }
    public bool OnMessage(TCCP tccp, string text) { Add("msg " + text); return true; }
    public void IsConnected(bool b_connected) { Add("link " + b_connected); }
  }

  public class TccpTests
  {
    /// <summary>
    /// A server and a client endpoint over TCP on 127.0.0.1, once the client's connect request is
    /// answered.
    /// </summary>
    static void Open(TccpPeer serverPeer, TccpPeer clientPeer, BODY_TYPE bodyType, out TCCP_TCP server, out TCCP_TCP client)
    {
      // OnIdentify copies the server's identification into IDY replies. The client's Name is
      // checked on the server once the two ends are connected.
      server = new TCCP_TCP(serverPeer, serverPeer, new TCCPIdentification("device", "server", "test server", "1.0", "2.0", "3.0"));
      client = new TCCP_TCP(clientPeer, clientPeer, new TCCPIdentification("controller", "client", "test client", "1.1", "2.1", "3.1"));
      // Both ends are given the same body type.
      server.BodyType = client.BodyType = bodyType;
      // OpenServer must succeed before the client connects to server.Port.
      Assert.True(server.OpenServer(GuiRunner.FreePort()));
      client.OpenClient("127.0.0.1", server.Port);
      // Local copies, because a lambda cannot capture out parameters.
      TCCP_TCP s = server, c = client;
      // Both ends must report connected, i.e. the connect request was answered, before any test
      // sends.
      Assert.True(clientPeer.WaitFor(() => c.IsConnected && s.IsConnected));
      Assert.Equal("client", server.IdentificationRemote.Name);
    }

    [Fact]
    public void XmlRequestsRepliesEventsAndDisconnectOverTcp()
    {
      TccpPeer serverPeer = new TccpPeer(), clientPeer = new TccpPeer();
      TCCP_TCP server, client;
      Open(serverPeer, clientPeer, BODY_TYPE.XML, out server, out client);
      // The log is checked further down for the sent get frame marked "> " and a received reply
      // marked "< ".
      string logFile = Path.GetTempFileName();
      try
      {
        client.EnableDataLogging(logFile);
        TCCPIdentification idy;
        TCCPParamList list;
        string state, info, help;

        Assert.True(client.SendIDY(out idy, out state, out info));
        // IDY returns the server's identification, followed by state 0 and the server peer's Info.
        Assert.Equal(new[] { "device", "server", "test server", "1.0", "2.0", "3.0", "0", "done" }, new[] { idy.Type, idy.Name, idy.Info, idy.VPR, idy.VAP, idy.VER, state, info });
        Assert.True(client.SendHLP(out help, out state, out info));
        Assert.Equal("volume, add, count", help);

        // The server peer echoes channel=2 and adds level=7.
        Assert.True(client.SendGET("volume", 3, new TCCPParamList("channel", "2"), out list, out state, out info));
        Assert.Equal("7|2|0|done", list.GetValue("level", null) + "|" + list.GetValue("channel", null) + "|" + state + "|" + info);
        // SET is one-way and returns once sent, so the server's log is polled for the entry.
        Assert.True(client.SendSET("volume", 0, new TCCPParamList("level", "9")));
        Assert.True(serverPeer.WaitFor("set volume level=9"));
        Assert.True(client.SendCAL("reset", 0, new TCCPParamList("all", "1")));
        Assert.True(serverPeer.WaitFor("cal reset all=1"));
        Assert.True(client.SendFNC("add", 0, new TCCPParamList("a", "2", "b", "3"), out list, out state, out info));
        Assert.Equal("5", list.GetValue("sum", null));
        Assert.True(client.SendPRO("count", 0, new TCCPParamList("to", "3"), out list, out state, out info));
        Assert.Equal("count to=3", list.GetValue("started", null));

        // An error reply comes back at once as a failure, not after the reply interval.
        client.ReplyInterval = 30;
        Stopwatch watch = Stopwatch.StartNew();
        Assert.False(client.SendFNC("divide", 0, null, out list, out state, out info));
        // With a 30 s interval, the call must return in under 15000 ms, which shows it did not
        // wait for the reply interval to run out.
        Assert.True(watch.ElapsedMilliseconds < client.ReplyInterval * 1000 / 2);

        Assert.True(server.SendEVT("button", 0, new TCCPParamList("id", "4")));
        Assert.True(clientPeer.WaitFor("evt button id=4"));
        Assert.True(server.SendMSG("hello there", 0));
        Assert.True(clientPeer.WaitFor("msg hello there"));

        // A request with ID 0 from a peer is answered without holding up the requests behind it.
        client.ReplyInterval = 1;
        // Writes a raw request frame straight to the underlying FtpClient with no reply handler,
        // outside the endpoint's own request sending. The GET after it, under a 1 s reply
        // interval, must still get its reply.
        Assert.Equal(FTP_ERR.OK, ((FtpClient)client.Tcp).Command(client.STX + "01:get0000013:<get nam=\"volume\" />" + client.ETX, null));
        Assert.True(client.SendGET("volume", 0, null, out list, out state, out info));

        // Turns logging off before the file is read.
        client.EnableDataLogging(null);
        string log = File.ReadAllText(logFile);
        Assert.Contains("> " + client.STX + "01:get", log);
        Assert.Contains("< " + client.STX + "01:rep0000", log);

        // Closing the client must reach the server as a DISCONNECTED state change, after which the
        // server no longer reports a connection.
        client.Close();
        Assert.True(serverPeer.WaitFor("state DISCONNECTED"));
        Assert.False(server.IsConnected);
      }
      finally
      {
        // Closes again in case an assertion failed earlier. On the normal path the client is
        // already closed at this point.
        client.Close();
        server.Close();
        File.Delete(logFile);
      }
    }

    [Fact]
    public void XmlAlikeBodyKeepsEmptyValuesAndServerDisconnectReachesClient()
    {
      // With Info empty, every reply from the server peer carries an empty stateInfo.
      TccpPeer serverPeer = new TccpPeer { Info = "" }, clientPeer = new TccpPeer();
      TCCP_TCP server, client;
      Open(serverPeer, clientPeer, BODY_TYPE.XML_ALIKE, out server, out client);
      try
      {
        TCCPParamList list;
        string state, info;
        Assert.True(client.SendGET("volume", 0, new TCCPParamList("channel", "2"), out list, out state, out info));
        // Expects state 0, empty info, level 7, empty note and channel 2.
        Assert.Equal("0||7||2", state + "|" + info + "|" + list.GetValue("level", null) + "|" + list.GetValue("note", null) + "|" + list.GetValue("channel", null));
        // The empty id value must survive the XML_ALIKE body, so the client logs "evt button id=
        // state=down".
        Assert.True(server.SendEVT("button", 0, new TCCPParamList("id", "", "state", "down")));
        Assert.True(clientPeer.WaitFor("evt button id= state=down"));

        // Here the server closes first, and the client must see DISCONNECTED.
        server.Close();
        Assert.True(clientPeer.WaitFor("state DISCONNECTED"));
      }
      finally
      {
        client.Close();
        server.Close();
      }
    }

    [Fact]
    public void SerialTransportCarriesRequestsInItsOwnFrames()
    {
      TccpPeer peerA = new TccpPeer(), peerB = new TccpPeer();
      // Both serial endpoints are built with null as the second owner argument.
      TCCP_RS232 a = new TCCP_RS232(peerA, null), b = new TCCP_RS232(peerB, null);
      // The current folder is changed while each end opens and is restored afterwards and again in
      // finally, so later tests are not affected.
      string cwd = Environment.CurrentDirectory;
      using (PtyPair pty = new PtyPair())
      {
        try
        {
          // Each end writes its rs232.log into a folder of its own, as on two machines.
          foreach (string end in new[] { "a", "b" })
          {
            // Open runs while this folder is current, so that end's rs232.log is created there.
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(pty.Dir, end + "-log")).FullName;
            // Both ends are opened with identical line settings and the same protocol type for
            // both directions.
            Assert.True((end == "a" ? a : b).Open(end == "a" ? pty.PortA : pty.PortB, 9600, "none", 8, "1", "none", RS232_PROTOCOL_TYPE.DALVATOR, RS232_PROTOCOL_TYPE.DALVATOR));
          }
          Environment.CurrentDirectory = cwd;

          TCCPParamList list;
          string state, info;
          Assert.True(a.SendGET("volume", 0, new TCCPParamList("channel", "2"), out list, out state, out info));
          Assert.Equal("7|2|0", list.GetValue("level", null) + "|" + list.GetValue("channel", null) + "|" + state);
          Assert.True(b.SendEVT("button", 0, new TCCPParamList("id", "4")));
          Assert.True(peerA.WaitFor("evt button id=4"));

          Assert.True(a.Close());
          Assert.True(peerB.WaitFor("state DISCONNECTED"));
          // b's own log records the get request that arrived from a, in the serial transport's
          // framing.
          Assert.Contains("\u0001\u000201:get", File.ReadAllText(Path.Combine(pty.Dir, "b-log", "rs232.log")));
        }
        finally
        {
          Environment.CurrentDirectory = cwd;
          a.Close();
          b.Close();
        }
      }
    }
  }
}
