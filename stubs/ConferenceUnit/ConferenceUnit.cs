// Stand-in for the conference central unit (a device, which can't be had here), for the TCP
// plug-ins of 014 (TMS 5500, TMS 2500 PC, TIS, CoCon). It listens on 127.0.0.1 and speaks the
// frame of TcpOBDAVIO: '%', the payload, the 16-bit sum of the payload's chars up to 0x7F as four
// hex digits, CR. Each frame received is answered with one ACK byte, which is all the connect
// request and the live check wait for, and its payload is written to standard output as
// "in <payload>" ("bad <frame>" when the sum does not match). Each line read from standard input
// is framed and sent to every connected plug-in, and written as "out <payload>". It keeps no model
// of a conference system. The end of standard input ends it.
//   mono ConferenceUnit.exe [port]    port 0 or none: a free port; the first line written is
//                                     "listening 127.0.0.1:<port>"
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ConferenceUnit
{
	public static class Program
	{
		private const char		STX = '%';
		private const char		ETX = '\r';
		private const byte		ACK = 0x06;
		// One byte a char both ways, as the plug-ins send and read them.
		private static readonly Encoding	s_latin1 = Encoding.GetEncoding("iso-8859-1");
		private static readonly List<Socket>	s_clients = new List<Socket>();

		public static int Main(string[] args)
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, (args.Length > 0) ? int.Parse(args[0]) : 0);
			listener.Start();
			Log("listening 127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
			new Thread(() => Accept(listener)) { IsBackground = true }.Start();

			string line;
			while(null != (line = Console.In.ReadLine()))
			{
				if(0 == line.Length)
				{
					continue;
				}
				byte[] frame = s_latin1.GetBytes(STX + line + Sum(line) + ETX);
				lock(s_clients)
				{
					foreach(Socket client in s_clients)
					{
						try { client.Send(frame); } catch(SocketException) {}
					}
				}
				Log("out " + line);
			}
			listener.Stop();
			return 0;
		}

		private static string Sum(string payload)
		{
			ushort sum = 0;
			foreach(char c in payload)
			{
				if(0x7F >= c)
				{
					sum += c;
				}
			}
			return sum.ToString("X04");
		}

		private static void Accept(TcpListener listener)
		{
			try
			{
				while(true)
				{
					Socket client = listener.AcceptSocket();
					client.NoDelay = true;
					lock(s_clients)
					{
						s_clients.Add(client);
					}
					Log("connected");
					new Thread(() => Receive(client)) { IsBackground = true }.Start();
				}
			}
			catch(Exception) {}
		}

		private static void Receive(Socket client)
		{
			byte[] buffer = new byte[4096];
			string pending = "";
			int n, end;
			try
			{
				while(0 < (n = client.Receive(buffer)))
				{
					pending += s_latin1.GetString(buffer, 0, n);
					while(0 <= (end = pending.IndexOf(ETX)))
					{
						// The plug-in's own ACKs to our frames stand before a frame's STX.
						string frame = pending.Substring(0, end);
						pending = pending.Substring(end + 1);
						int start = frame.IndexOf(STX);
						if(start < 0)
						{
							continue;
						}
						frame = frame.Substring(start + 1);
						client.Send(new byte[] { ACK });
						if(frame.Length >= 4 && Sum(frame.Substring(0, frame.Length - 4)) == frame.Substring(frame.Length - 4))
						{
							Log("in " + frame.Substring(0, frame.Length - 4));
						}
						else
						{
							Log("bad " + frame);
						}
					}
				}
			}
			catch(SocketException) {}
			lock(s_clients)
			{
				s_clients.Remove(client);
			}
			client.Close();
			Log("disconnected");
		}

		private static void Log(string text)
		{
			lock(Console.Out)
			{
				Console.Out.WriteLine(text);
				Console.Out.Flush();
			}
		}
	}
}
