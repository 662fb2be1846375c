using System;
using System.Windows.Forms;
using FlexInterop;


namespace FlexPlugIn
{
	public class FlexPlugInZalrorenDongle : FlexPlugInBase
	{
																		// registers are found in REG{technology}_Config.txt files
		// TIS/TMS dongle registry definitions
		public const ushort MEMCELL_KEYID					= 0;		// key ID
		public const ushort MEMCELL_DEVID					= 1;		// developer ID
		public const ushort MEMCELL_TMS_SLAVES				= 16;		// number of slaves (1, 2 or 3)
		public const ushort MEMCELL_TMS_VIDEO				= 17;		// number of videos (0, 1, 2, 3 or 4) - CCU's
		public const ushort MEMCELL_TMSTIS_FIXED_IP_CE		= 18;		// fixed IP CE addresses	
		public const ushort MEMCELL_TMSTIS_IP_CE_1			= 19;		// CE1 IP address	
		public const ushort MEMCELL_TMSTIS_IP_CE_2			= 20;		// CE2 IP address	
		public const ushort MEMCELL_TMSTIS_IP_CE_3			= 21;		// CE3 IP address	
		public const ushort MEMCELL_TMSTIS_IP_CE_4			= 22;		// CE4 IP address	
		public const ushort MEMCELL_TMSTIS_TYPE				= 49;		// Type (DATABASE-TIS or TMS-master: bit14 or MASK_BIT_CODE14, TMS-slave: !bit14)
		public const ushort MEMCELL_TMS_MICMANAG			= 50;		// Mic Management (REG_Slide block 1 in hardware manual)
		public const ushort MEMCELL_TMS_DATABASE			= 51;		// database (REG_Slide block 2 in hardware manual)
		public const ushort MEMCELL_TMS_BASICVOTING			= 52;		// basic voting (bit 0)
		public const ushort MEMCELL_TMS_VOTINGBADGEREADER	= 53;		// voting with badges in reader (bit 1)
		public const ushort MEMCELL_TMS_PROGBADGES			= 54;		// programm badges (bit 2)
		public const ushort MEMCELL_TMS_CAMERACONTROL		= 57;		// moving camera (bit 5)
		public const ushort MEMCELL_TMSTIS_MANAG			= 58;		// manag (bit 6)
		public const ushort MEMCELL_TIS_INTERCOM			= 59;		// intero (=!(bit2+1))
		public const ushort MEMCELL_TISTMS_KEYISPROGRAMMED	= 62;		// read back key programmed flag
		public const string ZALROREN_SOFT_TMS					= "AB30";	// ppl Soft TMS
		public const ushort MEMCELL_TMS_DATE				= 63;		// read back the date (year, month, day)


		private FlexPlugInHashMatrix m_registerHashMatrix;


		/// <summary>
		/// constructor of the class FlexPlugInZalrorenDongle
		/// </summary>
		/// <param name="iFlexPlugIn">Flex interface</param>
		/// <param name="parentControl">the window control</param>
		public FlexPlugInZalrorenDongle(IFlexPlugIn iFlexPlugIn, Control parentControl) : base(iFlexPlugIn, parentControl)
		{
			try
			{
				m_registerHashMatrix = new FlexPlugInHashMatrix(m_iFlexPlugIn, m_parentControl);

				// with dongle initialization
				DongleBase.initializeDongle(DongleBase.DEVCODE);
			}
			catch(Exception e)
			{
				// error
				m_iFlexPlugIn.FlexPlugInError(this, "error in FlexPlugInZalrorenDongle at initialization", e.Message);
			}
		}

		public override string Type()
		{
			return "security";
		}

		public override string Version()
		{
			return "0.01 - 2006/04/07";
		}

		public override string Author()
		{
			return "KLM";
		}

		public override string Description()
		{
			return "Flex plugin - dongle plugin";
		}

		public override bool Dispose()
		{
			try
			{
				return true;
			}
			catch(Exception e)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInZalrorenDongle exception error", e.ToString());
			}

			return false;
		}

		/// <summary>
		/// create a data set from a register file (part of the Flex sequences)
		/// </summary>
		/// <param name="fileName">the name of the configuration file</param>
		public void ReadConfigurationFile(string fileName)
		{

			try
			{
				// fill in the hash matrix from the register configuration file
				m_registerHashMatrix.DeSerializeFromTextFile(fileName, @"(?<register>[0-9]*)\t(?<lsb>[0-9]*)\t(?<msb>[0-9]*)\t(?<name>.*)", "name");
			}
			catch(Exception e)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInZalrorenDongle at readConfigurationFile", e.Message);
			}
		}

		/// <summary>
		/// read defined key value in the dongle (masked and shifted right)
		/// </summary>
		/// <param name="registerName">the register name</param>
		/// <returns>return the value (masked and shifted)</returns>
		public string GetValue(string registerName)
		{
			// Stays 0 and result stays empty when the name is not in the configuration table, so
			// an unknown name yields an empty string and no event.
			ushort register = 0;
			string registerAsString;
			ushort lsb, msb, data;
			string result = "";

			try
			{
				// A null here means the name was not found; nothing is read from the key and no
				// event is posted.
				registerAsString = m_registerHashMatrix.GetData("register", registerName);
				if(registerAsString != null)
				{
					register = ushort.Parse(registerAsString);

					data = 0;
					// The returned string is the cell value in hex and is only used to detect
					// failure; the numeric value comes back through data.
					result = DongleBase.readKeyValueAtAddress(register, ref data);

					// test that the value was obtained
					if(result == null)
					{
						// A failed read is reported to the host as an empty value rather than
						// skipped.
						result = "";
					}
					else
					{
						// read value succeeded!
						// get the shift and mask values from hash table
						registerAsString = m_registerHashMatrix.GetData("lsb", registerName);
						lsb = 0;
						// if no value present, then default lsb will result 0
						ushort.TryParse(registerAsString, out lsb);

						registerAsString = m_registerHashMatrix.GetData("msb", registerName);
						msb = 0;
						// if no value present, then default msb will result 0
						ushort.TryParse(registerAsString, out msb);

						// where to apply the mask
						ushort mask = (ushort)((ushort)(0xffff << (msb + 1)) ^ 0xffff);
						data &= mask;
						// shift the value lsb's to the right
						data >>= lsb;			// data contains now the masked and shifted right value
						// The reported value is decimal, unlike the hex string from the read.
						result = Convert.ToString(data, 10);
					}

					// post an event
					FlexArgList postData = new FlexArgList();
					postData.Add("value", result);
					m_iFlexPlugIn.FlexPlugInEvent(this, "valueout", postData, "value that was requested");
					
					return result;
				}
			}
			catch(Exception e)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInZalrorenDongle at readConfigurationFile", e.Message);
			}

			return result;
		}

		// read defined key value in the dongle (masked and shifted right) with ushort output
		public int GetValueUShort(string register)
		{
			ushort result;

			try
			{
				string convert = GetValue(register);
				if(convert != null && convert != "" && ushort.TryParse(convert, out result))
					return result;		// type conversion was ok	
			}
			catch(Exception e)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInZalrorenDongle at GetValueUShort", e.Message);
			}

			return -1;			// invalid output
		}

		// read defined key value in the dongle (masked and shifted right) with bool output
		public bool GetValueBool(string register)
		{
			try
			{
				// Only exactly 1 counts as true; a field wider than one bit with value 2 or more
				// is false.
				return (1 == GetValueUShort(register));		// 1 = true
			}
			catch(Exception e)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPlugInZalrorenDongle at GetValueBool", e.Message);
			}

			return false;			// invalid output
		}

		// finds out whether the key is properly programmed
		// with p-p-l*/soft version or tms commands its capable to run
		// reads the keyid value and compare to p-p-l* keyvalue hex 0x30 = ASCII 0
		public bool KeyIsProgrammed()
		{
			ushort data = 0;

			// read the key for the defined register
			string result = DongleBase.readKeyValueAtAddress(MEMCELL_TISTMS_KEYISPROGRAMMED, ref data);

			// generate an event informing about the key being programmed
			FlexArgList postData = new FlexArgList();
			// The read gives hex with no leading zeros and in lower case, so it is upper-cased
			// before comparing with the constant.
			bool programmed = result != null && result.ToUpper() == ZALROREN_SOFT_TMS;
			// The event carries the raw hex string, or an empty string when the read failed.
			postData.Add("keyisprogrammed", result != null ? result.ToString() : "");
			m_iFlexPlugIn.FlexPlugInEvent(this, "KeyIsProgrammed", postData, "information about whether the key is programmed");
			
			return programmed;							// true: p-p-l may be run, other keys cannot run it
		}
	}
}
