/*
 * Shows a file toolbar: four action panels (New, Open, Close, Edit), each filled by a clickable
 * label, plus title, state and file-name labels. Assigning State drives the display. It decides
 * which pair of actions is enabled and which images they show, recolours the labels, then calls
 * ArrangeFileControl to hide disallowed panels and pack the rest. A label click raises its event
 * only when a subscriber exists and the current state permits that action. Images and Allow flags
 * are read only inside the State setter, so set them before assigning State.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ralririx.src
{
    /// <summary>
    /// NoFileSelected and Closed enable New and Open; Open and Active enable Close and Edit. For
    /// these four in order, the title and state labels turn red, orange, blue or green.
    /// </summary>
    public enum FileControlState
    {
        NoFileSelected,
        Closed,
        Open,
        Active,
    }

    public partial class FileControl : UserControl
    {
        private String m_fileName;
        private FileControlState m_state;
        private ImageList m_imageListEnabled = null;
        private ImageList m_imageListDisabled = null;
        private Image m_imageDisabled = null;
        private Image m_imageNew = null;
        private Image m_imageOpen = null;
        private Image m_imageClose = null;
        private Image m_imageEdit = null;
        private bool m_b_allowNew;
        private bool m_b_allowOpen;
        private bool m_b_allowClose;
        private bool m_b_allowEdit;

        /// <summary>
        /// Writes straight to the file-image panel, so unlike the other image properties it shows
        /// at once.
        /// </summary>
        public Image ImageFile
        {
            get { return pnlFileImage.BackgroundImage; } set { pnlFileImage.BackgroundImage = value; }
        }

        /// <summary>
        /// Background for the action panels the current state disables; it is copied onto panels
        /// only by the State setter.
        /// </summary>
        public Image ImageDisabled { get { return m_imageDisabled; } set { m_imageDisabled = value; } }
        public Image ImageNew { get { return m_imageNew; } set { m_imageNew = value; } }
        public Image ImageOpen { get { return m_imageOpen; } set { m_imageOpen = value; } }
        public Image ImageClose { get { return m_imageClose; } set { m_imageClose = value; } }
        public Image ImageEdit { get { return m_imageEdit; } set { m_imageEdit = value; } }
        public string Title { set { lblTitle.Text = value; } }
        
        /// <summary>
        /// Applied by ArrangeFileControl, which runs only at the end of the State setter, so a
        /// change shows after the next State assignment.
        /// </summary>
        public bool AllowNew { get { return m_b_allowNew; } set { m_b_allowNew = value; } }
        public bool AllowOpen { get { return m_b_allowOpen; } set { m_b_allowOpen = value; } }
        public bool AllowClose { get { return m_b_allowClose; } set { m_b_allowClose = value; } }
        public bool AllowEdit { get { return m_b_allowEdit; } set { m_b_allowEdit = value; } }

        public FileControlState State 
        { 
            get 
            { 
                return m_state; 
            } 
            set 
            {
                // A call from another thread re-runs this setter on the control's thread through
                // Invoke and returns, so all label and panel updates below happen on the UI
                // thread.
                if (this.InvokeRequired)
                {
                    this.Invoke(new EventHandler(delegate { State = value; }));
                    return;
                }

                m_state = value; 
                lblFileState.Text = m_state.ToString();
                switch (m_state)
                { 
                    case FileControlState.Closed:
                    case FileControlState.NoFileSelected:
                        pnlNew.BackgroundImage = m_imageNew;
                        pnlOpen.BackgroundImage = m_imageOpen;
                        pnlClose.BackgroundImage = m_imageDisabled;
                        pnlEdit.BackgroundImage = m_imageDisabled;

                        pnlNew.Enabled = true;
                        pnlOpen.Enabled = true;
                        pnlClose.Enabled = false;
                        pnlEdit.Enabled = false;

                        if (FileControlState.NoFileSelected == m_state)
                        {
                            lblFileState.BackColor = Color.Red;
                            lblTitle.BackColor = Color.Red;

                            // Goes through the FileName property, so the file-name label is
                            // cleared too, with the same thread marshalling.
                            FileName = null;
                        }
                        else
                        {
                            lblFileState.BackColor = Color.Orange;
                            lblTitle.BackColor = Color.Orange;
                        }
                        break;
                    case FileControlState.Open:
                    case FileControlState.Active:
                        pnlNew.BackgroundImage = m_imageDisabled;
                        pnlOpen.BackgroundImage = m_imageDisabled;
                        pnlClose.BackgroundImage = m_imageClose;
                        pnlEdit.BackgroundImage = m_imageEdit;

                        pnlNew.Enabled = false;
                        pnlOpen.Enabled = false;
                        pnlClose.Enabled = true;
                        pnlEdit.Enabled = true;

                        lblFileState.BackColor = FileControlState.Open == m_state ? Color.Blue : Color.Green;
                        lblTitle.BackColor = FileControlState.Open == m_state ? Color.Blue : Color.Green;
                        break;
                }
                ArrangeFileControl();
            }
        }

        public String FileName 
        { 
            get 
            {
                return m_fileName; 
            } 
            set 
            {
                // Same marshalling as State: a write from another thread is replayed on the
                // control's thread.
                if (this.InvokeRequired)
                {
                    this.Invoke(new EventHandler(delegate { FileName = value; }));
                    return;
                }

                m_fileName = value; lblFileName.Text = m_fileName; 
            } 
        }

        /// <summary>
        /// Raised only by the label click handlers, with this control as sender and null event
        /// arguments.
        /// </summary>
        public event EventHandler OnNew = null;
        public event EventHandler OnOpen = null;
        public event EventHandler OnClose = null;
        public event EventHandler OnEdit = null;
        public FileControl()
        {
            InitializeComponent();

            AllowNew = true;
            AllowOpen = true;
            AllowClose = true;
            AllowEdit = true;

            // This replaces the designer's resource backgrounds on the four action panels with the
            // image fields, which are still null here, until State is assigned again.
            State = FileControlState.NoFileSelected;
        }

        /// <summary>
        /// Packs the visible action panels from pnlNew's fixed position, advancing 50 pixels past
        /// each allowed panel; pnlNew itself never moves. Example with pnlNew at (55, 20), AllowNew
        /// false and the rest true: Open goes to x 55, Close to 105, Edit to 155. Close and Edit
        /// take pnlOpen's size.
        /// </summary>
        private void ArrangeFileControl()
        {
            int left, top;
            left = pnlNew.Location.X;
            top = pnlNew.Location.Y;

            pnlNew.Visible = AllowNew;
            pnlOpen.Visible = AllowOpen;
            pnlClose.Visible = AllowClose;
            pnlEdit.Visible = AllowEdit;
            
            left += m_b_allowNew ? 50 : 0;
            pnlOpen.SetBounds(left, top, pnlOpen.Width, pnlOpen.Height);
            
            left += m_b_allowOpen ? 50 : 0;
            pnlClose.SetBounds(left, top, pnlOpen.Width, pnlOpen.Height);

            left += m_b_allowClose ? 50 : 0;
            pnlEdit.SetBounds(left, top, pnlOpen.Width, pnlOpen.Height);
        }

        /// <summary>
        /// Raises OnNew only when subscribed and State is Closed or NoFileSelected. The wait cursor
        /// shows while the subscriber runs, any exception it throws is discarded, and the previous
        /// cursor is restored.
        /// </summary>
        private void lblNew_Click(object sender, EventArgs e)
        {
            Cursor cursor = Cursor.Current;
            try
            {
                if (OnNew != null)
                {
                    if (FileControlState.Closed == State || FileControlState.NoFileSelected == State)
                    {
                        Cursor.Current = Cursors.WaitCursor;
                        OnNew(this, null);
                    }
                }
            }
            catch { }
            Cursor.Current = cursor;
        }

        /// <summary>
        /// Same guard as New, but without the wait cursor.
        /// </summary>
        private void lblOpen_Click(object sender, EventArgs e)
        {
            Cursor cursor = Cursor.Current;
            try
            {
                if (OnOpen != null)
                {
                    if (FileControlState.Closed == State || FileControlState.NoFileSelected == State)
                    {
                        OnOpen(this, null);
                    }
                }
            }
            catch { }
            Cursor.Current = cursor;
        }

        /// <summary>
        /// Raises OnClose only in the Open or Active state.
        /// </summary>
        private void lblClose_Click(object sender, EventArgs e)
        {
            Cursor cursor = Cursor.Current;
            try
            {
                if (OnClose != null)
                {
                    if (FileControlState.Open == State || FileControlState.Active == State)
                    {
                        OnClose(this, null);
                    }
                }
            }
            catch { }
            Cursor.Current = cursor;
        }

        /// <summary>
        /// Same Open or Active guard as Close, raising OnEdit.
        /// </summary>
        private void lblEdit_Click(object sender, EventArgs e)
        {
            Cursor cursor = Cursor.Current;
            try
            {
                if (OnEdit != null)
                {
                    if (FileControlState.Open == State || FileControlState.Active == State)
                    {
                        OnEdit(this, null);
                    }
                }
            }
            catch { }
            Cursor.Current = cursor;
        }
    }
}
