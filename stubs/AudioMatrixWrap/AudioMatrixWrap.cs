// Stand-in for AudioMatrixWrap, the wrapper assembly of a native audio routing engine (processing
// blocks from Windows libraries, sound devices and files linked into a matrix), which is a renderer
// and a sound device and can't be had here. It plays no sound and runs no processing block. It keeps
// what it is told (block interfaces, blocks, buffers, links, block parameters, inputs and outputs with
// their parameters), gives it back when asked and writes it out on the serialize calls; it lists this
// machine's sound devices; and between Start and Stop/Pause it keeps each file input's clock from the
// input's own WAV header: "input.offset" (ms), "input.EOS" and a level per input block ("block.s") go
// through the delegate, and each file output receives the PCM of the inputs linked to it, as WAV.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;

namespace AudioMatrixWrap
{
	public delegate void ApfEventDelegate(int objID, string strObjType, string strName, string strValue, string strType);

	public class AudioMatrixWrap
	{
		class Block
		{
			public int Interface;
			public int Mode;
			public Dictionary<string, string> Params = new Dictionary<string, string>();
		}

		class Link
		{
			public int Id, FromBlock, FromOut, ToBlock, ToIn, Buffer;
			public bool Active = true;
		}

		/// <summary>
		/// The format and data chunk of a WAV file, read from its header.
		/// </summary>
		class Wav
		{
			public int FormatTag, Channels, SampleRate, Bits, BlockAlign;
			public long DataStart, Frames;

			public static Wav Read(FileStream stream)
			{
				BinaryReader reader = new BinaryReader(stream);
				if (stream.Length < 12 || Encoding.ASCII.GetString(reader.ReadBytes(4)) != "RIFF")
					return null;
				reader.ReadInt32();
				if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "WAVE")
					return null;
				Wav wav = null;
				while (stream.Position + 8 <= stream.Length)
				{
					string chunk = Encoding.ASCII.GetString(reader.ReadBytes(4));
					long size = reader.ReadUInt32();
					long next = stream.Position + size + (size & 1);
					if (chunk == "fmt ")
					{
						wav = new Wav();
						wav.FormatTag = reader.ReadUInt16();
						wav.Channels = reader.ReadUInt16();
						wav.SampleRate = reader.ReadInt32();
						reader.ReadInt32();
						wav.BlockAlign = reader.ReadUInt16();
						wav.Bits = reader.ReadUInt16();
						if (wav.FormatTag == 0xFFFE && size >= 40)
						{
							// WAVE_FORMAT_EXTENSIBLE: the sub-format GUID starts with the plain tag.
							stream.Position += 8;
							wav.FormatTag = reader.ReadUInt16();
						}
						if ((wav.FormatTag != 1 && wav.FormatTag != 3) || wav.BlockAlign <= 0 || wav.SampleRate <= 0)
							return null;
					}
					else if (chunk == "data" && wav != null)
					{
						wav.DataStart = stream.Position;
						wav.Frames = Math.Min(size, stream.Length - stream.Position) / wav.BlockAlign;
						return wav;
					}
					stream.Position = next;
				}
				return null;
			}

			/// <summary>
			/// The highest sample of the data, in percent of full scale.
			/// </summary>
			public double Peak(byte[] data)
			{
				double peak = 0;
				int bytes = Bits / 8;
				for (int i = 0; bytes > 0 && i + bytes <= data.Length; i += bytes)
				{
					double v;
					if (FormatTag == 3 && bytes == 4) v = BitConverter.ToSingle(data, i);
					else if (bytes == 1) v = (data[i] - 128) / 128.0;
					else if (bytes == 2) v = BitConverter.ToInt16(data, i) / 32768.0;
					else if (bytes == 3) v = ((data[i] << 8 | data[i + 1] << 16 | data[i + 2] << 24) >> 8) / 8388608.0;
					else v = BitConverter.ToInt32(data, i) / 2147483648.0;
					peak = Math.Max(peak, Math.Abs(v));
				}
				return Math.Min(100, peak * 100);
			}
		}

		/// <summary>
		/// An input or an output with its parameters, in the order they were given. A file input
		/// holds its open file and clock; a file output the WAV file being written.
		/// </summary>
		class IOPoint
		{
			public int Id;
			public Dictionary<string, string> Params = new Dictionary<string, string>();
			public FileStream Stream;
			public Wav Wav;
			public long Position;
			public double Fraction;
			public bool Eos;
			public int LastOffset;
			public double Peak;
			public long Written;

			public string Param(string name) { string v; return Params.TryGetValue(name, out v) ? v : null; }
			public int ParamInt(string name, int fallback) { int v; return int.TryParse(Param(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : fallback; }
			public int Offset { get { return (int)(Position * 1000 / Wav.SampleRate); } }
		}

		private readonly object m_sync = new object();
		private readonly ApfEventDelegate m_eventDelegate;
		private bool m_b_init;
		private bool m_b_running;
		private bool m_b_paused;
		private int m_tickMs = 10;
		private Thread m_thread;
		private readonly Dictionary<int, string> m_interfaces = new Dictionary<int, string>();
		private readonly Dictionary<int, Block> m_blocks = new Dictionary<int, Block>();
		private readonly Dictionary<int, string> m_buffers = new Dictionary<int, string>();
		private readonly Dictionary<int, Link> m_links = new Dictionary<int, Link>();
		private readonly Dictionary<int, IOPoint> m_inputs = new Dictionary<int, IOPoint>();
		private readonly Dictionary<int, IOPoint> m_outputs = new Dictionary<int, IOPoint>();
		private readonly Dictionary<string, bool> m_bufferEvents = new Dictionary<string, bool>();

		public AudioMatrixWrap(ApfEventDelegate eventDelegate, int id)
		{
			m_eventDelegate = eventDelegate;
		}

		public bool Init(int slots, int sampleRate, int sampleFormat, int sampleCount, int apfPriority, int ioPriority)
		{
			lock (m_sync)
			{
				if (sampleRate <= 0 || sampleCount <= 0)
					return false;
				// One pass of the clock per buffer of sampleCount samples, as the engine processes.
				m_tickMs = Math.Max(5, sampleCount * 1000 / sampleRate);
				m_b_init = true;
				return true;
			}
		}

		public bool DeInit()
		{
			Stop();
			lock (m_sync)
			{
				IOResetConfiguration();
				ApfResetConfiguration();
				m_interfaces.Clear();
				m_b_init = false;
				return true;
			}
		}

		#region Processing blocks

		public bool ApfBlockInterfaceAdd(int id, string dllName, string fGetInterface)
		{
			lock (m_sync)
			{
				m_interfaces[id] = dllName + ":" + fGetInterface;
				return m_b_init;
			}
		}

		public bool ApfBlockInterfaceRemove(int id)
		{
			lock (m_sync) { return m_interfaces.Remove(id); }
		}

		/// <summary>
		/// A value of several words, such as "2 1 80" (input, output, volume), is also kept under the
		/// name followed by its leading words: "ampTarget 2 1" then reads "80".
		/// </summary>
		public bool ApfBlockSetParam(int id, string paramName, string paramValue)
		{
			lock (m_sync)
			{
				Block block;
				if (!m_blocks.TryGetValue(id, out block))
					return false;
				block.Params[paramName] = paramValue;
				int last = paramValue.TrimEnd().LastIndexOf(' ');
				if (last > 0)
					block.Params[paramName + " " + paramValue.Substring(0, last).Trim()] = paramValue.Substring(last + 1).Trim();
				return true;
			}
		}

		public string ApfBlockGetParam(int id, string paramName)
		{
			lock (m_sync)
			{
				Block block;
				string value;
				if (m_blocks.TryGetValue(id, out block) && block.Params.TryGetValue(paramName, out value))
					return value;
				return "";
			}
		}

		public bool ApfBlockSetProcessMode(int id, int mode)
		{
			lock (m_sync)
			{
				Block block;
				if (!m_blocks.TryGetValue(id, out block))
					return false;
				block.Mode = mode;
				return true;
			}
		}

		public bool ApfBlockLinkActivate(int id, bool b_activate)
		{
			lock (m_sync)
			{
				Link link;
				if (!m_links.TryGetValue(id, out link))
					return false;
				link.Active = b_activate;
				return true;
			}
		}

		/// <summary>
		/// Reads "[command,arg,...]" commands: blockadd (id, interface), bufferadd (id, interleaved,
		/// channels), linkadd (id, from block, from output, to block, to input, buffer; block 0 is
		/// the input or output side), blockparamset (id, name, value), blockprocessmodeset (id, mode).
		/// A block needs its interface and a link its buffer. Stops at the first command that fails.
		/// </summary>
		public bool ApfDeSerializeConfiguration(string configuration)
		{
			lock (m_sync)
			{
				Match match = Regex.Match(configuration ?? "", @"\G\s*\[([^\[\]]*)\]");
				int end = 0;
				for (; match.Success; match = match.NextMatch())
				{
					end = match.Index + match.Length;
					string[] args = match.Groups[1].Value.Split(',');
					for (int i = 0; i < args.Length; i++)
						args[i] = args[i].Trim();
					int[] n = new int[args.Length];
					for (int i = 1; i < args.Length; i++)
						int.TryParse(args[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out n[i]);
					switch (args[0] + "/" + args.Length)
					{
						case "blockadd/3":
							if (!m_interfaces.ContainsKey(n[2]))
								return false;
							m_blocks[n[1]] = new Block { Interface = n[2] };
							break;
						case "bufferadd/4":
							m_buffers[n[1]] = args[2] + "," + args[3];
							break;
						case "linkadd/7":
							if (!m_buffers.ContainsKey(n[6]))
								return false;
							m_links[n[1]] = new Link { Id = n[1], FromBlock = n[2], FromOut = n[3], ToBlock = n[4], ToIn = n[5], Buffer = n[6] };
							break;
						case "blockparamset/4":
							if (!ApfBlockSetParam(n[1], args[2], args[3]))
								return false;
							break;
						case "blockprocessmodeset/3":
							if (!ApfBlockSetProcessMode(n[1], n[2]))
								return false;
							break;
						default:
							return false;
					}
				}
				return configuration != null && configuration.Substring(end).Trim() == "";
			}
		}

		/// <summary>
		/// Writes the blocks, buffers and links as the commands ApfDeSerializeConfiguration reads.
		/// </summary>
		public bool ApfSerializeToFile(string fileName)
		{
			lock (m_sync)
			{
				using (StreamWriter writer = new StreamWriter(fileName))
				{
					foreach (KeyValuePair<int, Block> b in m_blocks)
					{
						writer.WriteLine("[blockadd," + b.Key + "," + b.Value.Interface + "]");
						writer.WriteLine("[blockprocessmodeset," + b.Key + "," + b.Value.Mode + "]");
						foreach (KeyValuePair<string, string> p in b.Value.Params)
							if (p.Key.IndexOf(' ') < 0)
								writer.WriteLine("[blockparamset," + b.Key + "," + p.Key + "," + p.Value + "]");
					}
					foreach (KeyValuePair<int, string> buffer in m_buffers)
						writer.WriteLine("[bufferadd," + buffer.Key + "," + buffer.Value + "]");
					foreach (Link l in m_links.Values)
						writer.WriteLine("[linkadd," + l.Id + "," + l.FromBlock + "," + l.FromOut + "," + l.ToBlock + "," + l.ToIn + "," + l.Buffer + "]");
				}
				return true;
			}
		}

		public bool ApfResetConfiguration()
		{
			lock (m_sync)
			{
				m_blocks.Clear();
				m_buffers.Clear();
				m_links.Clear();
				return true;
			}
		}

		/// <summary>
		/// Builds the matrix from what was added: every link must join blocks that exist (or the
		/// input/output side, block 0).
		/// </summary>
		public bool ApfMakeConfiguration()
		{
			lock (m_sync)
			{
				foreach (Link l in m_links.Values)
					if ((l.FromBlock != 0 && !m_blocks.ContainsKey(l.FromBlock)) || (l.ToBlock != 0 && !m_blocks.ContainsKey(l.ToBlock)))
						return false;
				return m_b_init;
			}
		}

		#endregion

		#region Inputs and outputs

		/// <summary>
		/// Reads "[inputadd idinput=1 idlink=1 type=file filename=\"a.wav\" .../]",
		/// "[outputadd idoutput=51 idlink=51 type=file filename=\"b.wav\" .../]",
		/// "[inputparamset idinput=1 name=newoffset value=5000/]" (a seek, in ms) and
		/// "[outputparamset idoutput=51 name=newfilename value=\"c.wav\"/]" (the next file). A file
		/// input must be a readable PCM WAV file. Stops at the first command that fails.
		/// </summary>
		public bool IODeSerializeConfiguration(string configuration)
		{
			lock (m_sync)
			{
				Match match = Regex.Match(configuration ?? "", @"\G\s*\[(\w+)((?:\s+\w+\s*=\s*(?:""[^""]*""|[^\s""/\]]+))*)\s*/?\]");
				int end = 0;
				for (; match.Success; match = match.NextMatch())
				{
					end = match.Index + match.Length;
					Dictionary<string, string> attributes = new Dictionary<string, string>();
					foreach (Match a in Regex.Matches(match.Groups[2].Value, @"(\w+)\s*=\s*(?:""([^""]*)""|([^\s""/\]]+))"))
						attributes[a.Groups[1].Value] = a.Groups[2].Success ? a.Groups[2].Value : a.Groups[3].Value;
					if (!IOCommand(match.Groups[1].Value, attributes))
						return false;
				}
				return configuration != null && configuration.Substring(end).Trim() == "";
			}
		}

		private bool IOCommand(string command, Dictionary<string, string> attributes)
		{
			bool b_input = command.StartsWith("input");
			Dictionary<int, IOPoint> list = b_input ? m_inputs : m_outputs;
			string idText;
			int id;
			if (!attributes.TryGetValue(b_input ? "idinput" : "idoutput", out idText) || !int.TryParse(idText, NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
				return false;
			IOPoint point;
			list.TryGetValue(id, out point);
			if (command == "inputadd" || command == "outputadd")
			{
				if (point != null)
					Close(point);
				point = new IOPoint { Id = id, Params = attributes };
				if (b_input && point.Param("type") == "file")
				{
					try
					{
						point.Stream = new FileStream(point.Param("filename") ?? "", FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
						point.Wav = Wav.Read(point.Stream);
					}
					catch (Exception) { }
					if (point.Wav == null)
					{
						Close(point);
						return false;
					}
				}
				list[id] = point;
				return true;
			}
			string name, value;
			if (point == null || (command != "inputparamset" && command != "outputparamset") || !attributes.TryGetValue("name", out name) || !attributes.TryGetValue("value", out value))
				return false;
			if (b_input && name == "newoffset")
			{
				double ms;
				if (point.Wav == null || !double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out ms))
					return false;
				point.Position = Math.Max(0, Math.Min(point.Wav.Frames, (long)(ms * point.Wav.SampleRate / 1000)));
				point.Fraction = 0;
				point.Eos = false;
				point.LastOffset = int.MinValue;
				return true;
			}
			if (!b_input && name == "newfilename")
			{
				// The file written so far is closed and the next samples start the new file; the
				// name of the file being written goes on with it.
				if (value == point.Param("filename"))
					return true;
				Close(point);
				name = "filename";
			}
			point.Params[name] = value;
			return true;
		}

		/// <summary>
		/// "totaltime" and "offset" of a file input in ms, from its WAV header and clock; any other
		/// name reads the number an input or output was given.
		/// </summary>
		public int IOGetParamInt(int id, string paramName)
		{
			lock (m_sync)
			{
				IOPoint point;
				if (m_inputs.TryGetValue(id, out point) && point.Wav != null)
				{
					if (paramName == "totaltime")
						return (int)(point.Wav.Frames * 1000 / point.Wav.SampleRate);
					if (paramName == "offset")
						return point.Offset;
				}
				if (point != null || m_outputs.TryGetValue(id, out point))
					return point.ParamInt(paramName, 0);
				return 0;
			}
		}

		/// <summary>
		/// Writes the inputs and outputs with their parameters as the commands
		/// IODeSerializeConfiguration reads.
		/// </summary>
		public bool IOSerializeToFile(string fileName)
		{
			lock (m_sync)
			{
				using (StreamWriter writer = new StreamWriter(fileName))
				{
					foreach (IOPoint point in m_inputs.Values)
						writer.WriteLine(Serialize("inputadd", point));
					foreach (IOPoint point in m_outputs.Values)
						writer.WriteLine(Serialize("outputadd", point));
				}
				return true;
			}
		}

		private static string Serialize(string command, IOPoint point)
		{
			string line = "[" + command;
			foreach (KeyValuePair<string, string> p in point.Params)
				line += " " + p.Key + "=\"" + p.Value + "\"";
			return line + " /]";
		}

		/// <summary>
		/// The device list read by the plug-in's IODevicesDeSerializeFromFile: this machine's sound
		/// cards from /proc/asound/pcm (playback lines as outputs, capture lines as inputs) and the
		/// stand-in's own silent output.
		/// </summary>
		public bool IODevicesSerializeToFile(string fileName)
		{
			List<string[]> inputs = new List<string[]>();
			List<string[]> outputs = new List<string[]>();
			if (File.Exists("/proc/asound/pcm"))
			{
				// Lines such as "00-00: ALC892 Analog : ALC892 Analog : playback 1 : capture 1".
				foreach (string line in File.ReadAllLines("/proc/asound/pcm"))
				{
					string[] fields = line.Split(':');
					if (fields.Length < 4)
						continue;
					string[] cardDevice = fields[0].Trim().Split('-');
					string idFile = "/proc/asound/card" + int.Parse(cardDevice[0]) + "/id";
					string device = File.Exists(idFile) ? File.ReadAllText(idFile).Trim() : "card " + int.Parse(cardDevice[0]);
					string[] entry = new string[] { device, fields[1].Trim() + " (hw:" + int.Parse(cardDevice[0]) + "," + int.Parse(cardDevice[1]) + ")" };
					for (int i = 3; i < fields.Length; i++)
					{
						if (fields[i].Trim().StartsWith("playback")) outputs.Add(entry);
						if (fields[i].Trim().StartsWith("capture")) inputs.Add(entry);
					}
				}
			}
			outputs.Add(new string[] { "AudioMatrixWrap", "silent" });
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;
			using (XmlWriter writer = XmlWriter.Create(fileName, settings))
			{
				writer.WriteStartElement("IODeviceList");
				for (int list = 0; list < 2; list++)
				{
					writer.WriteStartElement(list == 0 ? "InputList" : "OutputList");
					foreach (string[] entry in list == 0 ? inputs : outputs)
					{
						writer.WriteStartElement(list == 0 ? "Input" : "Output");
						writer.WriteAttributeString("DeviceName", entry[0]);
						writer.WriteAttributeString("LineName", entry[1]);
						writer.WriteAttributeString("LineType", "R");
						writer.WriteAttributeString("Driver", "0");
						writer.WriteAttributeString("Channels", "2");
						writer.WriteAttributeString("SampleRates", "");
						writer.WriteEndElement();
					}
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}
			return true;
		}

		/// <summary>
		/// Buffer events ("skip", "bufmin", "bufmax", "bufempty", "buffull") are on until switched
		/// off; id -1 sets every input and output. Of these the stand-in raises "bufempty", when a
		/// file input has no more data.
		/// </summary>
		public bool IOEnableBufferEvent(int id, string name, bool b_enable)
		{
			lock (m_sync)
			{
				if (id == -1)
					foreach (string key in new List<string>(m_bufferEvents.Keys))
						if (key.EndsWith("/" + name))
							m_bufferEvents.Remove(key);
				m_bufferEvents[id + "/" + name] = b_enable;
				return true;
			}
		}

		private bool BufferEventEnabled(int id, string name)
		{
			bool b_enable;
			return m_bufferEvents.TryGetValue(id + "/" + name, out b_enable) || m_bufferEvents.TryGetValue("-1/" + name, out b_enable) ? b_enable : true;
		}

		public bool IOResetConfiguration()
		{
			lock (m_sync)
			{
				foreach (IOPoint point in m_inputs.Values)
					Close(point);
				foreach (IOPoint point in m_outputs.Values)
					Close(point);
				m_inputs.Clear();
				m_outputs.Clear();
				return true;
			}
		}

		#endregion

		#region Running

		public bool Start()
		{
			lock (m_sync)
			{
				if (!m_b_init)
					return false;
				m_b_paused = false;
				if (m_b_running)
					return true;
				m_b_running = true;
				m_thread = new Thread(Run);
				m_thread.IsBackground = true;
				m_thread.Start();
				return true;
			}
		}

		public bool Pause(bool b_enable)
		{
			lock (m_sync)
			{
				m_b_paused = b_enable;
				return m_b_init;
			}
		}

		/// <summary>
		/// Ends the clock, completes the files written and rewinds the inputs to their start.
		/// </summary>
		public bool Stop()
		{
			Thread thread;
			lock (m_sync)
			{
				m_b_running = false;
				foreach (IOPoint point in m_outputs.Values)
					Close(point);
				foreach (IOPoint point in m_inputs.Values)
				{
					point.Position = 0;
					point.Fraction = 0;
					point.Eos = false;
					point.LastOffset = 0;
				}
				thread = m_thread;
				m_thread = null;
			}
			// Not joined from the engine's own thread (an event handler that stops), and not for
			// long, since a handler may be waiting on the thread that stops.
			if (thread != null && thread != Thread.CurrentThread)
				thread.Join(1000);
			return true;
		}

		public bool Flush()
		{
			lock (m_sync)
			{
				foreach (IOPoint point in m_outputs.Values)
					if (point.Stream != null)
						point.Stream.Flush();
				return true;
			}
		}

		private void Run()
		{
			Stopwatch watch = Stopwatch.StartNew();
			long last = 0;
			while (true)
			{
				List<object[]> events = new List<object[]>();
				lock (m_sync)
				{
					if (!m_b_running || m_thread != Thread.CurrentThread)
						return;
					long now = watch.ElapsedTicks;
					if (!m_b_paused)
						Process((double)(now - last) / Stopwatch.Frequency, events);
					last = now;
				}
				foreach (object[] e in events)
				{
					if (!m_b_running || m_thread != Thread.CurrentThread)
						break;
					m_eventDelegate((int)e[0], (string)e[1], (string)e[2], (string)e[3], (string)e[4]);
				}
				Thread.Sleep(m_tickMs);
			}
		}

		/// <summary>
		/// Moves each file input's clock on by the time passed, hands its samples to the file
		/// outputs linked to it and collects the events.
		/// </summary>
		private void Process(double seconds, List<object[]> events)
		{
			Dictionary<IOPoint, byte[]> chunks = new Dictionary<IOPoint, byte[]>();
			foreach (IOPoint input in m_inputs.Values)
			{
				if (input.Wav == null || input.Eos)
					continue;
				input.Fraction += seconds * input.Wav.SampleRate;
				long frames = Math.Min((long)input.Fraction, input.Wav.Frames - input.Position);
				input.Fraction -= (long)input.Fraction;
				byte[] data = new byte[frames * input.Wav.BlockAlign];
				input.Stream.Position = input.Wav.DataStart + input.Position * input.Wav.BlockAlign;
				for (int read = 0, n = 1; read < data.Length && n > 0; read += n)
					n = input.Stream.Read(data, read, data.Length - read);
				input.Position += frames;
				input.Peak = Math.Max(input.Peak, input.Wav.Peak(data));
				chunks[input] = data;

				bool b_end = input.Position >= input.Wav.Frames;
				if (b_end || (long)input.Offset - input.LastOffset >= input.ParamInt("offsetrefresh", 100))
				{
					input.LastOffset = input.Offset;
					events.Add(new object[] { input.Id, "input", "offset", input.Offset.ToString(CultureInfo.InvariantCulture), "ZALROREN_U32" });
					Link link;
					if (m_links.TryGetValue(input.ParamInt("idlink", 0), out link) && link.FromBlock == 0 && m_blocks.ContainsKey(link.ToBlock))
						events.Add(new object[] { link.ToBlock, "block", "s", input.Peak.ToString("0.0", CultureInfo.InvariantCulture), "ZALROREN_F32" });
					input.Peak = 0;
				}
				if (b_end)
				{
					input.Eos = true;
					events.Add(new object[] { input.Id, "input", "EOS", "ZALROREN_TRUE", "ZALROREN_BOOL" });
					if (BufferEventEnabled(input.Id, "bufempty"))
						events.Add(new object[] { input.Id, "input", "bufempty", "ZALROREN_TRUE", "ZALROREN_BOOL" });
				}
			}
			foreach (IOPoint output in m_outputs.Values)
			{
				if (output.Param("type") != "file")
					continue;
				List<IOPoint> sources = new List<IOPoint>();
				Link link;
				if (m_links.TryGetValue(output.ParamInt("idlink", 0), out link) && link.ToBlock == 0)
					Sources(link, sources, new List<int>());
				sources.RemoveAll(s => !chunks.ContainsKey(s));
				if (sources.Count > 0)
					Write(output, sources[0].Wav, Mix(sources, chunks));
			}
		}

		/// <summary>
		/// The inputs whose samples reach a link, following active links back through the blocks.
		/// </summary>
		private void Sources(Link link, List<IOPoint> sources, List<int> visited)
		{
			if (!link.Active)
				return;
			if (link.FromBlock == 0)
			{
				foreach (IOPoint input in m_inputs.Values)
					if (input.ParamInt("idlink", 0) == link.Id && !sources.Contains(input))
						sources.Add(input);
				return;
			}
			if (!m_blocks.ContainsKey(link.FromBlock) || visited.Contains(link.FromBlock))
				return;
			visited.Add(link.FromBlock);
			foreach (Link l in m_links.Values)
				if (l.ToBlock == link.FromBlock)
					Sources(l, sources, visited);
		}

		/// <summary>
		/// The samples of one input as they are; of several 16-bit inputs of one format, their sum.
		/// </summary>
		private static byte[] Mix(List<IOPoint> sources, Dictionary<IOPoint, byte[]> chunks)
		{
			byte[] mix = chunks[sources[0]];
			Wav wav = sources[0].Wav;
			if (wav.FormatTag != 1 || wav.Bits != 16)
				return mix;
			for (int s = 1; s < sources.Count; s++)
			{
				Wav other = sources[s].Wav;
				if (other.FormatTag != 1 || other.Bits != 16 || other.Channels != wav.Channels || other.SampleRate != wav.SampleRate)
					continue;
				byte[] data = chunks[sources[s]];
				byte[] sum = new byte[Math.Max(mix.Length, data.Length)];
				for (int i = 0; i + 1 < sum.Length; i += 2)
				{
					int v = (i + 1 < mix.Length ? BitConverter.ToInt16(mix, i) : 0) + (i + 1 < data.Length ? BitConverter.ToInt16(data, i) : 0);
					v = Math.Max(short.MinValue, Math.Min(short.MaxValue, v));
					sum[i] = (byte)v;
					sum[i + 1] = (byte)(v >> 8);
				}
				mix = sum;
			}
			return mix;
		}

		/// <summary>
		/// Appends samples to a file output, opening its file (a WAV of the input's format) first.
		/// </summary>
		private void Write(IOPoint output, Wav wav, byte[] data)
		{
			if (output.Stream == null)
			{
				output.Stream = new FileStream(output.Param("filename") ?? "", FileMode.Create, FileAccess.ReadWrite);
				output.Wav = wav;
				output.Written = 0;
				WriteHeader(output);
			}
			output.Stream.Write(data, 0, data.Length);
			output.Written += data.Length;
		}

		private static void WriteHeader(IOPoint output)
		{
			Wav wav = output.Wav;
			output.Stream.Position = 0;
			BinaryWriter writer = new BinaryWriter(output.Stream);
			writer.Write("RIFF".ToCharArray());
			writer.Write((uint)(36 + output.Written));
			writer.Write("WAVEfmt ".ToCharArray());
			writer.Write(16);
			writer.Write((short)wav.FormatTag);
			writer.Write((short)wav.Channels);
			writer.Write(wav.SampleRate);
			writer.Write(wav.SampleRate * wav.BlockAlign);
			writer.Write((short)wav.BlockAlign);
			writer.Write((short)wav.Bits);
			writer.Write("data".ToCharArray());
			writer.Write((uint)output.Written);
			writer.Flush();
		}

		/// <summary>
		/// Closes an input's file, or completes and closes an output's WAV file.
		/// </summary>
		private static void Close(IOPoint point)
		{
			if (point.Stream == null)
				return;
			if (point.Stream.CanWrite)
				WriteHeader(point);
			point.Stream.Close();
			point.Stream = null;
		}

		#endregion
	}
}
