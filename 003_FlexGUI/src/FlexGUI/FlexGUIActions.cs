/*
 * Carries out the built-in actions that FlexGUI controls run. ExecuteAction reads the positional
 * attributes p1 and p2 once, then dispatches by action name to string, arithmetic, file, process,
 * dialog, input-simulation, control and system handlers. Control actions first resolve their
 * target control and hand it to ControlAction; arithmetic goes to Arithmetic and program starts go
 * to Invoke. Every handler answers a result string or null, and the failures the code catches are
 * reported through OnError instead of being thrown. Programs started by invoke and invokeembedded
 * are kept in m_invokeApplicationList under an id, so kill can end them and DisposeActions ends
 * all that remain.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using FlexControl;
using Org.Mentalis.Utilities;

namespace FlexGUI
{
	/// <summary>
	/// The built-in actions of FlexGUI (IFlexControl.Execute). Their parameters are the action's
	/// attributes; positional ones are written p1, p2, ...
	/// </summary>
	public partial class FlexGUI
	{
		/// <summary>
		/// Attribute name under which invoke, invokestatic, invokeembedded and kill look up a
		/// program's id.
		/// </summary>
		private const string PARAMETER_ID = "id";
		/// <summary>
		/// Button-press flags passed to mouse_event by the click actions.
		/// </summary>
		private const int MOUSEEVENTF_LEFTDOWN = 0x02;
		private const int MOUSEEVENTF_RIGHTDOWN = 0x08;

		/// <summary>
		/// Programs started by invoke and invokeembedded, keyed by id; kill looks them up here and
		/// DisposeActions kills them all.
		/// </summary>
		private InvokeApplicationList m_invokeApplicationList = new InvokeApplicationList();
		/// <summary>
		/// One generator shared by every randomnumber action, so successive results come from one
		/// sequence.
		/// </summary>
		private Random m_random = new Random();

		/// <summary>
		/// Used only by the mouse click actions; a host without this entry fails at the call, and
		/// those actions catch that failure.
		/// </summary>
		[DllImport("user32")]
		private static extern void mouse_event(int flags, int dx, int dy, int data, IntPtr extraInfo);

		/// <summary>
		/// Dispatches one action by name and returns its result string or null; p1 and p2 are null
		/// when the attribute is absent. An unknown name falls out of the switch to the error at
		/// the end, so every case has to return.
		/// </summary>
		private string ExecuteAction(FlexControl.FlexControl flexControl, string name, FlexValueList parameters)
		{
			string p1 = Parameter(parameters, 1);
			string p2 = Parameter(parameters, 2);
			switch(name)
			{
				// strings
				case FlexControl.FlexControl.ACTION_REGEXP:
				{
					Regex regex;
					try
					{
						// The pattern is p2 and the input is p1; a bad pattern is reported and
						// yields null instead of throwing out of the action.
						regex = new Regex(p2);
					}
					catch(ArgumentException e)
					{
						OnError(flexControl, "Invalid regular expression '" + p2 + "'. [" + e.Message + "]");
						return null;
					}
					// A group is named by its name or number; group 0 is the whole match.
					string group = Parameter(parameters, 3);
					// With p1 'ab12', p2 '([a-z]+)(\d+)' and p3 '2' the result is '12'. A failed
					// match or an unknown group gives the empty string, because the group's Value
					// is empty then.
					return regex.Match(p1).Groups[group != null ? group : "0"].Value;
				}
				case FlexControl.FlexControl.ACTION_SUBSTRING:
				{
					string length = Parameter(parameters, 3);
					// p2 is the zero-based start and p3 the optional length: p1 'abcdef', p2 '2',
					// p3 '3' gives 'cde', and without p3 it gives 'cdef'.
					return (length == null) ? p1.Substring(int.Parse(p2)) : p1.Substring(int.Parse(p2), int.Parse(length));
				}
				case FlexControl.FlexControl.ACTION_SPLITSTRING:
				{
					// Each character of p2 is a separator on its own, so p2 ';,' splits on either
					// one; empty fields between adjacent separators are kept.
					string[] parts = p1.Split((p2 != null ? p2 : ",").ToCharArray());
					string index = Parameter(parameters, 3);
					if(index == null)
					{
						// Without an index the action answers the number of parts: 'a,b,,c' gives
						// 4.
						return parts.Length.ToString();
					}
					int i = int.Parse(index);
					// An index outside the parts gives the empty string rather than an error.
					return (i >= 0 && i < parts.Length) ? parts[i] : "";
				}
				case FlexControl.FlexControl.ACTION_STRINGLENGTH:
					return p1.Length.ToString();

				// arithmetic
				case FlexControl.FlexControl.ACTION_ADD:
				case FlexControl.FlexControl.ACTION_SUB:
				case FlexControl.FlexControl.ACTION_MUL:
				case FlexControl.FlexControl.ACTION_DIV:
				case FlexControl.FlexControl.ACTION_MAX:
				case FlexControl.FlexControl.ACTION_MIN:
					// Arithmetic chooses the operation again from the same name.
					return Arithmetic(flexControl, name, parameters);
				case FlexControl.FlexControl.ACTION_SIGN:
					// Answers -1, 0 or 1 for the invariant-culture number in p1.
					return Math.Sign(Number(p1)).ToString();
				case FlexControl.FlexControl.ACTION_RANDOMNUMBER:
					// Next excludes its upper bound, hence the +1: p1 '1' and p2 '6' give 1
					// through 6 inclusive.
					return m_random.Next(int.Parse(p1), int.Parse(p2) + 1).ToString();
				case FlexControl.FlexControl.ACTION_CRC16:
				{
					// The 16-bit character sum that the serial protocols of FlexGUI call crc16.
					ushort sum = 0;
					foreach(char c in p1)
					{
						// Only the low 16 bits of the sum are kept in the ushort; 'AB' gives 0x41
						// + 0x42, shown as 0083.
						sum += c;
					}
					// Four upper-case hex digits, zero-padded.
					return sum.ToString("X4");
				}
				case FlexControl.FlexControl.ACTION_CRC32:
				{
					// CRC-32 (IEEE 802.3, as in zip) of the UTF-8 bytes.
					uint crc = 0xFFFFFFFF;
					foreach(byte b in Encoding.UTF8.GetBytes(p1))
					{
						// Reflected bitwise form: each byte is folded into the low end of the
						// register and shifted out one bit at a time.
						crc ^= b;
						for(int bit = 0; bit < 8; bit++)
						{
							crc = ((crc & 1) != 0) ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
						}
					}
					// The final inversion matches the all-ones start; for an empty p1 the result
					// is 00000000.
					return (~crc).ToString("X8");
				}

				// files
				case FlexControl.FlexControl.ACTION_CREATEDIRECTORY:
					// Creates every missing directory on the path and answers its full path; an
					// existing directory is not an error.
					return Directory.CreateDirectory(p1).FullName;

				// other programs
				case FlexControl.FlexControl.ACTION_INVOKE:
				case FlexControl.FlexControl.ACTION_INVOKESTATIC:
				case FlexControl.FlexControl.ACTION_INVOKEEMBEDDED:
					// Missing arguments become the empty string; the id may be null, and Invoke
					// then keys the program by its path.
					return Invoke(flexControl, name, p1, p2 != null ? p2 : "", Parameter(parameters, PARAMETER_ID));
				case FlexControl.FlexControl.ACTION_KILL:
				{
					string id = Parameter(parameters, PARAMETER_ID);
					// kill works only for an id already in the list. The loop returns right after
					// Kill, so the list is never enumerated after it changes.
					foreach(InvokeApplication application in m_invokeApplicationList)
					{
						if(application.ID == id)
						{
							m_invokeApplicationList.Kill(id);
							return null;
						}
					}
					OnError(flexControl, "No program was started with id '" + id + "'.");
					return null;
				}

				// dialogs
				case FlexControl.FlexControl.ACTION_MSGBOX:
				{
					string buttons = Parameter(parameters, 3);
					// p3 names a MessageBoxButtons member, matched without case (for example
					// 'yesno'); the answer is the pressed button in lower case, such as 'yes' or
					// 'cancel'.
					return MessageBox.Show(p1, p2 != null ? p2 : "", (buttons == null) ? MessageBoxButtons.OK : (MessageBoxButtons) Enum.Parse(typeof(MessageBoxButtons), buttons, true)).ToString().ToLower();
				}
				case FlexControl.FlexControl.ACTION_TIMEOUT:
				{
					// Events are still handled while waiting.
					DateTime end = DateTime.Now.AddMilliseconds(int.Parse(p1));
					while(DateTime.Now < end)
					{
						Application.DoEvents();
						Thread.Sleep(10);
					}
					return null;
				}

				// input simulation
				case FlexControl.FlexControl.ACTION_KEYSIM:
					// p1 uses the SendKeys notation, and SendWait blocks until the keys have been
					// processed.
					SendKeys.SendWait(p1);
					return null;
				case FlexControl.FlexControl.ACTION_MOUSESHOW:
					// Only the false literal hides the pointer; any other value, including a
					// missing p1, shows it. Hide and Show calls are counted by the system, so they
					// have to be balanced.
					if(p1 == FlexControl.FlexControl.XPATH_FALSE)
					{
						Cursor.Hide();
					}
					else
					{
						Cursor.Show();
					}
					return null;
				case FlexControl.FlexControl.ACTION_MOUSEMOVESIM:
					// Screen coordinates in pixels.
					Cursor.Position = new Point(int.Parse(p1), int.Parse(p2));
					return null;
				case FlexControl.FlexControl.ACTION_MOUSECLICKSIM:
				case FlexControl.FlexControl.ACTION_MOUSERIGHTCLICKSIM:
				{
					// The framework has no call that clicks; user32 has, on Windows. Each up flag is
					// twice its down flag.
					int down = (name == FlexControl.FlexControl.ACTION_MOUSECLICKSIM) ? MOUSEEVENTF_LEFTDOWN : MOUSEEVENTF_RIGHTDOWN;
					try
					{
						// Zero dx and dy with no move flag press and release at the current
						// pointer position, so mousemovesim normally comes first.
						mouse_event(down, 0, 0, 0, IntPtr.Zero);
						mouse_event(down * 2, 0, 0, 0, IntPtr.Zero);
					}
					catch(Exception e)
					{
						OnError(flexControl, "Action '" + name + "' is not available on this host. [" + e.Message + "]");
					}
					return null;
				}

				// controls: dialogs, text, movement and animation, events
				case FlexControl.FlexControl.ACTION_HELP:
				case FlexControl.FlexControl.ACTION_TEXTAPPEND:
				case FlexControl.FlexControl.ACTION_MOVE:
				case FlexControl.FlexControl.ACTION_MOVERELATIVE:
				case FlexControl.FlexControl.ACTION_STARTANIMATION:
				case FlexControl.FlexControl.ACTION_STOPANIMATION:
				case FlexControl.FlexControl.ACTION_EVENT:
				{
					// The control attribute names the target; without it the action works on the
					// caller. An unknown name is reported before ControlAction is reached.
					string control = Parameter(parameters, FlexControl.FlexControl.XPATH_CONTROL);
					FlexControl.FlexControl target = (control == null) ? flexControl : FindFlexControl(control);
					if(target == null)
					{
						OnError(flexControl, "Unknown control '" + control + "' in action '" + name + "'.");
						return null;
					}
					return ControlAction(target, name, parameters);
				}

				// system
				case FlexControl.FlexControl.ACTION_LOCK:
				{
					// p1 names a variable. p2 false releases it; otherwise Lock is tried and its
					// success is answered as the true or false literal.
					FlexValue variable = m_variableList.Find(p1, m_flexTracing);
					if(p2 == FlexControl.FlexControl.XPATH_FALSE)
					{
						variable.UnLock();
						return null;
					}
					return variable.Lock() ? FlexControl.FlexControl.XPATH_TRUE : FlexControl.FlexControl.XPATH_FALSE;
				}
				case FlexControl.FlexControl.ACTION_DRIVESERIAL:
					// WMI has the volume serial number; the framework (DriveInfo) has none.
					try
					{
						// p1 is a drive id as Win32_LogicalDisk knows it, such as 'C:'. Any WMI
						// failure, including an unknown drive, is reported and answers null.
						return new ManagementObject("win32_logicaldisk.deviceid=\"" + p1 + "\"")["VolumeSerialNumber"].ToString();
					}
					catch(Exception e)
					{
						OnError(flexControl, "The serial number of drive '" + p1 + "' can't be read on this host. [" + e.Message + "]");
						return null;
					}
				case FlexControl.FlexControl.ACTION_SHUTDOWN:
				{
					// p1 names a RestartOptions member, matched without case; p2 equal to the true
					// literal is passed to ExitWindows as its second argument.
					RestartOptions how = (RestartOptions) Enum.Parse(typeof(RestartOptions), p1, true);
					if(!WindowsController.ExitWindows((int) how, p2 == FlexControl.FlexControl.XPATH_TRUE))
					{
						OnError(flexControl, "Action 'shutdown' (" + how + ") is not available on this host.");
					}
					return null;
				}
				case FlexControl.FlexControl.ACTION_PLUGINDUMP:
					return PlugInDump();
				case FlexControl.FlexControl.ACTION_USERCONFIGSHOW:
					return UserConfigShow(p1, false) ? FlexControl.FlexControl.XPATH_TRUE : FlexControl.FlexControl.XPATH_FALSE;
				case FlexControl.FlexControl.ACTION_USERCONFIGSAVE:
					return UserConfigSave() ? FlexControl.FlexControl.XPATH_TRUE : FlexControl.FlexControl.XPATH_FALSE;
				case FlexControl.FlexControl.ACTION_QUIT:
					// Closing the main forms is the only step this action takes.
					foreach(FlexForm form in m_mainFormList)
					{
						form.Close();
					}
					return null;
			}
			OnError(flexControl, "Unknown action '" + name + "'.");
			return null;
		}

		/// <summary>
		/// The actions on a control: the one named by the "control" parameter, else the one that
		/// runs the action.
		/// </summary>
		private string ControlAction(FlexControl.FlexControl target, string name, FlexValueList parameters)
		{
			string p1 = Parameter(parameters, 1);
			string p2 = Parameter(parameters, 2);
			switch(name)
			{
				case FlexControl.FlexControl.ACTION_HELP:
					// Shows the help text and also answers it, so a script can use it as a value.
					MessageBox.Show(target.Help, "Help");
					return target.Help;
				case FlexControl.FlexControl.ACTION_TEXTAPPEND:
					// AppendText adds to the end of a text box through its own method; any other
					// control gets the text concatenated onto Text.
					if(target.Control is TextBoxBase)
					{
						((TextBoxBase) target.Control).AppendText(p1);
					}
					else
					{
						target.Control.Text += p1;
					}
					return null;
				case FlexControl.FlexControl.ACTION_MOVE:
					// p1 and p2 are parsed as integers and handed to target.Move; moverelative
					// passes them to MoveRelative instead.
					target.Move(int.Parse(p1), int.Parse(p2));
					return null;
				case FlexControl.FlexControl.ACTION_MOVERELATIVE:
					target.MoveRelative(int.Parse(p1), int.Parse(p2));
					return null;
				case FlexControl.FlexControl.ACTION_STARTANIMATION:
				{
					// x and y list the positions, the first being the start. With a direction per
					// step, one of them may be left out and is worked out from the other.
					string x = Parameter(parameters, FlexControl.FlexControl.XPATH_X);
					string y = Parameter(parameters, FlexControl.FlexControl.XPATH_Y);
					string direction = Parameter(parameters, FlexControl.FlexControl.XPATH_DIRECTION);
					// count is the number of steps, one fewer than the listed positions: x
					// '0,50,100' gives 2.
					int count = ((x != null) ? x : y).Split(',').Length - 1;
					if(x == null)
					{
						// The missing list is built from the control's current position and the
						// other list; the last argument is true here and false for y below.
						x = FlexAnimation.FlexAnimation.InterpreteDirection(target.Control.Left, null, y, direction, count, true);
					}
					if(y == null)
					{
						y = FlexAnimation.FlexAnimation.InterpreteDirection(target.Control.Top, null, x, direction, count, false);
					}
					string width = Parameter(parameters, FlexControl.FlexControl.XPATH_WIDTH);
					string height = Parameter(parameters, FlexControl.FlexControl.XPATH_HEIGHT);
					string repeatAll = Parameter(parameters, "repeatall");
					// repeatall defaults to 0. Width and height join the lists only when both are
					// given; otherwise only the positions are animated.
					target.Animation.Start((repeatAll != null) ? int.Parse(repeatAll) : 0, Parameter(parameters, "steps"), Parameter(parameters, FlexControl.FlexControl.XPATH_INTERVAL), Parameter(parameters, "repeat"),
						(width != null && height != null) ? new string[] { x, y, width, height } : new string[] { x, y });
					return null;
				}
				case FlexControl.FlexControl.ACTION_STOPANIMATION:
					target.Animation.Stop();
					return null;
				case FlexControl.FlexControl.ACTION_EVENT:
					// p1 and p2 go to HandleEvent with the last flag set; the other arguments are
					// null.
					target.HandleEvent(null, p1, null, p2, true);
					return null;
			}
			// Reached only for names not handled above, and ExecuteAction never passes such names.
			return null;
		}

		/// <summary>
		/// p1, p2, ... in turn: p1 + p2 + ..., p1 - p2 - ..., and so on.
		/// </summary>
		private string Arithmetic(FlexControl.FlexControl flexControl, string name, FlexValueList parameters)
		{
			// p1 is the starting value; the loop reads p2, p3 and so on up to the first missing
			// position, so a gap ends the list.
			double result = Number(Parameter(parameters, 1));
			string operand;
			// sub with p1 '10', p2 '3' and p3 '2' gives 10 - 3 - 2 = 5; with only p1, the result
			// is p1 itself.
			for(int i = 2; (operand = Parameter(parameters, i)) != null; i++)
			{
				double val = Number(operand);
				switch(name)
				{
					case FlexControl.FlexControl.ACTION_ADD:	result += val; break;
					case FlexControl.FlexControl.ACTION_SUB:	result -= val; break;
					case FlexControl.FlexControl.ACTION_MUL:	result *= val; break;
					case FlexControl.FlexControl.ACTION_MAX:	result = Math.Max(result, val); break;
					case FlexControl.FlexControl.ACTION_MIN:	result = Math.Min(result, val); break;
					case FlexControl.FlexControl.ACTION_DIV:
						// A zero divisor stops the whole computation with null instead of
						// answering infinity.
						if(val == 0)
						{
							OnError(flexControl, "Division by zero in action 'div'.");
							return null;
						}
						result /= val;
						break;
				}
			}
			// Invariant culture keeps the decimal point a dot, as in '2.5', so the result parses
			// back through Number.
			return result.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// invoke starts the program and keeps it under its id (the program, when no id is
		/// given); invokestatic waits until it ends; invokeembedded runs it behind the
		/// ForegroundApplication overlay, kept under its id.
		/// </summary>
		private string Invoke(FlexControl.FlexControl flexControl, string name, string program, string arguments, string id)
		{
			// The embedded program is not a Process here, so there is no process id to answer and
			// the action returns null.
			if(name == FlexControl.FlexControl.ACTION_INVOKEEMBEDDED)
			{
				ForegroundApplication application = new ForegroundApplication(this);
				application.Start(program, arguments);
				m_invokeApplicationList.Add(id != null ? id : program, application);
				return null;
			}
			Process process;
			try
			{
				// A start failure is reported and answers null, and nothing is added to the list.
				process = Process.Start(program, arguments);
			}
			catch(Exception e)
			{
				OnError(flexControl, "Can't start program '" + program + "'. [" + e.Message + "]");
				return null;
			}
			if(name == FlexControl.FlexControl.ACTION_INVOKESTATIC)
			{
				// Blocks the caller until the program ends, then answers its exit code; such a
				// program is never added to the list, so kill can't reach it.
				process.WaitForExit();
				return process.ExitCode.ToString();
			}
			m_invokeApplicationList.Add(id != null ? id : program, process);
			// Answers the process id as a decimal string.
			return process.Id.ToString();
		}

		/// <summary>
		/// The action's attribute of that name (or p + position), or null.
		/// </summary>
		private static string Parameter(FlexValueList parameters, string name)
		{
			// Looks the name up among the action's attributes.
			return parameters[FlexControl.FlexControl.XPATH_ACTION, name];
		}

		private static string Parameter(FlexValueList parameters, int position)
		{
			// Position 3 becomes the name XPATH_PARAM followed by 3.
			return Parameter(parameters, FlexControl.FlexControl.XPATH_PARAM + position);
		}

		private static double Number(string val)
		{
			// Invariant culture, so '1.5' means one and a half whatever the host's locale; text
			// that isn't a number throws FormatException.
			return double.Parse(val, CultureInfo.InvariantCulture);
		}

		private void DisposeActions()
		{
			// Ends every program still kept from invoke and invokeembedded.
			m_invokeApplicationList.KillAll();
		}
	}
}
