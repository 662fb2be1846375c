/*
 * A user control that fades the alpha of its background between three levels tied to a glow state.
 * Mouse enter and leave move it between idle and entered, and when CheckBox is on, a mouse press
 * toggles checked. SetState is the one place the state changes: it picks the target alpha and a
 * speed divisor, works out a signed per-tick step, starts the timer and swaps the background
 * image. The 25 ms timer then steps the current alpha toward the target, writes it into the alpha
 * of BackColor, and stops when it arrives. While checked, enter and leave are ignored, so the
 * checked glow stays.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ralririx.src
{
    // - class ------------------------------------------------------- GlowControl ---
    //
    public class GlowControl : UserControl
    {
        // --------------------------------------------------------- Properties ---
        //
        public bool CheckBox
        {
            set { m_b_checkBox = value; }
            get { return m_b_checkBox; }
        }

        /// <summary>
        /// The three levels become the alpha of BackColor, so they must stay within 0 to 255 or
        /// Color.FromArgb throws on the next tick; changing one takes effect only at the next state
        /// change, not during a fade already running.
        /// </summary>
        public int TransparancyIdle
        {
            set { m_transparancyIdle = value; }
            get { return m_transparancyIdle; }
        }

        public int TransparancyEntered
        {
            set { m_transparancyEntered = value; }
            get { return m_transparancyEntered; }
        }

        public int TransparancyChecked
        {
            set { m_transparancyChecked = value; }
            get { return m_transparancyChecked; }
        }

        public ImageList ImageList
        {
            set { m_imageList = value; }
            get { return m_imageList; }
        }

        public GLOW_STATE State
        {
            // Passes the current Enabled value, so assigning State changes only the state.
            set { this.SetState(value, this.Enabled); }
            get { return m_state; }
        }

        // -------------------------------------------------------- Constructor ---
        //
        public GlowControl()
        {
            InitializeComponent();
            try
            {
                // internal event handles
                this.MouseEnter += new EventHandler(GlowControl_MouseEnter);
                this.MouseLeave += new EventHandler(GlowControl_MouseLeave);
                this.MouseDown += new MouseEventHandler(GlowControl_MouseDown);

                // defaults
                m_transparancyIdle = 0;
                m_transparancyEntered = 50;
                m_transparancyChecked = 100;

                // Speeds divide the alpha distance, so a larger speed gives a smaller step and a
                // slower fade; they have no setters, so they stay at these nonzero values.
                m_speedIdle = 20;
                m_speedEntered = 5;
                m_speedChecked = 10;

                // background
                switch (m_state)
                {
                    // Starts at the resting alpha of the initial state, so no fade runs when the
                    // control is created.
                    case GLOW_STATE.IDLE:
                        {
                            m_transparancyCur = m_transparancyTo = m_transparancyIdle;
                            break;
                        }

                    case GLOW_STATE.ENTERED:
                        {
                            m_transparancyCur = m_transparancyTo = m_transparancyEntered;
                            break;
                        }

                    case GLOW_STATE.CHECKED:
                        {
                            m_transparancyCur = m_transparancyTo = m_transparancyChecked;
                            break;
                        }
                }

                // init timer
                m_timer = new Timer();
                // A Windows Forms timer ticks on the UI thread, so the tick handler can set
                // BackColor directly.
                m_timer.Interval = 25;
                m_timer.Tick += new EventHandler(m_timer_Tick);

                // image list
                m_imageList = null;
            }

            catch (Exception error)
            {
                // rethrow
                throw error;
            }
        }

        // ---------------------------------------------- GlowControl_MouseDown ---
        //
        private void GlowControl_MouseDown(object sender, MouseEventArgs e)
        {
            try
            {
                // Without CheckBox a press does nothing; with it, a press on an unchecked control
                // checks it, and a press on a checked one falls back to ENTERED rather than IDLE,
                // since the pointer is still over the control.
                if (this.CheckBox)
                {
                    if (GLOW_STATE.CHECKED != this.State)
                    {
                        this.SetState(GLOW_STATE.CHECKED, this.Enabled);
                    }

                    else
                    {
                        this.SetState(GLOW_STATE.ENTERED, this.Enabled);
                    }
                }
            }

            catch (Exception error)
            {
                // rethrow
                throw error;
            }
        }

        // ---------------------------------------------- GlowControl_MouseEnter ---
        //
        private void GlowControl_MouseEnter(object sender, EventArgs e)
        {
            try
            {
                // Skipped while checked so that hovering does not change the checked glow.
                if (GLOW_STATE.CHECKED != this.State)
                {
                    this.SetState(GLOW_STATE.ENTERED, this.Enabled);
                }
            }

            catch (Exception error)
            {
                // rethrow
                throw error;
            }
        }

        // ---------------------------------------------- GlowControl_MouseLeave ---
        //
        private void GlowControl_MouseLeave(object sender, EventArgs e)
        {
            try
            {
                if (GLOW_STATE.CHECKED != this.State)
                {
                    this.SetState(GLOW_STATE.IDLE, this.Enabled);
                }
            }

            catch (Exception error)
            {
                // rethrow
                throw error;
            }
        }

        // --------------------------------------------------- m_timer_Tick ---
        //
        private void m_timer_Tick(object sender, EventArgs e)
        {
            // Example, idle 0 to entered 50 at speed 5: the step is 10, so ticks give 10, 20, 30
            // and 40; on the fifth tick the remaining 10 is no larger than the step, so the alpha
            // snaps to 50 and the timer stops, after about 125 ms. A step of zero, when the
            // distance is smaller than the speed, snaps on the first tick.
            try
            {
                // 1) still jumping?
                if (0 == m_jump
                    || System.Math.Abs(m_jump) >= System.Math.Abs(m_transparancyTo - m_transparancyCur))
                {
                    // exit conditions (reached goal)
                    m_transparancyCur = m_transparancyTo;
                    m_timer.Stop();
                }

                else
                {
                    // jumping
                    m_transparancyCur += m_jump;
                }

                // Only the alpha channel changes; the red, green and blue of the current BackColor
                // are kept.
                this.BackColor = Color.FromArgb(m_transparancyCur, this.BackColor.R, this.BackColor.G, this.BackColor.B);
            }

            catch (Exception error)
            {
                // rethrow
                throw error;
            }
        }

        // ------------------------------------------------------- SetState ---
        //
        public void SetState(GLOW_STATE state, bool b_enabled)
        {
            try
            {
                // Enabled is applied on every call, even when the state does not change.
                this.Enabled = b_enabled;

                // Fallback divisor for a state value that matches no case; in that case
                // m_transparancyTo keeps its previous value.
                int f_speed = 10;

                // check & set new state
                if (state != m_state)
                {
                    m_state = state;
                    switch (m_state)
                    {
                        case GLOW_STATE.IDLE:
                            {
                                m_transparancyTo = m_transparancyIdle;
                                f_speed = m_speedIdle;
                                break;
                            }

                        case GLOW_STATE.ENTERED:
                            {
                                m_transparancyTo = m_transparancyEntered;
                                f_speed = m_speedEntered;
                                break;
                            }

                        case GLOW_STATE.CHECKED:
                            {
                                m_transparancyTo = m_transparancyChecked;
                                f_speed = m_speedChecked;
                                break;
                            }
                    }

                    // jump management
                    m_jump = (m_transparancyTo - m_transparancyCur) / f_speed;
                    // The step comes from integer division, which truncates toward zero: 50 down
                    // to 0 at speed 20 gives -2, not -2.5, so the fade takes 25 ticks and the snap
                    // on the last tick covers any remainder. A new step replaces the old one, and
                    // the fade continues from the current alpha.
                    m_timer.Start();

                    // The image is chosen by the integer value of the state and swapped at once,
                    // not faded; with no list or too few images, the previous image stays.
                    if (null != m_imageList && m_imageList.Images.Count > (int)state)
                    {
                        this.BackgroundImage = m_imageList.Images[(int)state];
                    }
                }
            }

            catch (Exception error)
            {
                // rethrow
                throw error;
            }
        }

        // ~~~ variables ~~~

        private bool m_b_checkBox;

        // transparancy
        private int m_transparancyCur;
        /// <summary>
        /// The alpha the timer is fading toward.
        /// </summary>
        private int m_transparancyTo;

        // states
        private int m_transparancyIdle;
        private int m_transparancyEntered;
        private int m_transparancyChecked;

        // speeds
        private int m_speedIdle;
        private int m_speedEntered;
        private int m_speedChecked;

        // states
        private Timer m_timer;
        private GLOW_STATE m_state;
        /// <summary>
        /// Signed change in alpha per tick; it is negative when fading down.
        /// </summary>
        private int m_jump;

        // state images
        private ImageList m_imageList;

        // --------------------------------------------------------- Cleanup Code ---
        //
        protected override void Dispose(bool disposing)
        {
            // Releases the designer container only on explicit disposal, then lets the base
            // control release its own resources.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        // ------------------------------------------------------- InitializeComponent ---
        //
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // GlowControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.Name = "GlowControl";
            this.Size = new System.Drawing.Size(138, 41);
            this.ResumeLayout(false);
        }

        #endregion

        // ---------------------------------------------------------- Members ---
        //
        private System.ComponentModel.IContainer components;
    }
}
