/*
 * Wraps a ScreenCapture helper as a Flex plug-in that grabs a screen rectangle into a bitmap and
 * writes it to a file in a format chosen by a short extension string. The helper is created once
 * in the constructor and reused by every Capture2File call. Exceptions on either path go to the
 * host through FlexPlugInError instead of reaching the caller.
 */
using System;
using System.Windows.Forms;
using FlexInterop;

namespace FlexPlugIn
{
	public class FlexPlugInScreenCapture : FlexPlugInBase
	{
		#region Private Variables

		/// <summary>
		/// Set only by the constructor; if its creation throws, it stays null, and each later
		/// Capture2File call fails inside its try and is reported as an error.
		/// </summary>
		private ScreenCapture m_screenCapture;

		#endregion

		#region Constructor

		public Control ParentControl
		{
			get { return m_parentControl; }
		}

		public FlexPlugInScreenCapture(IFlexPlugIn iFlexPlugIn, Control parentControl) : base(iFlexPlugIn, parentControl)
		{
			try
			{
				m_screenCapture = new ScreenCapture();
			}
			catch(Exception exc)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInScreenCapture exception error", exc.ToString());
			}
		}

		public override string Type()
		{
			return "screencapture";
		}

		public override string Version()
		{
			return "0.01 - 2005/01/24";
		}

		public override string Author()
		{
			return "XQZ";
		}

		public override string Description()
		{
			return "Flex plugin - Screen Capture";
		}

		public override bool Dispose()
		{
			try
			{
				return true;
			}
			catch(Exception exc)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInScreenCapture exception error", exc.ToString());
			}

			return false;
		}

		public void Capture2File(int x, int y, int width, int height, string file, string format)
		{
			try
			{
				System.Drawing.Bitmap bitmap = m_screenCapture.Capture(x, y, width, height);

				if(null != bitmap)
				{
					// Matching is exact and case-sensitive, so "JPG" or "jpeg" falls to the
					// default branch, which reports an error and writes no file.
					switch(format)
					{
						case "bmp":
							bitmap.Save(file, System.Drawing.Imaging.ImageFormat.Bmp);
							break;
						case "jpg":
							bitmap.Save(file, System.Drawing.Imaging.ImageFormat.Jpeg);
							break;
						case "gif":
							bitmap.Save(file, System.Drawing.Imaging.ImageFormat.Gif);
							break;
						case "png":
							bitmap.Save(file, System.Drawing.Imaging.ImageFormat.Png);
							break;
						case "tif":
							bitmap.Save(file, System.Drawing.Imaging.ImageFormat.Tiff);
							break;
						default:
							m_iFlexPlugIn.FlexPlugInError(this, "Invalid file format.", "Supported formats: bmp, jpg, gif, png, tif");
							break;
					}

					// Reached for both saved and rejected formats, so the bitmap is released
					// either way.
					bitmap.Dispose();
				}
			}
			catch(Exception exc)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInScreenCapture exception error", exc.ToString());
			}	
		}
		#endregion
	}
}
