using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;

namespace FlexGUI.Tests
{
  /// <summary>
  /// A serial line on this machine: two pseudo-terminals joined by socat, reached through the
  /// links PortA and PortB in a folder of their own; Dispose stops socat and removes the folder.
  /// PortA is for the plug-in, PortB for the test (the peer). Mono opens them as serial ports only
  /// with the modem-line stand-in bin/libptymodem.so preloaded, as test.sh does.
  /// </summary>
  public class PtyPair : IDisposable
  {
    public readonly string Dir = Path.Combine(Path.GetTempPath(), "flexgui-pty-" + Guid.NewGuid().ToString("N"));
    public string PortA => Path.Combine(Dir, "a");
    public string PortB => Path.Combine(Dir, "b");
    readonly Process m_socat;
    SerialPort m_peer;

    public PtyPair()
    {
      Directory.CreateDirectory(Dir);
      m_socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + PortA + " pty,raw,echo=0,link=" + PortB) { UseShellExecute = false });
      for (int i = 0; i < 500 && !(File.Exists(PortA) && File.Exists(PortB)); i++) Thread.Sleep(10);
      if (!File.Exists(PortB)) throw new InvalidOperationException("socat made no pseudo-terminal pair in " + Dir);
    }

    /// <summary>
    /// PortB opened as a serial port, raw bytes both ways.
    /// </summary>
    public SerialPort Peer
    {
      get
      {
        if (m_peer == null)
        {
          m_peer = new SerialPort(PortB, 9600) { ReadTimeout = 100 };
          m_peer.Open();
        }
        return m_peer;
      }
    }

    public void Write(string data)
    {
      byte[] bytes = Encoding.GetEncoding("iso-8859-1").GetBytes(data);
      Peer.Write(bytes, 0, bytes.Length);
    }

    /// <summary>
    /// What arrives at PortB until there are at least count bytes or ms have passed.
    /// </summary>
    public string Read(int count, int ms = 3000)
    {
      StringBuilder got = new StringBuilder();
      Stopwatch watch = Stopwatch.StartNew();
      while (got.Length < count && watch.ElapsedMilliseconds < ms)
      {
        if (Peer.BytesToRead > 0) got.Append((char)Peer.ReadByte());
        else Thread.Sleep(5);
      }
      return got.ToString();
    }

    public void Dispose()
    {
      try { m_peer?.Close(); } catch { }
      try { if (!m_socat.HasExited) m_socat.Kill(); m_socat.WaitForExit(2000); } catch { }
      m_socat.Dispose();
      try { Directory.Delete(Dir, true); } catch { }
    }
  }
}
