/*
 * Models audio devices and their input and output lines, as filled in from a device file through
 * AddDevice and AddLine. IODeviceList keeps one IODevice per name, and each device keeps separate
 * input and output lists of IOLine. FormatLineList turns the lines into
 * "device@line@driver@channels" strings, and DeFormatLine parses such a string back and checks
 * that the device and line exist.
 */
using System;
using System.Collections;
using System.Xml.XPath;

namespace FlexPlugIn
{
	public class IOLine
	{
		private IODevice	m_device;
		private string		m_name;
		private string		m_type;
		private int			m_driver;
		private int			m_channels;
		/// <summary>
		/// Null when no rates were given, which SupportsFrequency reads as "any rate".
		/// </summary>
		private int[]		m_sampleRates;

		public IODevice		Device		{ get{ return m_device; } }
		public string		Name		{ get{ return m_name; } }
		public string		Type		{ get{ return m_type; } }
		public int			Driver		{ get{ return m_driver; } }
		public int			Channels	{ get{ return m_channels; } }
		public int[]		SampleRates { get{ return m_sampleRates; } }
		/// <summary>
		/// Joins the rates with commas and no spaces: {44100, 48000} gives "44100,48000". A null or
		/// empty array gives "".
		/// </summary>
		public string		SampleRatesString
		{
			get
			{
				string ret = "";
				if( SampleRates != null && SampleRates.Length > 0)
				{
					for(int i = 0; i < SampleRates.Length-1; i++)
					{
						ret = ret + SampleRates[i].ToString() + ",";
					}
					ret += SampleRates[SampleRates.Length-1].ToString();
				}
				return ret;
			}
		}

		public override string ToString()
		{
			return Name;
		}

		public IOLine(IODevice device, string name, string type, int driver, int channels, string sampleRates)
		{
			int sampleRateTmp;
			char[] lineDelimiter = new char[]{ ',' };

			m_device = device;
			m_name = name;
			m_type = type;
			m_driver = driver;
			m_channels = channels;

			m_sampleRates = null;
			// Null or "" leaves m_sampleRates null, not an empty array.
			if (null != sampleRates && "" != sampleRates)
			{
				string[] samples = sampleRates.Split(lineDelimiter);
				m_sampleRates = new int[samples.Length];
				if (samples != null && samples.Length > 0)
				{
					for (int i = 0; i < samples.Length; i++)
					{
						// TryParse sets the out value to 0 on failure, so "44100,,48000" becomes
						// {44100, 0, 48000}.
						int.TryParse(samples[i], out sampleRateTmp);
						m_sampleRates[i]=sampleRateTmp;
					}
				}
			}
		}
		public bool SupportsFrequency(int frequency)
		{
			// No rate list means every frequency is accepted. With {44100, 48000}, a request for
			// 32000 returns false.
			if (null == SampleRates)
			{
				return true;
			}
			else
			{
				for (int i = 0; i < SampleRates.Length; i++)
				{
					if (SampleRates[i] == frequency)
					{
						return true;
					}
				}
			}
			return false;
		}
	}

	public class IODevice
	{
		private string		m_name;
		private ArrayList	m_inputList;
		private ArrayList	m_outputList;

		public string		Name				{ get{ return m_name; } }
		public ArrayList	InputList			{ get{ return m_inputList; } }
		public ArrayList	OutputList			{ get{ return m_outputList; } }

		public override string ToString()
		{
			return Name;
		}
		
		public IODevice(string name)
		{
			m_name = name;
			m_inputList = new ArrayList();
			m_outputList = new ArrayList();
		}

		/// <summary>
		/// Uses an exact, case-sensitive name match and returns the first hit, so a later line with
		/// a duplicate name is never found.
		/// </summary>
		public IOLine FindLine(bool b_input, string name)
		{
			ArrayList io_list = b_input?m_inputList:m_outputList;
			foreach (IOLine l in io_list)
			{
				if(name == l.Name)
				{
					return l;
				}
			}
			return null;
		}
		/// <summary>
		/// Adds lines without checking for duplicates and always returns true.
		/// </summary>
		public bool AddLine(bool b_input, string name, string type, int driver, int channels, string sampleRates)
		{
			if(b_input)
			{
				m_inputList.Add(new IOLine(this, name, type, driver, channels, sampleRates));
			}
			else
			{
				m_outputList.Add(new IOLine(this, name, type, driver, channels, sampleRates));
			}
			return true;
		}
	}

	public class IODeviceList : ArrayList
	{
		public IODevice FindDevice(string name)
		{
			foreach(IODevice d in this)
			{
				if(name == d.Name)
				{
					return d;
				}
			}
			return null;
		}
		public IOLine FindLine(bool b_input, string deviceName, string lineName)
		{
			IODevice d = FindDevice(deviceName);
			if(d == null)
				return null;
			return d.FindLine(b_input, lineName);
		}
		/// <summary>
		/// Find-or-create keeps device names unique within the list.
		/// </summary>
		public IODevice AddDevice(string name)
		{
			IODevice d = FindDevice(name);
			if(d != null)
			{
				return d;
			}
			else
			{
				d = new IODevice(name);
				Add(d);
				return d;
			}
		}

		/// <summary>
		/// Each element is cast to string, so any non-string element throws InvalidCastException.
		/// </summary>
		public string[] ArrayList2Array(ArrayList arrayList)
		{
			string[] a = new string[arrayList.Count];
			for (int i=0; i<arrayList.Count; i++)
			{
				a[i]=(string)arrayList[i];				
			}
			return a;
		}

		public string[] FormatLineList(bool b_input)
		{
			ArrayList ioList = new ArrayList();
			ArrayList lineList;
			
			foreach (IODevice d in this)
			{
				lineList = b_input?d.InputList:d.OutputList;
				foreach (IOLine l in lineList)
				{
                    // Produces entries such as "Card@In 1@0@2", in device order and then line
                    // order.
                    ioList.Add(d.Name+"@"+l.Name+"@"+l.Driver+"@"+l.Channels);
				}
			}
			return ArrayList2Array(ioList);
		}

        /// <summary>
        /// Driver and channels come from the string, not from the IOLine found. The names are
        /// filled in only when both the device and the line exist.
        /// </summary>
        public bool DeFormatLine(bool b_input, string io, out string deviceName, out string lineName, out int driver, out int channels)
		{
			char[] lineDelimiter = new char[]{'@'};
			deviceName	= "";
			lineName	= "";
            driver = 0;
            channels = 2;
			// A null or empty string counts as success and leaves the defaults: empty names,
			// driver 0 and 2 channels.
			if (io == null || "" == io)
				return true;
			string[] ioSplit = io.Split(lineDelimiter);
			if(ioSplit == null || ioSplit.Length < 2)
				return false;
            // A field that fails to parse sets its value to 0, so "Card@In@x@y" gives driver 0 and
            // channels 0, not the default 2.
            if (ioSplit.Length > 2)
            {
                int.TryParse(ioSplit[2], out driver);
                if (ioSplit.Length > 3)
                {
                    int.TryParse(ioSplit[3], out channels);
                }
            }
			// Driver and channels are already set at this point, so they keep the parsed values
			// even when the lookup fails and false is returned.
			IODevice d = FindDevice(ioSplit[0]);
			if(d == null)
				return false;
			IOLine l = d.FindLine(b_input, ioSplit[1]);
			if(l == null)
				return false;
			deviceName	= d.Name;
			lineName	= l.Name;
			return true;
		}
	}
}
