/*
 * Runs the FTP client and server plug-ins of one FlexGUI against each other, against raw
 * TcpClients and against a vsftpd started by the nested Vsftpd class. Tests call actions through
 * Run and read the outcome from the log text, which WaitFor polls while pumping the message loop;
 * files written by either side are checked on disk. The first test runs from the runner's folder
 * as the working directory and restores the previous one afterwards. The tcp function switches
 * both plug-ins to plain TCP before the second test starts them.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using FlexInterop;
using FlexPlugIn;
using Xunit;

namespace FlexGUI.Tests
{
  /// <summary>
  /// The FTP client and server plug-ins (007) as FlexGUI loads them, against each other and against
  /// vsftpd; every event of both is appended to the text box "log" as "plugin:event:value|".
  /// </summary>
  public class FtpTests
  {
    /// <summary>
    /// Each entry is "event:parameter": the part before ':' names the event, and the whole entry
    /// goes into the logged text. For example, "connected:%[ConnectionID]" on the client appends
    /// "client:connected:&lt;id&gt;|", and loggedin appends "client:loggedin:|".
    /// </summary>
    static string Xml(string dir)
    {
      string events = "";
      foreach (string plugin in new[] { "client", "server" })
      {
        events += "<plugin type='" + plugin + "' name='" + plugin + "'>";
        foreach (string ev in new[] { "connected:%[ConnectionID]", "loggedin:", "datain:%[DataIn]", "dataout:%[DataOut]", "error:%[Error]", "disconnected:%[ConnectionID]" })
          events += "<event name='" + ev.Split(':')[0] + "'><action name='textappend' control='log' p1='" + plugin + ":" + ev + "|'/></event>";
        events += "</plugin>";
      }
      // Both plug-in types come from the same DLL, and calling the tcp function sets
      // UseAsTcpIpOnly on both instances.
      return @"<flexgui mainform='main'>
  <global>
    <plugin type='client'><dll>" + Path.Combine(dir, "FlexPlugInFtp.dll") + @"</dll><class>FlexPlugInFtpClient</class></plugin>
    <plugin type='server'><dll>" + Path.Combine(dir, "FlexPlugInFtp.dll") + @"</dll><class>FlexPlugInFtpServer</class></plugin>
    <function name='tcp'><property name='client' UseAsTcpIpOnly='true'/><property name='server' UseAsTcpIpOnly='true'/></function>
  </global>
  <gui><form name='main'>" + events + @"<textbox name='log' text='' multiline='true'/></form></gui></flexgui>";
    }

    static string Run(FlexGUI gui, string action, params string[] args)
    {
      FlexArgList list = new FlexArgList();
      for (int i = 0; i < args.Length; i += 2) list.Add(args[i], args[i + 1]);
      // The action name already includes the plug-in's name, such as "client.Put".
      return gui.Execute(action, list);
    }

    static string Log(FlexGUI gui) => gui.GetReferenceValue(null, "log.text");

    /// <summary>
    /// Lets the posted plug-in events run until the log holds text, or 5 s have passed.
    /// </summary>
    static void WaitFor(FlexGUI gui, string text)
    {
      // Fails through Assert.Contains when the text never appears, so the log is shown in the
      // failure.
      for (int i = 0; i < 250 && !Log(gui).Contains(text); i++) GuiRunner.Pump();
      Assert.Contains(text, Log(gui));
    }

    /// <summary>
    /// Connects the client with local port 0 and answers "true" or "false" for the login.
    /// </summary>
    static string Start(FlexGUI gui, int port, string user, string password) =>
      Run(gui, "client.Start", "ip", "127.0.0.1", "portRemote", port.ToString(), "portLocal", "0", "user", user, "password", password);

    [Fact]
    public void ClientLogsInListsPutsAndGetsAtTheServer()
    {
      using (GuiRunner runner = new GuiRunner())
      {
        FlexGUI gui = runner.Load(Xml(Path.GetDirectoryName(typeof(FtpTests).Assembly.Location)));
        string cwd = Environment.CurrentDirectory;
        // The relative file names below (up.txt, stored.txt, server.log) resolve against the
        // runner's folder, which the finally block undoes.
        Environment.CurrentDirectory = runner.Dir;
        try
        {
          int port = GuiRunner.FreePort();
          File.WriteAllText("up.txt", "uploaded text");
          Run(gui, "server.EnableLogging", "loggingFile", "server.log");
          // The server listens on portLocal and accepts only the account anna/pw.
          Assert.Equal("true", Run(gui, "server.Start", "portRemote", "0", "portLocal", port.ToString(), "user", "anna", "password", "pw"));
          Assert.Equal("true", Start(gui, port, "anna", "pw"));
          WaitFor(gui, "server:loggedin:");
          WaitFor(gui, "client:connected:127.0.0.1:" + port + ":");
          WaitFor(gui, "server:dataout:230 ");
          // each reply of the login with its own text, as the server's thread raised them
          Assert.Equal("220 331 230", string.Join(" ", Regex.Matches(Log(gui), "server:dataout:(\\d+)").Cast<Match>().Select(m => m.Groups[1].Value)));
          Run(gui, "client.Put", "fileRemote", "stored.txt", "fileLocal", "up.txt");
          // The server stores the upload in the working directory, so it can be read back right
          // away.
          Assert.Equal("uploaded text", File.ReadAllText("stored.txt"));
          Run(gui, "client.List");
          WaitFor(gui, " stored.txt");
          Run(gui, "client.Get", "fileLocal", "got.txt", "fileRemote", "stored.txt");
          Assert.Equal("uploaded text", File.ReadAllText("got.txt"));
          Run(gui, "client.Get", "fileLocal", "none.txt", "fileRemote", "missing.txt");
          WaitFor(gui, "client:error:Got negative reply on command 'RETR missing.txt'");
          // a file outside the working directory is neither read nor written
          string outside = "../" + Path.GetFileName(runner.Dir) + ".txt";
          File.WriteAllText(outside, "outside");
          Run(gui, "client.Get", "fileLocal", "outside.txt", "fileRemote", outside);
          WaitFor(gui, "client:error:Got negative reply on command 'RETR " + outside + "'");
          // Deleted before the upload attempt, so the File.Exists check below proves the refused
          // STOR created nothing.
          File.Delete(outside);
          Run(gui, "client.Put", "fileRemote", outside, "fileLocal", "up.txt");
          WaitFor(gui, "client:error:Got negative reply on command 'STOR " + outside + "'");
          Assert.False(File.Exists(outside));
          Run(gui, "client.Stop");
          WaitFor(gui, "server:disconnected:");
          Assert.Contains("STOR stored.txt", File.ReadAllText("server.log"));

          // A wrong password makes Start answer "false", and the server replies 530.
          Assert.Equal("false", Start(gui, port, "anna", "wrong"));
          WaitFor(gui, "server:dataout:530 Login incorrect");
          Assert.Equal("false", gui.GetReferenceValue(null, "client.LoggedIn"));
          // a command that comes in two reads is one command
          using (TcpClient raw = new TcpClient("127.0.0.1", port))
          {
            // "US" and then "ER bob\r\n" arrive in two separate writes, 200 ms apart.
            raw.GetStream().Write(Encoding.ASCII.GetBytes("US"), 0, 2);
            Thread.Sleep(200);
            raw.GetStream().Write(Encoding.ASCII.GetBytes("ER bob\r\n"), 0, 8);
            WaitFor(gui, "server:dataout:331 Password required for bob");
          }
          Run(gui, "client.Stop");
          Run(gui, "server.Stop");
        }
        finally { Environment.CurrentDirectory = cwd; gui.Dispose(); }
      }
    }

    [Fact]
    public void TcpOnlyClientAndServerExchangeTextAndSinkData()
    {
      using (GuiRunner runner = new GuiRunner())
      {
        FlexGUI gui = runner.Load(Xml(Path.GetDirectoryName(typeof(FtpTests).Assembly.Location)));
        try
        {
          int port = GuiRunner.FreePort();
          gui.CallFunction("tcp", true);
          // Empty user and password, since the plug-ins only pass data in TCP mode.
          Run(gui, "server.Start", "portRemote", "0", "portLocal", port.ToString(), "user", "", "password", "");
          FlexPlugInBase server = gui.PlugInControlList.Find("server").FlexPlugInHandler.FlexPlugIn;
          FlexPlugInBase client = gui.PlugInControlList.Find("client").FlexPlugInHandler.FlexPlugIn;
          Assert.Equal("true", Start(gui, port, "", ""));
          Run(gui, "client.Send", "send", "hello");
          WaitFor(gui, "server:datain:hello|");
          Run(gui, "server.Send", "send", "to all");
          WaitFor(gui, "client:datain:to all|");
          // Passes the bytes from offset 2 with length 5 straight from the server plug-in to the
          // client, which logs "bytes".
          server.DataSink(client, new DataSinkClient(server).CreateDataSinkList(Encoding.ASCII.GetBytes("xxbytesyy"), 2u, 5u));
          WaitFor(gui, "client:datain:bytes|");

          using (TcpClient plain = new TcpClient("127.0.0.1", port))
          {
            plain.GetStream().Write(Encoding.ASCII.GetBytes("plain"), 0, 5);
            WaitFor(gui, "server:datain:plain|");
            string log = Log(gui), from = "server:connected:127.0.0.1:" + ((IPEndPoint)plain.Client.LocalEndPoint).Port + ":";
            Assert.Contains(from, log);
            // The connection ID begins with the peer's IP and port; SendToClient takes the whole
            // ID, while StopClient below is given only IP and port.
            string id = log.Substring(log.IndexOf(from) + "server:connected:".Length);
            id = id.Substring(0, id.IndexOf('|'));
            Run(gui, "server.SendToClient", "connectionID", id, "send", "only you");
            byte[] buffer = new byte[100];
            plain.ReceiveTimeout = 5000;
            Assert.Equal("only you", Encoding.ASCII.GetString(buffer, 0, plain.GetStream().Read(buffer, 0, buffer.Length)));
            Run(gui, "server.StopClient", "connectionID", "127.0.0.1:" + id.Split(':')[1]);
            // A read of 0 bytes shows the server closed this connection.
            Assert.Equal(0, plain.GetStream().Read(buffer, 0, buffer.Length));
          }
          // SendToClient reached only the raw socket, not the plug-in client.
          Assert.DoesNotContain("client:datain:only you", Log(gui));
          Run(gui, "server.Stop");
          // the client's second disconnected (the first comes at its Start), raised with no connection
          WaitFor(gui, "|client:disconnected:0.0.0.0:0|");
        }
        finally { gui.Dispose(); }
      }
    }

    [Fact]
    public void ClientListsPutsAndGetsAtVsftpd()
    {
      using (GuiRunner runner = new GuiRunner())
      using (Vsftpd vsftpd = new Vsftpd(GuiRunner.FreePort()))
      {
        FlexGUI gui = runner.Load(Xml(Path.GetDirectoryName(typeof(FtpTests).Assembly.Location)));
        try
        {
          string up = Path.Combine(runner.Dir, "up.txt"), got = Path.Combine(runner.Dir, "got.txt");
          File.WriteAllText(up, "to vsftpd");
          Assert.Equal("true", Start(gui, vsftpd.Port, "anonymous", "guest"));
          // Changes into the writable pub folder; vsftpd answers 250.
          Run(gui, "client.Send", "send", "CWD pub");
          WaitFor(gui, "client:datain:250 ");
          Run(gui, "client.Put", "fileRemote", "up.txt", "fileLocal", up);
          Assert.Equal("to vsftpd", File.ReadAllText(Path.Combine(vsftpd.Pub, "up.txt")));
          Run(gui, "client.List");
          WaitFor(gui, " up.txt");
          Run(gui, "client.Get", "fileLocal", got, "fileRemote", "up.txt");
          Assert.Equal("to vsftpd", File.ReadAllText(got));
          Run(gui, "client.Stop");
        }
        finally { gui.Dispose(); }
      }
    }

    /// <summary>
    /// vsftpd (Debian) on 127.0.0.1, anonymous, with a writable "pub" folder, stopped on Dispose.
    /// </summary>
    class Vsftpd : IDisposable
    {
      public readonly int Port;
      /// <summary>
      /// A unique temporary folder, so parallel runs do not share files.
      /// </summary>
      readonly string m_dir = Path.Combine(Path.GetTempPath(), "vsftpd-test-" + Guid.NewGuid().ToString("N"));
      readonly Process m_process;
      public string Pub => Path.Combine(m_dir, "root", "pub");

      public Vsftpd(int port)
      {
        Port = port;
        Directory.CreateDirectory(Pub);
        Directory.CreateDirectory(Path.Combine(m_dir, "empty"));
        // The anonymous root is read-only and pub is writable by all, so anonymous uploads go into
        // pub.
        Process.Start("chmod", "555 " + Path.Combine(m_dir, "root")).WaitForExit();
        Process.Start("chmod", "777 " + Pub).WaitForExit();
        string conf = Path.Combine(m_dir, "vsftpd.conf");
        File.WriteAllText(conf, "listen=YES\nlisten_ipv6=NO\nlisten_address=127.0.0.1\nlisten_port=" + port +
          "\nanonymous_enable=YES\nlocal_enable=NO\nwrite_enable=YES\nanon_upload_enable=YES\nanon_world_readable_only=NO\nno_anon_password=YES\n" +
          "anon_root=" + Path.Combine(m_dir, "root") + "\nsecure_chroot_dir=" + Path.Combine(m_dir, "empty") +
          "\nseccomp_sandbox=NO\nisolate=NO\nisolate_network=NO\npasv_enable=NO\nbackground=NO\n");
        m_process = Process.Start(new ProcessStartInfo("/usr/sbin/vsftpd", conf) { UseShellExecute = false });
        // Polls up to 50 times, 100 ms apart, until the port accepts; after that the constructor
        // returns without an error.
        for (int i = 0; i < 50; i++)
        {
          try { new TcpClient("127.0.0.1", port).Close(); return; }
          catch (SocketException) { Thread.Sleep(100); }
        }
      }

      public void Dispose()
      {
        // Errors are ignored, as they are for the folder cleanup below, so Dispose does not throw
        // if the process already ended.
        try { m_process.Kill(); m_process.WaitForExit(2000); } catch { }
        try { Directory.Delete(m_dir, true); } catch { }
      }
    }
  }
}
