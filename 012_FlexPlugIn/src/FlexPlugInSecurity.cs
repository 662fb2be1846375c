/*
 * Wraps two functions of the native 3des.dll, each taking two key strings and an input string, as
 * a security plugin. DesEncrypt and DesDecrypt store the native result in one field that DesOutput
 * reads back, so a caller makes a call before reading, and each call replaces the previous result.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;



namespace FlexPlugIn
{
	/// <summary>
	/// class FlexPlugInSecurity provides security functions for the Flex application
	/// </summary>
	public class FlexPlugInSecurity : FlexPlugInBase
	{
	/// <summary>
	/// Empty until the first DesEncrypt or DesDecrypt; holds only the latest result.
	/// </summary>
	private string m_desOutput;

		[DllImport("3des.dll")]
		private static extern string des_Encrypt(string keyOne, string keyTwo, string input);
		[DllImport("3des.dll")]
		private static extern string des_Decrypt(string keyOne, string keyTwo, string input);

		/// <summary>
		/// constructor of the class FlexPlugInSecurity
		/// </summary>
		/// <param name="iFlexPlugIn">Flex interface</param>
		/// <param name="parentControl">the window control</param>
		public FlexPlugInSecurity(IFlexPlugIn iFlexPlugIn, Control parentControl) : base(iFlexPlugIn, parentControl)
		{
			// Failures are reported through FlexPlugInError instead of being thrown to the caller.
			try
			{
				m_desOutput = "";
			}
			catch(Exception e)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInSecurity exception error", e.ToString());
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
			return "QRS";
		}

		public override string Description()
		{
			return "Flex plugin - security plugin";
		}

		public override bool Dispose()
		{
			try
			{
				return true;
			}
			catch(Exception e)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInSecurity exception error", e.ToString());
			}

			return false;
		}


		public string DesOutput
		{
			get{return m_desOutput;}
		}

		public void DesEncrypt(string keyOne, string keyTwo, string input)
		{
			// A later call to either method overwrites this result.
			m_desOutput = des_Encrypt(keyOne, keyTwo, input);
		}

		public void DesDecrypt(string keyOne, string keyTwo, string input)
		{
			m_desOutput = des_Decrypt(keyOne, keyTwo, input);
		}

	}
}
