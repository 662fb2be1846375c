// Stand-in for the audio routing engine's wrapper assembly (AudioMatrixWrap), whose processing
// blocks and sound devices live in Windows libraries that can't be had here. Surface only for now.
namespace AudioMatrixWrap
{
	public delegate void ApfEventDelegate(int objID, string strObjType, string strName, string strValue, string strType);

	public class AudioMatrixWrap
	{
		public AudioMatrixWrap(ApfEventDelegate eventDelegate, int deviceId) { }
		public bool Init(int slots, int sampleRate, int sampleFormat, int sampleCount, int apfPriority, int ioPriority) { return true; }
		public bool DeInit() { return true; }
		public bool ApfBlockInterfaceAdd(int id, string dllName, string fGetInterface) { return true; }
		public bool ApfBlockInterfaceRemove(int id) { return true; }
		public bool ApfBlockSetParam(int id, string paramName, string paramValue) { return true; }
		public string ApfBlockGetParam(int id, string paramName) { return ""; }
		public bool ApfBlockSetProcessMode(int id, int mode) { return true; }
		public bool ApfBlockLinkActivate(int id, bool b_activate) { return true; }
		public bool ApfDeSerializeConfiguration(string configuration) { return true; }
		public bool ApfSerializeToFile(string fileName) { return true; }
		public bool ApfResetConfiguration() { return true; }
		public bool ApfMakeConfiguration() { return true; }
		public bool IODeSerializeConfiguration(string configuration) { return true; }
		public int IOGetParamInt(int id, string paramName) { return 0; }
		public bool IOSerializeToFile(string fileName) { return true; }
		public bool IODevicesSerializeToFile(string fileName) { return true; }
		public bool IOEnableBufferEvent(int id, string name, bool b_enable) { return true; }
		public bool IOResetConfiguration() { return true; }
		public bool Start() { return true; }
		public bool Pause(bool b_enable) { return true; }
		public bool Stop() { return true; }
		public bool Flush() { return true; }
	}
}
