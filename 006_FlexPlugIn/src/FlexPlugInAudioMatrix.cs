/*
 * Wraps a native audio-matrix engine as a host plug-in. It relays commands to the engine, reports
 * engine failures and exceptions to the host, and turns engine block callbacks into host events.
 * Each public method forwards to the single wrapper object built in the constructor, catches any
 * exception, reports it through FlexPlugInError and returns a fallback value.
 * IODevicesDeSerializeFromFile instead reads an XML device file into an IODeviceList. The
 * constructor must run first, because it creates both the wrapper and the culture used to parse
 * callback values.
 */
using System;

using System.Globalization;
using System.Xml;
using System.Xml.XPath;

namespace FlexPlugIn
{
    public class FlexPlugInAudioMatrix : FlexPlugInBase
    {
        /// <summary>
        /// Created once in the constructor and used by every engine call. If construction threw, it
        /// stays null, and each later call throws NullReferenceException, which that method's catch
        /// reports to the host.
        /// </summary>
        private AudioMatrixWrap.AudioMatrixWrap m_audioMatrixWrap;
        /// <summary>
        /// A number format whose decimal separator is always ".", used only by ApfEventDelegate to
        /// parse float values whatever the machine's locale is.
        /// </summary>
        private CultureInfo m_cultureInfo;
        /// <summary>
        /// Written by DeInitAudiomatrix on the worker thread and read in DeInit only after Join
        /// reports that the thread has finished, so the value read is the final one.
        /// </summary>
        private bool m_b_deinitResult;
        public FlexPlugInAudioMatrix(IFlexPlugIn iFlexPlugIn, System.Windows.Forms.Control parentControl) : base(iFlexPlugIn,parentControl)
        {
            try
            {
                // The installed culture is cloned because CultureInfo.InstalledUICulture is
                // read-only, and its NumberFormat cannot be changed in place.
                m_cultureInfo = (CultureInfo)CultureInfo.InstalledUICulture.Clone();
                m_cultureInfo.NumberFormat.NumberDecimalSeparator = ".";

                // The engine calls this delegate for block events, so ApfEventDelegate may run
                // whenever the engine chooses to call it.
                AudioMatrixWrap.ApfEventDelegate func = new AudioMatrixWrap.ApfEventDelegate(ApfEventDelegate);
                m_audioMatrixWrap = new AudioMatrixWrap.AudioMatrixWrap(func, -1);
            }
            catch (Exception e) { m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInAudioMatrix exception error", e.ToString()); }
        }

        
        /// <summary>
        /// Returns the engine's own result. If an exception is thrown, it is reported and the
        /// method returns false, so the caller cannot tell a thrown error from a refused init.
        /// </summary>
        public bool Init(int slots,int sampleRate, int sampleFormat, int sampleCount, int apfPriority)
        {
            try
            {
                return m_audioMatrixWrap.Init(slots, sampleRate, 4, sampleCount, apfPriority, 0);
            }
            catch (Exception e) { m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInAudioMatrix exception error", e.ToString()); }
            return false;
        }

        /// <summary>
        /// With limitTimeout set, teardown runs on its own thread. The caller waits at most 10
        /// seconds; without the flag, the call blocks for as long as the engine takes.
        /// </summary>
        public bool DeInit(bool limitTimeout)
        {
            try
            {
                if (limitTimeout)
                {
                    // DeInitAudiomatrix cannot return a value through ThreadStart, so it passes
                    // its result back in m_b_deinitResult.
                    System.Threading.Thread deInitAudiomatrix_thread = new System.Threading.Thread(new System.Threading.ThreadStart(DeInitAudiomatrix));
                    deInitAudiomatrix_thread.Start();
                    // Join(10000) waits up to 10,000 ms and returns false if the thread is still
                    // running.
                    if (false == deInitAudiomatrix_thread.Join(10000))
                    {
                        deInitAudiomatrix_thread.Abort();
                        // On timeout, the whole process ends with exit code 1, so nothing after
                        // this line runs in that case.
                        System.Environment.Exit(1);
                    }
                    else
                    {
                        // Safe to read here because the thread has ended.
                        return m_b_deinitResult;
                    }
                }
                else
                {
                    return m_audioMatrixWrap.DeInit();
                }
            }
            catch (Exception e) { m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInAudioMatrix exception error", e.ToString()); }
            return false;
        }
        /// <summary>
        /// Public so that it can serve as the thread entry point. It can also be called directly,
        /// which runs the engine teardown on the caller's thread.
        /// </summary>
        public void DeInitAudiomatrix()
        {
            m_b_deinitResult = m_audioMatrixWrap.DeInit();
        }

        public override string Type()
        {
            return "audiomatrix";
        }
        public override string Version()
        {
            return "0.01 - 2007/01/31";
        }
        public override string Author()
        {
            return "QXZ";
        }
        public override string Description()
        {
            return "Flex plugin - Audio Matrix";
        }
        public override bool Dispose()
        {
            return false;
        }
        /// <summary>
        /// Turns an engine block event into a host event named "&lt;objType&gt;.&lt;name&gt;".
        /// Integer and float values are passed on as whole numbers: a ZALROREN_F32 value of "12.7"
        /// becomes "12", because the cast truncates toward zero. Any other type passes the string
        /// through unchanged. A null value leaves out the "value" argument but still sends "type".
        /// </summary>
        private void ApfEventDelegate(int objID, string strObjType, string strName, string strValue, string strType)
        {
            // The id is sent as decimal text, for example 7 becomes "7".
            FlexInterop.FlexArgList args = new FlexInterop.FlexArgList();
            args.Add("id", ((int)objID).ToString());
            if ( null != strValue)
            {
                if ("ZALROREN_U32" == strType || "ZALROREN_U16" == strType)
                {
                    // Parsing and re-printing puts integer text in a standard form: "007" becomes
                    // "7". A ZALROREN_U32 value above 2147483647 makes int.Parse throw
                    // OverflowException, and this method has no catch.
                    args.Add("value", int.Parse(strValue).ToString());
                }
                else if ("ZALROREN_F16" == strType || "ZALROREN_F32" == strType)
                {
                    // The m_cultureInfo parse reads "3.5" as 3.5 even on a comma-decimal system.
                    // The cast then truncates, so "-3.9" is sent as "-3".
                    args.Add("value", ((int)float.Parse(strValue,m_cultureInfo)).ToString());
                }
                else
                {
                    args.Add("value", strValue);
                }
            }
            // "type" is always added last, after "id" and the optional "value".
            args.Add("type", strType);
            m_iFlexPlugIn.FlexPlugInEvent(this, strObjType + "." + strName, args, "APF block event notification.");
        }


        public bool ApfBlockInterfaceAdd(int id,string dllName,string fGetInterface)
        {
            try
            {
                if (false == m_audioMatrixWrap.ApfBlockInterfaceAdd(id, dllName, fGetInterface))
                    m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInAudioMatrix application error", "Error while adding interface '" + dllName + "." + fGetInterface + "'");
            }
            catch (Exception e) { m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInAudioMatrix exception error", e.ToString()); }
            return false;
        }
        public bool ApfBlockInterfaceRemove(int id)
        {
            try
            {
                return m_audioMatrixWrap.ApfBlockInterfaceRemove(id);
            }
            catch (Exception e) { m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInAudioMatrix exception error", e.ToString()); }
            return false;
        }
        public bool ApfBlockSetParam(int id,string paramName,string paramValue)
        {
            try
            {
                return m_audioMatrixWrap.ApfBlockSetParam(id, paramName, paramValue);
            }
            catch (Exception e) { m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInAudioMatrix exception error", e.ToString()); }
            return false;
        }
        /// <summary>
        /// Returns "" on exception, which the caller cannot tell apart from a parameter whose value
        /// really is empty.
        /// </summary>
        public string ApfBlockGetParam(int id, string paramName)
        {
            try
            {
                return m_audioMatrixWrap.ApfBlockGetParam(id, paramName);
            }
            catch (Exception e) { m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInAudioMatrix exception error", e.ToString()); }
            return "";
        }
        public bool ApfBlockSetProcessMode(int id, int mode)
        {
            try
            {
                return m_audioMatrixWrap.ApfBlockSetProcessMode(id, mode);
            }
            catch (Exception e) { m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInAudioMatrix exception error", e.ToString()); }
            return false;
        }
        /// <summary>
        /// Builds two engine configuration strings that share one id for both the buffer and the
        /// link. For example, id 5, block 1 output 0 to block 2 input 1 with 2 channels gives
        /// "[bufferadd,5,1,2]" and then "[linkadd,5,1,0,2,1,5]". Failures are reported to the host
        /// by ApfDeSerializeConfiguration.
        /// </summary>
        public bool ApfBlockLinkAddWithBuffer(int id, int fromBlockID, int fromBlockOut, int toBlockID, int toBlockIn, int channels)
        {
            try
            {
                // Zero, negative and one channel all produce the same single-channel buffer,
                // "[bufferadd,id,0,1]".
                if (channels <= 1)
                {
                    ApfDeSerializeConfiguration("[bufferadd," + id + ",0,1]");
                }
                else
                {
                    ApfDeSerializeConfiguration("[bufferadd," + id + ",1," + channels + "]");
                }
                // The buffer must be added first, because the link's last field names the buffer
                // by the same id.
                ApfDeSerializeConfiguration("[linkadd,"+id+","+fromBlockID+ "," + fromBlockOut +","+toBlockID+ "," + toBlockIn + "," + id + "]");
                return true;
            }
            catch (Exception e) 
            { 
                m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInAudioMatrix exception error", e.ToString()); 
            }
            return false;
        }
        public bool ApfBlockLinkActivate(int id, bool b_activate)
        {
            try
            {
                return m_audioMatrixWrap.ApfBlockLinkActivate(id, b_activate);
            }
            catch (Exception e) { m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInAudioMatrix exception error", e.ToString()); }
            return false;
        }
        public bool IODeSerializeConfiguration(string configuration)
        {
            try
            {
                // The host error message includes the full configuration text, so the failing
                // input can be seen in the report.
                if (false == m_audioMatrixWrap.IODeSerializeConfiguration(configuration))
                {
                    m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInAudioMatrix application error", "Error in IO deserialization (" + configuration + ")");
                    return false;
                }
                return true;
            }
            catch (Exception e) { m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInAudioMatrix exception error", "Error in IO deserialization (" + configuration + ") [" + e.ToString() + "]"); }
            return false;
        }

        public int IOGetParamInt(int id, string paramName)
        {
            try
            {
                return m_audioMatrixWrap.IOGetParamInt(id, paramName);
            }
            catch (Exception e) { m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInAudioMatrix exception error", e.ToString()); }
            // A 0 returned after an exception looks the same as a real parameter value of 0.
            return 0;
        }
        public bool ApfDeSerializeConfiguration(string configuration)
        {
            try
            {
                // A false result is reported to the host together with the configuration text, and
                // false is returned to the caller.
                if (false == m_audioMatrixWrap.ApfDeSerializeConfiguration(configuration))
                {
                    m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInAudioMatrix application error", "Error in APF deserialization (" + configuration + ")");
                    return false;
                }
                return true;
            }
            catch (Exception e) { m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInAudioMatrix exception error", "Error in APF deserialization (" + configuration + ") [" + e.ToString() + "]"); }
            return false;
        }
        public bool IODevicesSerializeToFile(string fileName)
        {
            try
            {
                return m_audioMatrixWrap.IODevicesSerializeToFile(fileName);
            }
            catch (Exception e) { m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInAudioMatrix exception error", e.ToString()); }
            return false;
        }
        public bool IOSerializeToFile(string fileName)
        {
            try
            {
                return m_audioMatrixWrap.IOSerializeToFile(fileName);
            }
            catch (Exception e) { m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInAudioMatrix exception error", e.ToString()); }
            return false;
        }

        public bool IOEnableBufferEvent(int id, string name, bool b_enable)
        {
            try
            {
                return m_audioMatrixWrap.IOEnableBufferEvent(id, name, b_enable);
            }
            catch (Exception e) { m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInAudioMatrix exception error", e.ToString()); }
            return false;
        }
        public bool ResetConfiguration(bool resetIO, bool resetApf)
        {
            try
            {
                // When both flags are set, the APF configuration is reset before the IO
                // configuration. When neither is set, the method just returns true.
                if (resetApf)
                {
                    m_audioMatrixWrap.ApfResetConfiguration();
                }
                if (resetIO)
                {
                    m_audioMatrixWrap.IOResetConfiguration();
                }
                return true;
            }
            catch (Exception e) { m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInAudioMatrix exception error", e.ToString()); }
            return false;
        }

        public bool ApfMakeConfiguration()
        {
			try
			{
				m_audioMatrixWrap.ApfMakeConfiguration();
				return true;
			}
			catch(Exception e) { m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInAudioMatrix exception error",e.ToString()); }
            return false;
        }
		/// <summary>
		/// Returns null when the file does not exist, when the root element is not IODeviceList, or
		/// when reading throws. Otherwise it returns the devices found, which may be an empty list.
		/// </summary>
		public IODeviceList IODevicesDeSerializeFromFile(string fileName)
		{
			try
			{
				IODeviceList devices = new IODeviceList();
				IODevice device;
				XPathDocument doc = null;
                XPathNavigator i_navigator = null;
                XPathNodeIterator i_nodeIterator = null;
                XPathNodeIterator i_nodeIterator2 = null;
                XPathNodeIterator i_nodeIterator3 = null;

                if (!System.IO.File.Exists(fileName))
					return null;
				// DTDs are ignored and no resolver is set, so the reader fetches no external
				// resources while loading.
				XmlReaderSettings settings = new XmlReaderSettings();
				settings.DtdProcessing = DtdProcessing.Ignore;
				settings.XmlResolver = null;
				// The stream and reader can be closed straight after loading, because
				// XPathDocument keeps its own in-memory copy of the nodes.
				using (System.IO.FileStream stream = System.IO.File.OpenRead(fileName))
				using (XmlReader reader = XmlReader.Create(stream, settings))
				{
					doc = new XPathDocument(reader);
				}
				i_navigator = doc.CreateNavigator();
				// Selecting from the root navigator matches only a document element named
				// IODeviceList.
				i_nodeIterator = i_navigator.Select("IODeviceList");

				if (i_nodeIterator.MoveNext())
				{
					i_nodeIterator2 = i_nodeIterator.Current.Select("InputList");
					// Only the first InputList is read. Any further InputList elements are
					// ignored, and the same holds for OutputList below.
					if (i_nodeIterator2.MoveNext())
					{
						i_nodeIterator3 = i_nodeIterator2.Current.Select("Input");
						while (i_nodeIterator3.MoveNext())
						{
							// AddDevice returns an existing device with the same name, so several
							// Input entries for one device add their lines to a single IODevice.
							// Missing attributes default to "", driver 0 and 2 channels.
							device = devices.AddDevice(FlexXML.FlexXML.GetAttributeString(i_nodeIterator3, "DeviceName", ""));
							device.AddLine(true, FlexXML.FlexXML.GetAttributeString(i_nodeIterator3, "LineName", ""), FlexXML.FlexXML.GetAttributeString(i_nodeIterator3, "LineType", ""),
												FlexXML.FlexXML.GetAttributeInt(i_nodeIterator3, "Driver", 0), FlexXML.FlexXML.GetAttributeInt(i_nodeIterator3, "Channels", 2),
												FlexXML.FlexXML.GetAttributeString(i_nodeIterator3, "SampleRates", ""));
						}
					}
					// Select is called again on the same IODeviceList node, since i_nodeIterator
					// has not moved.
					i_nodeIterator2 = i_nodeIterator.Current.Select("OutputList");
					if (i_nodeIterator2.MoveNext())
					{
						i_nodeIterator3 = i_nodeIterator2.Current.Select("Output");
						while (i_nodeIterator3.MoveNext())
						{
							// Only outputs whose LineType is exactly "R" are kept. Every other
							// output entry is skipped, and its device is not added.
							if ("R" == FlexXML.FlexXML.GetAttributeString(i_nodeIterator3, "LineType", ""))
							{
								device = devices.AddDevice(FlexXML.FlexXML.GetAttributeString(i_nodeIterator3, "DeviceName", ""));
								device.AddLine(false, FlexXML.FlexXML.GetAttributeString(i_nodeIterator3, "LineName", ""), FlexXML.FlexXML.GetAttributeString(i_nodeIterator3, "LineType", "0"),
													FlexXML.FlexXML.GetAttributeInt(i_nodeIterator3, "Driver", 0), FlexXML.FlexXML.GetAttributeInt(i_nodeIterator3, "Channels", 2),
													FlexXML.FlexXML.GetAttributeString(i_nodeIterator3, "SampleRates", ""));
							}
						}
					}
				}
				else
				{
					return null;
				}

				return devices;
			}
			catch(Exception e) { m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInAudioMatrix exception error",e.ToString()); }
			return null;
		}
		public bool ApfSerializeToFile(string fileName)
		{
			try
			{
				return m_audioMatrixWrap.ApfSerializeToFile(fileName);
			}
			catch (Exception e) { m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInAudioMatrix exception error", e.ToString()); }
			return false;
        }

        /// <summary>
        /// An engine start failure is reported to the host, but the method still returns true. It
        /// returns false only when an exception is thrown.
        /// </summary>
        public bool Start()
        {
            try
            {
                if(false == m_audioMatrixWrap.Start())
                    m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInAudioMatrix application error", "Error when starting the audiomatrix");
                return true;
            }
            catch (Exception e) { m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInAudioMatrix exception error", e.ToString()); }
            return false;
        }
        public bool Pause(bool b_enable)
        {
            try
            {
                if (false == m_audioMatrixWrap.Pause(b_enable))
                    m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInAudioMatrix application error", "Error when pausing the audiomatrix");
            }
            catch (Exception e) { m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInAudioMatrix exception error", e.ToString()); }
            return false;
        }
        public bool Stop()
        {
            try
            {
                if (false == m_audioMatrixWrap.Stop())
                    m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInAudioMatrix application error", "Error when stopping the audiomatrix");
            }
            catch (Exception e) { m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInAudioMatrix exception error", e.ToString()); }
            return false;
        }

        public bool Flush()
        {
            try
            {
                m_audioMatrixWrap.Flush();
            }
            catch (Exception e) { m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInAudioMatrix exception error", e.ToString()); }
            return false;
        }

    }
}
