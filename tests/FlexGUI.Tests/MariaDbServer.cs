using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace FlexGUI.Tests
{
  /// <summary>
  /// A private MariaDB server for tests (an xunit class fixture): its own data folder in the temp
  /// folder, a free TCP port on 127.0.0.1, grants in force, and a user with a password that may do
  /// everything, and its database. Dispose stops the server and removes the folder.
  /// </summary>
  public class MariaDbServer : IDisposable
  {
    public const string Host = "127.0.0.1";
    public const string User = "flexgui";
    public const string Password = "flexgui-pw";
    public const string Database = "flexgui";
    public readonly int Port;
    public readonly string Dir = Path.Combine(Path.GetTempPath(), "mariadb-test-" + Guid.NewGuid().ToString("N"));
    readonly Process m_server;

    public MariaDbServer()
    {
      Directory.CreateDirectory(Dir);
      string data = Path.Combine(Dir, "data");
      string asRoot = Environment.UserName == "root" ? " --user=root" : "";
      Run("mariadb-install-db", "--no-defaults --datadir=" + data + " --auth-root-authentication-method=socket --skip-test-db" + asRoot);
      File.WriteAllText(Path.Combine(Dir, "init.sql"),
        "CREATE USER '" + User + "'@'%' IDENTIFIED BY '" + Password + "';\n" +
        "GRANT ALL ON *.* TO '" + User + "'@'%';\n" +
        "CREATE DATABASE " + Database + " CHARACTER SET utf8mb4;\n");
      Port = GuiRunner.FreePort();
      m_server = Process.Start(new ProcessStartInfo("mariadbd", "--no-defaults --datadir=" + data + " --port=" + Port +
        " --bind-address=" + Host + " --socket=" + Path.Combine(Dir, "mariadb.sock") + " --pid-file=" + Path.Combine(Dir, "mariadb.pid") +
        " --log-error=" + Path.Combine(Dir, "error.log") + " --init-file=" + Path.Combine(Dir, "init.sql") +
        " --skip-name-resolve --skip-log-bin --innodb-buffer-pool-size=16M" + asRoot) { UseShellExecute = false });
      for (int i = 0; ; i++)
      {
        try { Sql("SELECT 1"); break; }
        catch (Exception) when (i < 300 && !m_server.HasExited) { Thread.Sleep(100); }
      }
    }

    /// <summary>
    /// Runs SQL in the test database as the test user with the command-line client; returns its
    /// output (tab-separated rows, no column names) or throws with its error.
    /// </summary>
    public string Sql(string sql)
    {
      string file = Path.Combine(Dir, Guid.NewGuid().ToString("N") + ".sql");
      File.WriteAllText(file, sql);
      try
      {
        return Run("sh", "-c \"mariadb --no-defaults --default-character-set=utf8mb4 -N -B -h " + Host + " -P " + Port +
          " -u " + User + " -p" + Password + " " + Database + " < " + file + "\"");
      }
      finally { File.Delete(file); }
    }

    static string Run(string program, string arguments)
    {
      ProcessStartInfo info = new ProcessStartInfo(program, arguments)
      {
        UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true,
        StandardOutputEncoding = System.Text.Encoding.UTF8
      };
      using (Process process = Process.Start(info))
      {
        System.Threading.Tasks.Task<string> error = process.StandardError.ReadToEndAsync();
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        if (process.ExitCode != 0)
        {
          throw new InvalidOperationException(program + " failed: " + error.Result);
        }
        return output;
      }
    }

    public void Dispose()
    {
      try
      {
        m_server.Kill();
        m_server.WaitForExit(10000);
      }
      catch (InvalidOperationException) { }
      try { Directory.Delete(Dir, true); } catch { }
    }
  }
}
