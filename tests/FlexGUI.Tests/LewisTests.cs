/*
 * Starts the Lewis web plug-in inside a running FlexGUI and asks it over raw TCP on 127.0.0.1.
 * Each test writes its files into the runner's temp folder and builds the GUI with Xml. The script
 * clicks "btn", which sets a 200 ms connection time-out, loads tags.xml and starts the server on a
 * free port with that folder as base directory. The replies and the variables the plug-in's events
 * filled in are checked after the main form has closed.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using FlexPlugIn;
using Xunit;

namespace FlexGUI.Tests
{
  /// <summary>
  /// The Lewis plug-in (008) as FlexGUI loads it, with its request processor (018), asked by a plain
  /// HTTP client on 127.0.0.1.
  /// </summary>
  public class LewisTests
  {
    /// <summary>
    /// The events tie requests to variables. Each query parameter raises setparam, which appends "
    /// Name=Value" to params, so "a=1&amp;b=2" gives " a=1 b=2". An echo var missing from the tags
    /// is answered by shtml with greeting, as the expected pages show. dir goes into single-quoted
    /// attributes unescaped, so it must hold no apostrophe.
    /// </summary>
    static string Xml(string dir, int port) => @"<flexgui mainform='main'>
  <global>
    <plugin type='lewis'><dll>" + typeof(FlexPlugInLewis).Assembly.Location + @"</dll><class>FlexPlugInLewis</class></plugin>
    <variable name='params' value=''/>
    <variable name='greeting' value='hello'/>
  </global>
  <gui><form name='main'>
    <plugin type='lewis' name='web'>
      <event name='setparam'><variable name='params' value='%[params] %[Name]=%[Value]'/></event>
      <event name='shtml'><variable name='Tag' value='%[greeting]'/></event>
    </plugin>
    <button name='btn'><event name='click'>
      <property name='web' ConnectionTimeOut='200'/>
      <action name='web.ReadTagListFromFile' fileName='" + dir + @"/tags.xml'/>
      <action name='web.Start' portRemote='0' portLocal='" + port + @"' baseDirectory='" + dir + @"'/>
    </event></button>
  </form></gui></flexgui>";

    /// <summary>
    /// Sends request on a connection of its own while the GUI thread goes on handling messages, and
    /// returns all that the server sent until it closed the connection.
    /// </summary>
    static string Ask(int port, string request)
    {
      // The request runs on a pool thread because Ask is called from the script on the GUI thread,
      // which must go on handling messages while the server answers.
      Task<string> reply = Task.Run(() =>
      {
        using (TcpClient client = new TcpClient("127.0.0.1", port))
        {
          NetworkStream stream = client.GetStream();
          stream.ReadTimeout = 5000;
          byte[] bytes = Encoding.ASCII.GetBytes(request);
          stream.Write(bytes, 0, bytes.Length);
          MemoryStream all = new MemoryStream();
          byte[] buffer = new byte[4096];
          // Reads until Read returns 0, that is until the server closes the connection, so no
          // Content-Length parsing is needed.
          for (int n; (n = stream.Read(buffer, 0, buffer.Length)) > 0;) all.Write(buffer, 0, n);
          // Code page 28591 (ISO-8859-1) maps each byte to one char, so binary and UTF-8 bodies
          // survive as text and string length equals byte count.
          return Encoding.GetEncoding(28591).GetString(all.ToArray());
        }
      });
      while (!reply.IsCompleted) { Application.DoEvents(); Thread.Sleep(5); }
      return reply.Result;
    }

    [Fact]
    public void ServesFilesAndShtmlPagesAndPassesQueryParameters()
    {
      using (GuiRunner runner = new GuiRunner())
      {
        int port = GuiRunner.FreePort();
        byte[] data = new byte[3000];
        for (int i = 0; i < data.Length; i++) data[i] = (byte)(i * 7);
        Directory.CreateDirectory(Path.Combine(runner.Dir, "sub"));
        File.WriteAllBytes(Path.Combine(runner.Dir, "sub", "data.bin"), data);
        runner.Write("tags.xml", "<tags><tag name='version'>1.2</tag></tags>");
        // "version" is in tags.xml and gives 1.2. "greet" is not, so the shtml event answers it
        // with greeting, giving "v1.2 hello!", 11 bytes.
        File.WriteAllText(Path.Combine(runner.Dir, "page.shtml"), "v<!--#echo var=\"version\" --> <!--#echo var=\"greet\" -->!");
        string page = null, file = null, missing = null, outside = null, parameters = null;
        // A file beside the base directory, which a path with ".." would reach.
        string secret = runner.Dir + ".secret";
        File.WriteAllText(secret, "secret");
        Assert.True(runner.Run(Xml(runner.Dir, port), (gui, form) =>
        {
          gui.FindFlexControl("btn").HandleEvent(null, "click", null, "", true);
          page = Ask(port, "GET /page.shtml?name=anna&text=a+b%21 HTTP/1.0\r\n\r\n");
          file = Ask(port, "GET /sub/data.bin HTTP/1.0\r\nHost: x\r\n\r\n");
          missing = Ask(port, "GET /none.html HTTP/1.0\r\n\r\n");
          // "/../" plus the secret's name leads from the base directory to the sibling file, and
          // the server must answer 404 instead of its content.
          outside = Ask(port, "GET /../" + Path.GetFileName(secret) + " HTTP/1.0\r\n\r\n");
          GuiRunner.Pump();
          parameters = gui.GetVariableStringValue("params");
        }));
        Assert.Empty(runner.Messages);
        Assert.StartsWith("HTTP/1.0 200 OK", page);
        Assert.EndsWith("\r\n\r\nv1.2 hello!", page);
        Assert.Contains("Content-Length: 11\r\n", page);
        Assert.Equal(" name=anna text=a b!", parameters);
        Assert.Contains("Content-Length: 3000\r\n", file);
        Assert.Equal(Encoding.GetEncoding(28591).GetString(data), file.Substring(file.IndexOf("\r\n\r\n") + 4));
        Assert.StartsWith("HTTP/1.0 404", missing);
        // Deleted before asserting, because Dispose removes only the runner's own folder and this
        // file lies beside it.
        File.Delete(secret);
        Assert.StartsWith("HTTP/1.0 404", outside);
      }
    }

    [Fact]
    public void NonAsciiQueryAndTagValuesAndAUtf8PageComeBackWithTheirByteCount()
    {
      using (GuiRunner runner = new GuiRunner())
      {
        int port = GuiRunner.FreePort();
        runner.Write("tags.xml", "<tags><tag name='town'>Köln</tag></tags>");
        // File.WriteAllText writes UTF-8 without a byte order mark, so the page's bytes go out as
        // UTF-8.
        File.WriteAllText(Path.Combine(runner.Dir, "café.shtml"), "café <!--#echo var=\"town\" --> <!--#echo var=\"greet\" -->");
        string page = null, parameters = null;
        Assert.True(runner.Run(Xml(runner.Dir, port), (gui, form) =>
        {
          gui.FindFlexControl("btn").HandleEvent(null, "click", null, "", true);
          // The file name and the query value are percent-encoded UTF-8, which the server must
          // decode to find café.shtml and to pass Zürich.
          page = Ask(port, "GET /caf%C3%A9.shtml?city=Z%C3%BCrich HTTP/1.0\r\n\r\n");
          GuiRunner.Pump();
          parameters = gui.GetVariableStringValue("params");
        }, "greeting=Grüße aus Zürich"));
        Assert.Empty(runner.Messages);
        Assert.Equal(" city=Zürich", parameters);
        string body = page.Substring(page.IndexOf("\r\n\r\n") + 4);
        Assert.Equal("café Köln Grüße aus Zürich", Encoding.UTF8.GetString(Encoding.GetEncoding(28591).GetBytes(body)));
        // Each char of body is one byte, so body.Length is the byte count. "café Köln Grüße aus
        // Zürich" has 26 characters but 31 bytes, and the header must give 31.
        Assert.Contains("Content-Length: " + body.Length + "\r\n", page);
      }
    }

    [Fact]
    public void ClosesAnIdleConnectionAfterTheTimeOut()
    {
      using (GuiRunner runner = new GuiRunner())
      {
        int port = GuiRunner.FreePort();
        runner.Write("tags.xml", "<tags/>");
        string reply = null;
        TimeSpan waited = TimeSpan.Zero;
        Assert.True(runner.Run(Xml(runner.Dir, port), (gui, form) =>
        {
          gui.FindFlexControl("btn").HandleEvent(null, "click", null, "", true);
          // Half a request: the server waits for the rest until the time-out (200 ms) closes the connection.
          DateTime start = DateTime.Now;
          // The request line ends, but the blank line that closes the headers never comes, so only
          // the time-out set in the click can end the wait.
          reply = Ask(port, "GET /page.shtml HTTP/1.0\r\n");
          waited = DateTime.Now - start;
        }));
        Assert.Equal("", reply);
        Assert.True(waited.TotalMilliseconds >= 200, "waited " + waited);
      }
    }
  }
}
