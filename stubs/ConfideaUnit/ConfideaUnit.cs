// Stand-in for the central unit of the wireless conference system that 014's Confidea plug-in
// (FlexPlugInTmsConfidea) drives over TCCP: a device, which can't be had here. It is a TCCP server
// made of 020's own TCCP_TCP (which listens on every local address; runs and tests point the plug-in
// at 127.0.0.1), and it keeps no model of a conference system: each
// set_<key> request stores its parameters under <key>, and each fnc_<key>, pro_<key> and get_<key>
// request is answered, positively, with the parameters stored under <key> (none until something is
// set). It accepts every connect. Each request is written to standard output as
// "in <name> a=1 b=2". Each line read from standard input is "<name> a=1 b=2 ...": a set_<key>
// line stores its values as the plug-in's set would (system and device information, for
// instance), a "msg <text>" line is sent as a message, any other (evt_mst, evt_uts, ...) is sent as
// that event to the plug-in; each is written back as "out <line>". The end of standard input ends it.
//   mono ConfideaUnit.exe [port]    port 0 or none: a free port; the first line written is
//                                   "listening 127.0.0.1:<port>"
using System;
using System.Collections.Generic;
using tccp;

namespace ConfideaUnit
{
	public class Program : ITCCP, ITCCP_TCP
	{
		private readonly Dictionary<string, TCCPParamList>	m_values = new Dictionary<string, TCCPParamList>();

		public static int Main(string[] args)
		{
			Program program = new Program();
			TCCP_TCP unit = new TCCP_TCP(program, program, new TCCPIdentification("ConfideaUnit", "central unit", "central unit stand-in", "1.00", "1.00", "1.00"));
			if(!unit.OpenServer((args.Length > 0) ? int.Parse(args[0]) : 0))
			{
				return 1;
			}
			Log("listening 127.0.0.1:" + unit.Tcp.PortCtrlLocal);

			string line;
			while(null != (line = Console.In.ReadLine()))
			{
				string[] words = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				if(0 == words.Length)
				{
					continue;
				}
				if("msg" == words[0])
				{
					unit.SendMSG(line.Substring(line.IndexOf("msg") + 3).Trim(), 0);
				}
				else
				{
					TCCPParamList paramList = new TCCPParamList();
					for(int i = 1; i < words.Length; i++)
					{
						int equal = words[i].IndexOf('=');
						paramList.Add((equal < 0) ? words[i] : words[i].Substring(0, equal), (equal < 0) ? "" : words[i].Substring(equal + 1));
					}
					if(words[0].StartsWith("set_"))
					{
						program.Store(words[0], paramList);
					}
					else
					{
						unit.SendEVT(words[0], 0, paramList);
					}
				}
				Log("out " + line);
			}
			unit.Close();
			return 0;
		}

		private static void Log(string text)
		{
			lock(Console.Out)
			{
				Console.Out.WriteLine(text);
				Console.Out.Flush();
			}
		}

		private static string Text(string name, TCCPParamList paramList)
		{
			string text = name;
			if(null != paramList)
			{
				foreach(TCCPParam param in paramList)
				{
					text += " " + param.Name + "=" + param.Value;
				}
			}
			return text;
		}

		/// <summary>
		/// The parameters kept under the key of a request name ("get_fvl" and "set_fvl": "fvl").
		/// </summary>
		private TCCPParamList Values(string name)
		{
			string key = (null != name && name.IndexOf('_') >= 0) ? name.Substring(name.IndexOf('_') + 1) : (name ?? "");
			lock(m_values)
			{
				TCCPParamList paramList;
				if(!m_values.TryGetValue(key, out paramList))
				{
					m_values[key] = paramList = new TCCPParamList();
				}
				return paramList;
			}
		}

		private bool Answer(string name, TCCPParamList paramListIn, out TCCPParamList paramListOut, out string state, out string stateInfo)
		{
			Log("in " + Text(name, paramListIn));
			paramListOut = new TCCPParamList();
			lock(m_values)
			{
				foreach(TCCPParam param in Values(name))
				{
					paramListOut.Add(param.Name, param.Value);
				}
			}
			state = "0";
			stateInfo = "Done.";
			return true;
		}

		// ITCCP

		public bool OnState(TCCP tccp, TCCP_STATE state)
		{
			// The idle state the library starts and ends in says nothing about a plug-in.
			if(TCCP_STATE.IDLE != state)
			{
				Log("state " + state);
			}
			return true;
		}

		public void OnError(TCCP tccp, Guid guid, string error)
		{
			Log("error " + error);
		}

		public void OnError(TCCP tccp, Guid guid, string error, Exception exc)
		{
			Log("error " + error + " " + exc.Message);
		}

		public void OnTrace(TCCP tccp, string trace)
		{
		}

		public bool OnIdentify(TCCP tccp, TCCPIdentification idy, out string state, out string stateInfo)
		{
			tccp.Identification.CopyTo(idy);
			state = "0";
			stateInfo = "Done.";
			return true;
		}

		public bool OnHelp(TCCP tccp, out string help, out string state, out string stateInfo)
		{
			help = "set_<key> stores, fnc_<key>, pro_<key> and get_<key> answer what is stored under <key>.";
			state = "0";
			stateInfo = "Done.";
			return true;
		}

		public bool OnConnect(TCCP tccp, TCCPIdentification idy, out string state, out string stateInfo)
		{
			Log("in con " + idy.Type + " " + idy.Name);
			state = "0";
			stateInfo = "Done.";
			return true;
		}

		public bool OnCall(TCCP tccp, string name, TCCPParamList paramList)
		{
			Log("in " + Text(name, paramList));
			return true;
		}

		public bool OnFunction(TCCP tccp, string name, TCCPParamList paramListIn, out TCCPParamList paramListOut, out string state, out string stateInfo)
		{
			return Answer(name, paramListIn, out paramListOut, out state, out stateInfo);
		}

		public bool OnProcess(TCCP tccp, string name, TCCPParamList paramListIn, out TCCPParamList paramListOut, out string state, out string stateInfo)
		{
			return Answer(name, paramListIn, out paramListOut, out state, out stateInfo);
		}

		public bool OnSet(TCCP tccp, string name, TCCPParamList propertyList)
		{
			Log("in " + Text(name, propertyList));
			Store(name, propertyList);
			return true;
		}

		private void Store(string name, TCCPParamList paramList)
		{
			lock(m_values)
			{
				TCCPParamList values = Values(name);
				foreach(TCCPParam param in paramList)
				{
					values.Add(param.Name, param.Value, true, true);
				}
			}
		}

		public bool OnGet(TCCP tccp, string name, TCCPParamList propertyListIn, out TCCPParamList propertyListOut, out string state, out string stateInfo)
		{
			return Answer(name, propertyListIn, out propertyListOut, out state, out stateInfo);
		}

		public bool OnEvent(TCCP tccp, string name, TCCPParamList paramList)
		{
			Log("in " + Text(name, paramList));
			return true;
		}

		public bool OnMessage(TCCP tccp, string text)
		{
			Log("in msg " + text);
			return true;
		}

		// ITCCP_TCP

		public void IsConnected(bool b_connected)
		{
			Log(b_connected ? "connected" : "disconnected");
		}
	}
}
