using System.Drawing;

namespace FlexPlugIn
{
	/// <summary>
	/// A named box of the data viewer's sequence diagram with its lifeline: the box sits at
	/// m_coord, the lifeline runs down from its middle to LifeLine pixels below the box.
	/// </summary>
	public class clsBox
	{
		public const int WIDTH = 80;
		public const int HEIGHT = 25;

		public string m_name;
		public bool m_checked;
		public Color m_clr = Color.White;
		public Point m_coord;

		private int m_lifeLine;

		public int LifeLine
		{
			get { return m_lifeLine; }
			set { m_lifeLine = value; }
		}

		public clsBox(string name, bool b_checked)
		{
			m_name = name;
			m_checked = b_checked;
		}

		public void Draw(Graphics g, Pen pen)
		{
			g.DrawRectangle(pen, m_coord.X, m_coord.Y, WIDTH, HEIGHT);
			using(Font font = new Font(FontFamily.GenericSansSerif, 8))
			using(Brush brush = new SolidBrush(pen.Color))
			{
				g.DrawString(m_name, font, brush, new RectangleF(m_coord.X + 2, m_coord.Y + 5, WIDTH - 4, HEIGHT - 5));
			}
			g.DrawLine(pen, m_coord.X + WIDTH / 2, m_coord.Y + HEIGHT, m_coord.X + WIDTH / 2, m_coord.Y + HEIGHT + m_lifeLine);
		}
	}

	/// <summary>
	/// One transmission of the data viewer: an arrow from one box to another with its text.
	/// </summary>
	public class clstransmition
	{
		public clsBox m_from;
		public clsBox m_to;
		public string m_data;

		public clstransmition(clsBox from, clsBox to, string data)
		{
			m_from = from;
			m_to = to;
			m_data = data;
		}
	}
}
