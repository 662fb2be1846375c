/*
 * A progress bar for a position in milliseconds that doubles as a seek control. The owner sets
 * Range and Offset; painting fills a strip in proportion to Offset over Range, and a click maps
 * the mouse X back to milliseconds and hands it to the IOffsetControl registered through
 * SetInterface. A click never changes Offset here; the new position shows only once the host sets
 * it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace trex.src
{
    /// <summary>
    /// The host of an OffsetControl: told of the offset (milliseconds) the user clicked.
    /// </summary>
    public interface IOffsetControl
    {
        void OffsetChanged(int offset);
    }

    /// <summary>
    /// The offset bar: a bar filled in Color up to Offset out of Range (milliseconds); a click
    /// seeks to the offset under the mouse.
    /// </summary>
    public class OffsetControl : UserControl
    {
        private IOffsetControl m_iOffsetControl;
        private Color m_color = Color.LimeGreen;
        private int m_offset;
        private int m_range;

        public Color Color
        {
            get { return m_color; }
            set { m_color = value; Invalidate(); }
        }

        public int Offset
        {
            get { return m_offset; }
            set
            {
                if (InvokeRequired)
                {
                    // Offset may be set from another thread; the set is re-posted to the UI thread
                    // without waiting, so it takes effect after this call returns.
                    BeginInvoke(new EventHandler(delegate { Offset = value; }));
                    return;
                }
                m_offset = value;
                Invalidate();
            }
        }

        public int Range
        {
            get { return m_range; }
            set { m_range = value; Invalidate(); }
        }

        public OffsetControl()
        {
            DoubleBuffered = true;
            MouseClick += new MouseEventHandler(OffsetControl_MouseClick);
        }

        public void SetInterface(IOffsetControl iOffsetControl)
        {
            m_iOffsetControl = iOffsetControl;
        }

        private void OffsetControl_MouseClick(object sender, MouseEventArgs e)
        {
            // Clicks are ignored without a host, with a zero range, or while the control has no
            // width.
            if (m_iOffsetControl != null && m_range > 0 && Width > 0)
            {
                // X is clamped to the width and then scaled, using long so that range times X
                // can't overflow: width 200, range 60000 and a click at 50 give 15000.
                m_iOffsetControl.OffsetChanged((int)((long)Math.Max(0, Math.Min(e.X, Width)) * m_range / Width));
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (m_range > 0)
            {
                // Offsets above Range fill the whole bar and negative ones fill nothing; offset
                // 15000 of 60000 on a width of 200 fills 50 pixels.
                int w = (int)((long)Math.Max(0, Math.Min(m_offset, m_range)) * Width / m_range);
                using (Brush brush = new SolidBrush(m_color))
                {
                    e.Graphics.FillRectangle(brush, 0, 0, w, Height);
                }
            }
        }
    }
}
