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

			// The stylesheet path must contain a forward slash; the part after the last one is a
			// file-name pattern that may match several stylesheets.
			string[] files = System.IO.Directory.GetFiles( Xsl.Substring(0, Xsl.LastIndexOf("/")), Xsl.Substring(Xsl.LastIndexOf("/")+1));
			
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
