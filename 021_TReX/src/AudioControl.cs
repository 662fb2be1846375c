/*
 * Draws a bounded integer value as a pointer turning on a dial or as a filled bar, and lets the
 * user change it with the mouse. Mouse down records the Y position; each move with the left button
 * held adds the pixels moved upward and records Y again; mouse up ends the drag. The wheel steps
 * by Range per notch. Every change goes through the Value setter, which clamps the value, repaints
 * and raises OnAudioControlValueChanged only when the value really changes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace trex.src
{
    /// <summary>How an AudioControl shows its value.</summary>
    public enum VISUALISATION
    {
        WHEEL,
        BAR
    }

    /// <summary>
    /// The volume and speed wheels: a value from Minimum to Maximum shown as a pointer turning from
    /// MinimumAngle to MaximumAngle (degrees, 0 = up), or as a bar. Dragging the mouse up or down
    /// changes it by one a pixel, a wheel notch by Range.
    /// </summary>
    public class AudioControl : UserControl
    {
        private int m_value;
        private int m_minimum;
        private int m_maximum = 100;
        /// <summary>
        /// -1 means no drag is in progress; OnMouseMove ignores moves until OnMouseDown sets a
        /// position.
        /// </summary>
        private int m_lastY = -1;

        public event EventHandler OnAudioControlValueChanged;

        public Image Image { get; set; }
        public int MinimumAngle { get; set; }
        public int MaximumAngle { get; set; }
        public int Range { get; set; }
        public bool ShowValue { get; set; }
        public Color ValueBackColor { get; set; }
        public Color ValueForeColor { get; set; }
        public VISUALISATION Visualisation { get; set; }

        /// <summary>
        /// Changing the bounds does not re-clamp the current value; only the next Value assignment
        /// does.
        /// </summary>
        public int Minimum
        {
            get { return m_minimum; }
            set { m_minimum = value; }
        }

        public int Maximum
        {
            get { return m_maximum; }
            set { m_maximum = value; }
        }

        /// <summary>Kept within Minimum and Maximum; a change raises OnAudioControlValueChanged.</summary>
        public int Value
        {
            get { return m_value; }
            set
            {
                // Clamps first: with Minimum 0 and Maximum 100, setting 130 stores 100. If Minimum
                // exceeds Maximum, Minimum wins, because Math.Max is applied last.
                int v = Math.Max(m_minimum, Math.Min(m_maximum, value));
                // No repaint and no event when the clamped value is unchanged, so dragging past a
                // bound fires nothing.
                if (v == m_value)
                {
                    return;
                }
                m_value = v;
                Invalidate();
                if (OnAudioControlValueChanged != null)
                {
                    OnAudioControlValueChanged(this, EventArgs.Empty);
                }
            }
        }

        public AudioControl()
        {
            DoubleBuffered = true;
            // A wheel notch moves the value by one until Range is set.
            Range = 1;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            m_lastY = e.Y;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (m_lastY >= 0 && e.Button == MouseButtons.Left && Enabled)
            {
                // Moving up lowers Y, so an upward drag of 5 pixels adds 5 to the value.
                Value = m_value + (m_lastY - e.Y);
                m_lastY = e.Y;
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            m_lastY = -1;
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            if (Enabled)
            {
                // Only the sign of Delta counts, so a wheel reporting 240 moves the value by Range
                // once, not twice.
                Value = m_value + Math.Sign(e.Delta) * Range;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            // The dial is a square whose side is the smaller of half the width and the height; the
            // area to its right holds the value text.
            int size = Math.Min(Width / 2, Height);
            Rectangle dial = new Rectangle(0, 0, size - 1, size - 1);
            // part is the value's fraction of the range, from 0 to 1: value 25 in 0..100 gives
            // 0.25. An empty range counts as 0.
            double part = (m_maximum > m_minimum) ? (double)(m_value - m_minimum) / (m_maximum - m_minimum) : 0;
            Color fore = Enabled ? ForeColor : Color.Gray;
            using (Pen pen = new Pen(fore, 2))
            {
                if (Visualisation == VISUALISATION.BAR)
                {
                    g.DrawRectangle(pen, dial);
                    // The bar grows upward from the bottom, inside the 1-pixel frame.
                    int h = (int)(part * (size - 2));
                    using (Brush brush = new SolidBrush(fore))
                    {
                        g.FillRectangle(brush, 1, size - 1 - h, size - 2, h);
                    }
                }
                else
                {
                    if (Image != null)
                    {
                        g.DrawImage(Image, dial);
                    }
                    g.DrawEllipse(pen, dial);
                    // The angle is interpolated in degrees and then converted to radians: with
                    // limits -135 and 135 and part 0.25 it is -67.5 degrees.
                    double angle = (MinimumAngle + part * (MaximumAngle - MinimumAngle)) * Math.PI / 180;
                    float c = (size - 1) / 2f;
                    // Sine for x and minus cosine for y make 0 degrees point up and positive
                    // angles turn clockwise, because screen Y grows downward.
                    g.DrawLine(pen, c, c, c + (float)(Math.Sin(angle) * c), c - (float)(Math.Cos(angle) * c));
                }
            }
            if (ShowValue)
            {
                using (Brush back = new SolidBrush(ValueBackColor))
                using (Brush text = new SolidBrush(ValueForeColor))
                {
                    Rectangle r = new Rectangle(size + 2, 0, Width - size - 2, Height);
                    g.FillRectangle(back, r);
                    // The value text is vertically centred in the area beside the dial.
                    g.DrawString(m_value.ToString(), Font, text, r.X, (Height - Font.Height) / 2);
                }
            }
        }
    }
}
