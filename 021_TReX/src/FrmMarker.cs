/*
 * Three dialogs built in code, each writing its result back only when its own OK handler accepts
 * the input. FrmMarker edits one Marker in place, FrmMarkerFilter rebuilds trex.m_markerFilterList
 * from a grid of combo-box rows, and FrmSessionOverview lists session files and opens the chosen
 * one as a Session. The OK buttons have no DialogResult, so a form stays open until its handler
 * sets DialogResult after validating; Cancel buttons close the form directly. Errors are reported
 * through the TReX instance rather than thrown.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using ralririx.src;

namespace trex
{
    /// <summary>
    /// Edits a marker: its name (chosen from the central country list when one is given), its info
    /// (when shown) and its time offset. OK keeps the values, Delete (when allowed) answers Abort.
    /// </summary>
    public class FrmMarker : Form
    {
        /// <summary>
        /// The marker being edited; it is changed directly, and only after OK passes validation.
        /// </summary>
        private Marker m_marker;
        private TReX.TReX m_trex;
        /// <summary>
        /// A ComboBox when a name list is given, else a TextBox. Both are read through Text, so a
        /// name typed outside the list is still accepted.
        /// </summary>
        private Control m_name;
        private TextBox m_info = new TextBox();
        private TextBox m_offset = new TextBox();

        /// <summary>
        /// Shorthand for a free-text name with the info box shown.
        /// </summary>
        public FrmMarker(TReX.TReX trex, Marker marker, bool b_delete, bool b_editOffset, bool b_editType)
            : this(trex, marker, b_delete, b_editOffset, b_editType, null, true)
        {
        }

        public FrmMarker(TReX.TReX trex, Marker marker, bool b_delete, bool b_editOffset, bool b_editType, ArrayList names, bool b_showInfo)
        {
            m_trex = trex;
            m_marker = marker;
            Text = "Marker";
            ClientSize = new Size(360, 170);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = MaximizeBox = false;

            TextBox type = new TextBox();
            type.Text = marker.Type;
            // The type box is local and greyed out unless b_editType is set.
            type.Enabled = b_editType;
            if (names != null)
            {
                ComboBox cbo = new ComboBox();
                cbo.Items.AddRange(names.ToArray());
                m_name = cbo;
            }
            else
            {
                m_name = new TextBox();
            }
            m_name.Text = marker.Name;
            m_info.Text = marker.Info;
            // The offset is shown in TimeLine's span format and must parse back through
            // TimeSpan.TryParse in ok_Click.
            m_offset.Text = TimeLine.FormatSpanString(marker.TimeOffset);
            m_offset.Enabled = b_editOffset;
            int y = 10;
            // Each row pairs a caption with its control. A null control (info when b_showInfo is
            // false) skips the row and closes the gap, so shown rows stay 28 pixels apart.
            foreach (object[] row in new object[][] { new object[] { "Type", type }, new object[] { "Name", m_name },
                new object[] { "Info", b_showInfo ? m_info : null }, new object[] { "Time offset", m_offset } })
            {
                if (row[1] == null)
                {
                    continue;
                }
                Label lbl = new Label();
                lbl.Text = (string)row[0];
                lbl.SetBounds(10, y, 90, 23);
                ((Control)row[1]).SetBounds(100, y, 250, 23);
                Controls.Add(lbl);
                Controls.Add((Control)row[1]);
                y += 28;
            }
            // DialogResult.None keeps the form open so that ok_Click can validate first.
            Button ok = AddButton("OK", DialogResult.None, 270);
            ok.Click += new EventHandler(ok_Click);
            AcceptButton = ok;
            CancelButton = AddButton("Cancel", DialogResult.Cancel, 185);
            if (b_delete)
            {
                // Delete only closes the form with Abort; this form does not remove the marker
                // itself.
                AddButton("Delete", DialogResult.Abort, 10);
            }
            trex.SetGUIColors(this);
        }

        private Button AddButton(string text, DialogResult result, int x)
        {
            Button btn = new Button();
            btn.Text = text;
            btn.DialogResult = result;
            // Buttons sit on one row 38 pixels above the bottom edge; x is the left position.
            btn.SetBounds(x, ClientSize.Height - 38, 80, 28);
            Controls.Add(btn);
            return btn;
        }

        private void ok_Click(object sender, EventArgs e)
        {
            TimeSpan offset;
            // Needs a form such as '0:05:30', and a negative span is rejected; the marker is then
            // left untouched and the form stays open.
            if (!TimeSpan.TryParse(m_offset.Text, out offset) || offset < TimeSpan.Zero)
            {
                m_trex.ApplicationError("Invalid time offset", "The time offset has to be given as h:mm:ss.");
                return;
            }
            m_marker.Name = m_name.Text;
            m_marker.Info = m_info.Text;
            // The TimeOffset setter runs only for a real change.
            if (offset != m_marker.TimeOffset)
            {
                m_marker.TimeOffset = offset;
            }
            // Setting DialogResult closes the modal form.
            DialogResult = DialogResult.OK;
        }
    }

    /// <summary>
    /// Edits the marker filter list of TReX: whether filtering is active, whether a matching filter
    /// hides (show all others) or shows (hide all others) a marker, and the filters themselves, one a
    /// row as "field type search".
    /// </summary>
    public class FrmMarkerFilter : Form
    {
        private TReX.TReX m_trex;
        private CheckBox m_active = new CheckBox();
        private CheckBox m_showAll = new CheckBox();
        /// <summary>
        /// Columns Field, Type and Search; the first two offer enum member names as text.
        /// </summary>
        private DataGridView m_grid = new DataGridView();

        public FrmMarkerFilter(TReX.TReX trex)
        {
            m_trex = trex;
            Text = "Marker filter";
            ClientSize = new Size(520, 300);
            StartPosition = FormStartPosition.CenterScreen;
            m_active.Text = "Filter active";
            // Both check boxes start from the current state of the filter list.
            m_active.Checked = trex.m_markerFilterList.Active;
            m_active.SetBounds(10, 10, 150, 23);
            m_showAll.Text = "Show all markers but the ones that match";
            m_showAll.Checked = trex.m_markerFilterList.ShowAll;
            m_showAll.SetBounds(170, 10, 340, 23);
            m_grid.SetBounds(10, 40, 500, 210);
            m_grid.Columns.Add(Column("Field", typeof(MarkerFilter.FILTER_FIELD)));
            m_grid.Columns.Add(Column("Type", typeof(MarkerFilter.FILTER_TYPE)));
            m_grid.Columns.Add("Search", "Search");
            m_grid.Columns[2].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            foreach (MarkerFilter mf in trex.m_markerFilterList)
            {
                // Existing filters become rows holding their enum names, which match the combo
                // items that Column supplies.
                m_grid.Rows.Add(mf.Field.ToString(), mf.Type.ToString(), mf.Search);
            }
            Button ok = new Button();
            ok.Text = "OK";
            ok.SetBounds(430, 260, 80, 28);
            // OK has no DialogResult; ok_Click sets it after copying the rows.
            ok.Click += new EventHandler(ok_Click);
            Button cancel = new Button();
            cancel.Text = "Cancel";
            cancel.DialogResult = DialogResult.Cancel;
            cancel.SetBounds(340, 260, 80, 28);
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.AddRange(new Control[] { m_active, m_showAll, m_grid, ok, cancel });
        }

        private static DataGridViewComboBoxColumn Column(string name, Type type)
        {
            DataGridViewComboBoxColumn column = new DataGridViewComboBoxColumn();
            column.Name = column.HeaderText = name;
            // The items are member names as strings, so cell values are strings that Enum.Parse
            // turns back into members.
            column.Items.AddRange(Enum.GetNames(type));
            column.Width = 180;
            return column;
        }

        /// <summary>Takes the rows into the filter list; a row with no field or type is left out.</summary>
        private void ok_Click(object sender, EventArgs e)
        {
            // Commits a cell still being edited; without this its last change would be missing
            // from the rows.
            m_grid.EndEdit();
            // The list is rebuilt from scratch; on Cancel it stays as it was.
            m_trex.m_markerFilterList.Clear();
            m_trex.m_markerFilterList.Active = m_active.Checked;
            m_trex.m_markerFilterList.ShowAll = m_showAll.Checked;
            foreach (DataGridViewRow row in m_grid.Rows)
            {
                // The grid's blank new row and any row lacking a field or type are skipped; an
                // empty search becomes the empty string.
                if (row.IsNewRow || row.Cells[0].Value == null || row.Cells[1].Value == null)
                {
                    continue;
                }
                m_trex.m_markerFilterList.Add(
                    (MarkerFilter.FILTER_FIELD)Enum.Parse(typeof(MarkerFilter.FILTER_FIELD), (string)row.Cells[0].Value),
                    (MarkerFilter.FILTER_TYPE)Enum.Parse(typeof(MarkerFilter.FILTER_TYPE), (string)row.Cells[1].Value),
                    (string)row.Cells[2].Value ?? "");
            }
            DialogResult = DialogResult.OK;
        }
    }

    /// <summary>
    /// The sessions (.txs files) under the sessions folder; OK opens the chosen one as Session.
    /// </summary>
    public class FrmSessionOverview : Form
    {
        private TReX.TReX m_trex;
        private ListBox m_list = new ListBox();
        /// <summary>
        /// Base folder; relative list entries are joined to it when opened.
        /// </summary>
        private string m_sessionDir;

        public Session Session { get; private set; }

        public FrmSessionOverview(TReX.TReX trex, string sessionDir, bool b_subDirectories, bool b_showPath)
        {
            m_trex = trex;
            m_sessionDir = sessionDir;
            Text = "Sessions in " + sessionDir;
            ClientSize = new Size(500, 350);
            StartPosition = FormStartPosition.CenterScreen;
            m_list.SetBounds(10, 10, 480, 290);
            m_list.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            // A missing folder just leaves the list empty.
            if (System.IO.Directory.Exists(sessionDir))
            {
                foreach (string file in System.IO.Directory.GetFiles(sessionDir, "*.txs",
                    b_subDirectories ? System.IO.SearchOption.AllDirectories : System.IO.SearchOption.TopDirectoryOnly))
                {
                    // Without b_showPath an entry is the path below sessionDir with the leading
                    // separator dropped: sessionDir\a\b.txs is listed as a\b.txs.
                    m_list.Items.Add(b_showPath ? file : file.Substring(sessionDir.Length).TrimStart('/', '\\'));
                }
            }
            // Double-clicking an entry opens it, just as the Open button does.
            m_list.DoubleClick += new EventHandler(ok_Click);
            Button ok = new Button();
            ok.Text = "Open";
            ok.SetBounds(410, 310, 80, 28);
            ok.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            ok.Click += new EventHandler(ok_Click);
            Button cancel = new Button();
            cancel.Text = "Cancel";
            cancel.DialogResult = DialogResult.Cancel;
            cancel.SetBounds(320, 310, 80, 28);
            cancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.AddRange(new Control[] { m_list, ok, cancel });
            trex.SetGUIColors(this);
        }

        private void ok_Click(object sender, EventArgs e)
        {
            // With nothing chosen the click is ignored and the form stays open.
            if (m_list.SelectedItem == null)
            {
                return;
            }
            string file = (string)m_list.SelectedItem;
            try
            {
                // A full path is used as it is and a relative entry is joined to the folder. If
                // the Session constructor throws, the error is reported, DialogResult is not set
                // and the form stays open.
                Session = new Session(m_trex, System.IO.Path.IsPathRooted(file) ? file : System.IO.Path.Combine(m_sessionDir, file), true);
                DialogResult = DialogResult.OK;
            }
            catch (Exception exc)
            {
                m_trex.ExceptionError(exc);
            }
        }
    }
}
