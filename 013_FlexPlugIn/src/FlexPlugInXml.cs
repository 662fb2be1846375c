using System;
using System.Windows.Forms;
using System.Xml.Xsl;

using System.IO;

namespace FlexPlugIn
{
	public class FlexPlugInXml : FlexPlugInBase
	{
		public FlexPlugInXml(IFlexPlugIn iFlexPlugIn, Control parentControl) : base(iFlexPlugIn, parentControl)
		{
		}

		public override string Type()
		{
			return "Xml converter";
		}

		public override string Version()
		{
			return "0.01";
		}

		public override string Author()
		{
			return "QRS";
		}

		public override string Description()
		{
			return "Flex plugin - Xml converter";
		}

		public override bool Dispose()
		{
			
			base.Dispose();

			return true;

		}

		public void ConvertXmlToHtml(string Xml, string Xsl, string Html)
		{

			// The part after the last slash is a file-name pattern that may match several
			// stylesheets; without a slash they are looked for in the current folder.
			int slash = Xsl.LastIndexOfAny(new char[] {'/', '\\'});
			string[] files = System.IO.Directory.GetFiles( slash < 0 ? "." : Xsl.Substring(0, slash), Xsl.Substring(slash+1));
			
			XslCompiledTransform xslt = new XslCompiledTransform();  

			for(int i=0; i < files.Length; i++)
			{
				xslt.Load(files[i]); 
				// Each matched stylesheet rewrites the same output file, so only the last one's
				// result remains.
				xslt.Transform(Xml,Html);
			}

		}

	} // end of FlexPlugInXml

} // end of namespace FlexPlugIn
