using System.Drawing;

namespace FlexPlugIn
{
	/// <summary>
	/// Copies a rectangle of the screen into a new bitmap, which the caller disposes.
	/// </summary>
	public class ScreenCapture
	{
		public Bitmap Capture(int x, int y, int width, int height)
		{
			Bitmap bitmap = new Bitmap(width, height);
			using(Graphics g = Graphics.FromImage(bitmap))
			{
				g.CopyFromScreen(x, y, 0, 0, new Size(width, height));
			}
			return bitmap;
		}
	}
}
