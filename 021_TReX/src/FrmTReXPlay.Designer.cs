namespace TReX
{
    partial class FrmTReXPlay
    {
        private System.ComponentModel.IContainer components;

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmTReXPlay));
            this.spcChannels = new System.Windows.Forms.SplitContainer();
            this.spcSession = new System.Windows.Forms.SplitContainer();
            this.pnlAudio = new System.Windows.Forms.Panel();
            this.pnlChannels = new System.Windows.Forms.Panel();
            this.lblHeaderChannels = new System.Windows.Forms.Label();
            this.pnlSession = new System.Windows.Forms.Panel();
            this.btnRecordingSplit = new ralririx.src.GlowControl();
            this.btnSessionExport = new ralririx.src.GlowControl();
            this.pnlSessionInfo = new System.Windows.Forms.Panel();
            this.btnDummy = new System.Windows.Forms.Button();
            this.trvSessionInfo = new System.Windows.Forms.TreeView();
            this.btnOrientationSession = new ralririx.src.GlowControl();
            this.lblHeaderSession = new System.Windows.Forms.Label();
            this.pnlMarkers = new System.Windows.Forms.Panel();
            this.btnOrientationMain = new ralririx.src.GlowControl();
            this.btnTimeLineZoomAll = new ralririx.src.GlowControl();
            this.btnTimeSplitCount = new ralririx.src.GlowControl();
            this.btnTimeSplitInterval = new ralririx.src.GlowControl();
            this.btnTimeSplitMarkers = new ralririx.src.GlowControl();
            this.btnTimeLineZoomOut = new ralririx.src.GlowControl();
            this.btnTimeLineZoomIn = new ralririx.src.GlowControl();
            this.btnTimeLineSelection = new ralririx.src.GlowControl();
            this.btnTimeLineOffset = new ralririx.src.GlowControl();
            this.pnlTimeLine = new System.Windows.Forms.Panel();
            this.lblHeaderMarkers = new System.Windows.Forms.Label();
            this.pnlPedal = new System.Windows.Forms.Panel();
            this.pnlPedal3 = new System.Windows.Forms.Panel();
            this.pnlPedal2 = new System.Windows.Forms.Panel();
            this.pnlPedal1 = new System.Windows.Forms.Panel();
            this.cboTrackSelection = new System.Windows.Forms.ComboBox();
            this.lblRecording = new System.Windows.Forms.Label();
            this.mnuMain = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.newToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.fromAudioFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openFromFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.fromSessionFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.fromSessionOverviewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripSeparator();
            this.closeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.saveSessionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveSessionAsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.markerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.substractTimestampSecondsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem9 = new System.Windows.Forms.ToolStripSeparator();
            this.markerFilteringToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.timelineAppearanceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.setupToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.interfaceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem4 = new System.Windows.Forms.ToolStripSeparator();
            this.audioToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.optionsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem5 = new System.Windows.Forms.ToolStripSeparator();
            this.shortcutKeysToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pedalToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.browseLicenseToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.licenseToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.openSessionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.absoluteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.relativeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.dlgSaveAs = new System.Windows.Forms.SaveFileDialog();
            this.tipMain = new System.Windows.Forms.ToolTip(this.components);
            this.btnPlayStart = new ralririx.src.GlowControl();
            this.btnPlayFBCK = new ralririx.src.GlowControl();
            this.btnPlayPause = new ralririx.src.GlowControl();
            this.btnPlayFFWD = new ralririx.src.GlowControl();
            this.btnPlayStop = new ralririx.src.GlowControl();
            this.btnPlayRewind = new ralririx.src.GlowControl();
            this.dlgOpenFromFile = new System.Windows.Forms.OpenFileDialog();
            this.pnlControl = new System.Windows.Forms.Panel();
            this.lblTimestampDuration = new System.Windows.Forms.Label();
            this.lblTimestampOffset = new System.Windows.Forms.Label();
            this.ofcOffset = new trex.src.OffsetControl();
            this.chkSpeed = new System.Windows.Forms.CheckBox();
            this.wheSpeed = new trex.src.AudioControl();
            this.lblVolume = new System.Windows.Forms.Label();
            this.wheVolume = new trex.src.AudioControl();
            this.spcChannels.Panel1.SuspendLayout();
            this.spcChannels.Panel2.SuspendLayout();
            this.spcChannels.SuspendLayout();
            this.spcSession.Panel1.SuspendLayout();
            this.spcSession.Panel2.SuspendLayout();
            this.spcSession.SuspendLayout();
            this.pnlAudio.SuspendLayout();
            this.pnlSession.SuspendLayout();
            this.pnlSessionInfo.SuspendLayout();
            this.pnlMarkers.SuspendLayout();
            this.pnlPedal.SuspendLayout();
            this.mnuMain.SuspendLayout();
            this.pnlControl.SuspendLayout();
            this.SuspendLayout();
            // 
            // spcChannels
            // 
            this.spcChannels.Dock = System.Windows.Forms.DockStyle.Fill;
            this.spcChannels.Location = new System.Drawing.Point(0, 24);
            this.spcChannels.Name = "spcChannels";
            this.spcChannels.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.spcChannels.Panel1.Controls.Add(this.spcSession);
            this.spcChannels.Panel2.BackColor = System.Drawing.Color.Black;
            this.spcChannels.Panel2.Controls.Add(this.pnlMarkers);
            this.spcChannels.Panel2.Tag = "ColorForms";
            this.spcChannels.Size = new System.Drawing.Size(932, 422);
            this.spcChannels.SplitterDistance = 246;
            this.spcChannels.SplitterWidth = 8;
            this.spcChannels.TabIndex = 0;
            // 
            // spcSession
            // 
            this.spcSession.Dock = System.Windows.Forms.DockStyle.Fill;
            this.spcSession.Location = new System.Drawing.Point(0, 0);
            this.spcSession.Name = "spcSession";
            this.spcSession.Panel1.Controls.Add(this.pnlAudio);
            this.spcSession.Panel2.BackColor = System.Drawing.Color.Black;
            this.spcSession.Panel2.Controls.Add(this.pnlSession);
            this.spcSession.Size = new System.Drawing.Size(932, 246);
            this.spcSession.SplitterDistance = 530;
            this.spcSession.SplitterWidth = 8;
            this.spcSession.TabIndex = 0;
            // 
            // pnlAudio
            // 
            this.pnlAudio.AutoScroll = true;
            this.pnlAudio.BackColor = System.Drawing.Color.FromArgb(30, 30, 30);
            this.pnlAudio.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pnlAudio.Controls.Add(this.pnlChannels);
            this.pnlAudio.Controls.Add(this.lblHeaderChannels);
            this.pnlAudio.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlAudio.Location = new System.Drawing.Point(0, 0);
            this.pnlAudio.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.pnlAudio.Name = "pnlAudio";
            this.pnlAudio.Size = new System.Drawing.Size(530, 246);
            this.pnlAudio.TabIndex = 2;
            this.pnlAudio.Tag = "ColorPanels";
            // 
            // pnlChannels
            // 
            this.pnlChannels.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.pnlChannels.AutoScroll = true;
            this.pnlChannels.BackColor = System.Drawing.Color.FromArgb(20, 20, 20);
            this.pnlChannels.Location = new System.Drawing.Point(10, 55);
            this.pnlChannels.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.pnlChannels.Name = "pnlChannels";
            this.pnlChannels.Size = new System.Drawing.Size(512, 183);
            this.pnlChannels.TabIndex = 1;
            this.pnlChannels.Tag = "ColorPanels";
            // 
            // lblHeaderChannels
            // 
            this.lblHeaderChannels.BackColor = System.Drawing.Color.FromArgb(30, 30, 30);
            this.lblHeaderChannels.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblHeaderChannels.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblHeaderChannels.ForeColor = System.Drawing.Color.White;
            this.lblHeaderChannels.Image = ((System.Drawing.Image)(resources.GetObject("lblHeaderChannels.Image")));
            this.lblHeaderChannels.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
            this.lblHeaderChannels.Location = new System.Drawing.Point(0, 0);
            this.lblHeaderChannels.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblHeaderChannels.Name = "lblHeaderChannels";
            this.lblHeaderChannels.Size = new System.Drawing.Size(530, 48);
            this.lblHeaderChannels.TabIndex = 0;
            this.lblHeaderChannels.Tag = "ColorPanels";
            this.lblHeaderChannels.Text = "Channels";
            this.lblHeaderChannels.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // pnlSession
            // 
            this.pnlSession.BackColor = System.Drawing.Color.FromArgb(30, 30, 30);
            this.pnlSession.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pnlSession.Controls.Add(this.btnRecordingSplit);
            this.pnlSession.Controls.Add(this.btnSessionExport);
            this.pnlSession.Controls.Add(this.pnlSessionInfo);
            this.pnlSession.Controls.Add(this.btnOrientationSession);
            this.pnlSession.Controls.Add(this.lblHeaderSession);
            this.pnlSession.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlSession.ForeColor = System.Drawing.Color.White;
            this.pnlSession.Location = new System.Drawing.Point(0, 0);
            this.pnlSession.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.pnlSession.Name = "pnlSession";
            this.pnlSession.Size = new System.Drawing.Size(394, 246);
            this.pnlSession.TabIndex = 3;
            this.pnlSession.Tag = "ColorPanels";
            // 
            // btnRecordingSplit
            // 
            this.btnRecordingSplit.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.btnRecordingSplit.BackColor = System.Drawing.Color.FromArgb(0, 180, 0, 0);
            this.btnRecordingSplit.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnRecordingSplit.BackgroundImage")));
            this.btnRecordingSplit.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnRecordingSplit.CheckBox = false;
            this.btnRecordingSplit.ImageList = null;
            this.btnRecordingSplit.Location = new System.Drawing.Point(229, 17);
            this.btnRecordingSplit.Name = "btnRecordingSplit";
            this.btnRecordingSplit.Size = new System.Drawing.Size(60, 32);
            this.btnRecordingSplit.State = ralririx.src.GLOW_STATE.IDLE;
            this.btnRecordingSplit.TabIndex = 21;
            this.tipMain.SetToolTip(this.btnRecordingSplit, "Split current recording according to the split preselection");
            this.btnRecordingSplit.TransparancyChecked = 100;
            this.btnRecordingSplit.TransparancyEntered = 50;
            this.btnRecordingSplit.TransparancyIdle = 0;
            this.btnRecordingSplit.Click += new System.EventHandler(this.btnRecordingSplit_Click);
            // 
            // btnSessionExport
            // 
            this.btnSessionExport.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.btnSessionExport.BackColor = System.Drawing.Color.FromArgb(0, 150, 150, 150);
            this.btnSessionExport.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnSessionExport.BackgroundImage")));
            this.btnSessionExport.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnSessionExport.CheckBox = false;
            this.btnSessionExport.ImageList = null;
            this.btnSessionExport.Location = new System.Drawing.Point(295, 17);
            this.btnSessionExport.Name = "btnSessionExport";
            this.btnSessionExport.Size = new System.Drawing.Size(60, 32);
            this.btnSessionExport.State = ralririx.src.GLOW_STATE.IDLE;
            this.btnSessionExport.TabIndex = 22;
            this.tipMain.SetToolTip(this.btnSessionExport, "Export current session");
            this.btnSessionExport.TransparancyChecked = 100;
            this.btnSessionExport.TransparancyEntered = 50;
            this.btnSessionExport.TransparancyIdle = 0;
            this.btnSessionExport.Click += new System.EventHandler(this.btnSessionExport_Click);
            // 
            // pnlSessionInfo
            // 
            this.pnlSessionInfo.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.pnlSessionInfo.AutoScroll = true;
            this.pnlSessionInfo.BackColor = System.Drawing.Color.FromArgb(20, 20, 20);
            this.pnlSessionInfo.Controls.Add(this.btnDummy);
            this.pnlSessionInfo.Controls.Add(this.trvSessionInfo);
            this.pnlSessionInfo.Location = new System.Drawing.Point(10, 55);
            this.pnlSessionInfo.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.pnlSessionInfo.Name = "pnlSessionInfo";
            this.pnlSessionInfo.Size = new System.Drawing.Size(371, 183);
            this.pnlSessionInfo.TabIndex = 41;
            this.pnlSessionInfo.Tag = "ColorControls";
            // 
            // btnDummy
            // 
            this.btnDummy.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.btnDummy.BackColor = System.Drawing.Color.Transparent;
            this.btnDummy.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnDummy.BackgroundImage")));
            this.btnDummy.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btnDummy.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnDummy.ForeColor = System.Drawing.Color.White;
            this.btnDummy.Location = new System.Drawing.Point(285, 3);
            this.btnDummy.Name = "btnDummy";
            this.btnDummy.Size = new System.Drawing.Size(75, 30);
            this.btnDummy.TabIndex = 11;
            this.btnDummy.Tag = "";
            this.btnDummy.Text = "Dummy";
            this.btnDummy.TextImageRelation = System.Windows.Forms.TextImageRelation.TextBeforeImage;
            this.btnDummy.UseVisualStyleBackColor = false;
            this.btnDummy.Visible = false;
            // 
            // trvSessionInfo
            // 
            this.trvSessionInfo.BackColor = System.Drawing.Color.FromArgb(20, 20, 20);
            this.trvSessionInfo.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.trvSessionInfo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.trvSessionInfo.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.trvSessionInfo.Location = new System.Drawing.Point(0, 0);
            this.trvSessionInfo.Name = "trvSessionInfo";
            this.trvSessionInfo.Size = new System.Drawing.Size(371, 183);
            this.trvSessionInfo.TabIndex = 0;
            this.trvSessionInfo.Tag = "ColorPanels";
            // 
            // btnOrientationSession
            // 
            this.btnOrientationSession.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.btnOrientationSession.BackColor = System.Drawing.Color.FromArgb(0, 150, 150, 150);
            this.btnOrientationSession.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnOrientationSession.BackgroundImage")));
            this.btnOrientationSession.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btnOrientationSession.CheckBox = false;
            this.btnOrientationSession.ImageList = null;
            this.btnOrientationSession.Location = new System.Drawing.Point(361, 3);
            this.btnOrientationSession.Name = "btnOrientationSession";
            this.btnOrientationSession.Size = new System.Drawing.Size(20, 20);
            this.btnOrientationSession.State = ralririx.src.GLOW_STATE.IDLE;
            this.btnOrientationSession.TabIndex = 40;
            this.btnOrientationSession.TransparancyChecked = 100;
            this.btnOrientationSession.TransparancyEntered = 50;
            this.btnOrientationSession.TransparancyIdle = 0;
            this.btnOrientationSession.MouseClick += new System.Windows.Forms.MouseEventHandler(this.btnOrientationSession_MouseClick);
            // 
            // lblHeaderSession
            // 
            this.lblHeaderSession.BackColor = System.Drawing.Color.FromArgb(30, 30, 30);
            this.lblHeaderSession.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblHeaderSession.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblHeaderSession.ForeColor = System.Drawing.Color.White;
            this.lblHeaderSession.Image = ((System.Drawing.Image)(resources.GetObject("lblHeaderSession.Image")));
            this.lblHeaderSession.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
            this.lblHeaderSession.Location = new System.Drawing.Point(0, 0);
            this.lblHeaderSession.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblHeaderSession.Name = "lblHeaderSession";
            this.lblHeaderSession.Size = new System.Drawing.Size(394, 48);
            this.lblHeaderSession.TabIndex = 11;
            this.lblHeaderSession.Tag = "ColorPanels";
            this.lblHeaderSession.Text = "Session";
            this.lblHeaderSession.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // pnlMarkers
            // 
            this.pnlMarkers.BackColor = System.Drawing.Color.FromArgb(30, 30, 30);
            this.pnlMarkers.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pnlMarkers.Controls.Add(this.btnOrientationMain);
            this.pnlMarkers.Controls.Add(this.btnTimeLineZoomAll);
            this.pnlMarkers.Controls.Add(this.btnTimeSplitCount);
            this.pnlMarkers.Controls.Add(this.btnTimeSplitInterval);
            this.pnlMarkers.Controls.Add(this.btnTimeSplitMarkers);
            this.pnlMarkers.Controls.Add(this.btnTimeLineZoomOut);
            this.pnlMarkers.Controls.Add(this.btnTimeLineZoomIn);
            this.pnlMarkers.Controls.Add(this.btnTimeLineSelection);
            this.pnlMarkers.Controls.Add(this.btnTimeLineOffset);
            this.pnlMarkers.Controls.Add(this.pnlTimeLine);
            this.pnlMarkers.Controls.Add(this.lblHeaderMarkers);
            this.pnlMarkers.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlMarkers.ForeColor = System.Drawing.Color.Black;
            this.pnlMarkers.Location = new System.Drawing.Point(0, 0);
            this.pnlMarkers.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.pnlMarkers.Name = "pnlMarkers";
            this.pnlMarkers.Size = new System.Drawing.Size(932, 168);
            this.pnlMarkers.TabIndex = 4;
            this.pnlMarkers.Tag = "ColorPanels";
            // 
            // btnOrientationMain
            // 
            this.btnOrientationMain.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.btnOrientationMain.BackColor = System.Drawing.Color.FromArgb(0, 150, 150, 150);
            this.btnOrientationMain.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnOrientationMain.BackgroundImage")));
            this.btnOrientationMain.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btnOrientationMain.CheckBox = false;
            this.btnOrientationMain.ImageList = null;
            this.btnOrientationMain.Location = new System.Drawing.Point(899, 6);
            this.btnOrientationMain.Name = "btnOrientationMain";
            this.btnOrientationMain.Size = new System.Drawing.Size(20, 20);
            this.btnOrientationMain.State = ralririx.src.GLOW_STATE.IDLE;
            this.btnOrientationMain.TabIndex = 39;
            this.btnOrientationMain.TransparancyChecked = 100;
            this.btnOrientationMain.TransparancyEntered = 50;
            this.btnOrientationMain.TransparancyIdle = 0;
            this.btnOrientationMain.MouseClick += new System.Windows.Forms.MouseEventHandler(this.btnOrientationMain_MouseClick);
            // 
            // btnTimeLineZoomAll
            // 
            this.btnTimeLineZoomAll.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.btnTimeLineZoomAll.BackColor = System.Drawing.Color.FromArgb(0, 0, 150, 255);
            this.btnTimeLineZoomAll.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnTimeLineZoomAll.BackgroundImage")));
            this.btnTimeLineZoomAll.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnTimeLineZoomAll.CheckBox = false;
            this.btnTimeLineZoomAll.ImageList = null;
            this.btnTimeLineZoomAll.Location = new System.Drawing.Point(706, 16);
            this.btnTimeLineZoomAll.Name = "btnTimeLineZoomAll";
            this.btnTimeLineZoomAll.Size = new System.Drawing.Size(37, 30);
            this.btnTimeLineZoomAll.State = ralririx.src.GLOW_STATE.IDLE;
            this.btnTimeLineZoomAll.TabIndex = 35;
            this.tipMain.SetToolTip(this.btnTimeLineZoomAll, "Zoom all");
            this.btnTimeLineZoomAll.TransparancyChecked = 100;
            this.btnTimeLineZoomAll.TransparancyEntered = 50;
            this.btnTimeLineZoomAll.TransparancyIdle = 0;
            this.btnTimeLineZoomAll.MouseDown += new System.Windows.Forms.MouseEventHandler(this.btnTimeLineZoomAll_MouseDown);
            // 
            // btnTimeSplitCount
            // 
            this.btnTimeSplitCount.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.btnTimeSplitCount.BackColor = System.Drawing.Color.FromArgb(0, 180, 0, 0);
            this.btnTimeSplitCount.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnTimeSplitCount.BackgroundImage")));
            this.btnTimeSplitCount.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnTimeSplitCount.CheckBox = false;
            this.btnTimeSplitCount.ImageList = null;
            this.btnTimeSplitCount.Location = new System.Drawing.Point(857, 16);
            this.btnTimeSplitCount.Name = "btnTimeSplitCount";
            this.btnTimeSplitCount.Size = new System.Drawing.Size(37, 30);
            this.btnTimeSplitCount.State = ralririx.src.GLOW_STATE.IDLE;
            this.btnTimeSplitCount.TabIndex = 37;
            this.tipMain.SetToolTip(this.btnTimeSplitCount, "Prepare split by number of splits");
            this.btnTimeSplitCount.TransparancyChecked = 100;
            this.btnTimeSplitCount.TransparancyEntered = 50;
            this.btnTimeSplitCount.TransparancyIdle = 0;
            this.btnTimeSplitCount.Click += new System.EventHandler(this.btnTimeSplitCount_Click);
            // 
            // btnTimeSplitInterval
            // 
            this.btnTimeSplitInterval.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.btnTimeSplitInterval.BackColor = System.Drawing.Color.FromArgb(0, 180, 0, 0);
            this.btnTimeSplitInterval.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnTimeSplitInterval.BackgroundImage")));
            this.btnTimeSplitInterval.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnTimeSplitInterval.CheckBox = false;
            this.btnTimeSplitInterval.ImageList = null;
            this.btnTimeSplitInterval.Location = new System.Drawing.Point(814, 16);
            this.btnTimeSplitInterval.Name = "btnTimeSplitInterval";
            this.btnTimeSplitInterval.Size = new System.Drawing.Size(37, 30);
            this.btnTimeSplitInterval.State = ralririx.src.GLOW_STATE.IDLE;
            this.btnTimeSplitInterval.TabIndex = 36;
            this.tipMain.SetToolTip(this.btnTimeSplitInterval, "Prepare split by time interval");
            this.btnTimeSplitInterval.TransparancyChecked = 100;
            this.btnTimeSplitInterval.TransparancyEntered = 50;
            this.btnTimeSplitInterval.TransparancyIdle = 0;
            this.btnTimeSplitInterval.Click += new System.EventHandler(this.btnTimeSplitInterval_Click);
            // 
            // btnTimeSplitMarkers
            // 
            this.btnTimeSplitMarkers.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.btnTimeSplitMarkers.BackColor = System.Drawing.Color.FromArgb(0, 180, 0, 0);
            this.btnTimeSplitMarkers.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnTimeSplitMarkers.BackgroundImage")));
            this.btnTimeSplitMarkers.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnTimeSplitMarkers.CheckBox = false;
            this.btnTimeSplitMarkers.ImageList = null;
            this.btnTimeSplitMarkers.Location = new System.Drawing.Point(771, 16);
            this.btnTimeSplitMarkers.Name = "btnTimeSplitMarkers";
            this.btnTimeSplitMarkers.Size = new System.Drawing.Size(37, 30);
            this.btnTimeSplitMarkers.State = ralririx.src.GLOW_STATE.IDLE;
            this.btnTimeSplitMarkers.TabIndex = 35;
            this.tipMain.SetToolTip(this.btnTimeSplitMarkers, "Prepare split by markers");
            this.btnTimeSplitMarkers.TransparancyChecked = 100;
            this.btnTimeSplitMarkers.TransparancyEntered = 50;
            this.btnTimeSplitMarkers.TransparancyIdle = 0;
            this.btnTimeSplitMarkers.Click += new System.EventHandler(this.btnTimeSplitMarkers_Click);
            // 
            // btnTimeLineZoomOut
            // 
            this.btnTimeLineZoomOut.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.btnTimeLineZoomOut.BackColor = System.Drawing.Color.FromArgb(0, 0, 150, 255);
            this.btnTimeLineZoomOut.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnTimeLineZoomOut.BackgroundImage")));
            this.btnTimeLineZoomOut.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnTimeLineZoomOut.CheckBox = false;
            this.btnTimeLineZoomOut.ImageList = null;
            this.btnTimeLineZoomOut.Location = new System.Drawing.Point(663, 16);
            this.btnTimeLineZoomOut.Name = "btnTimeLineZoomOut";
            this.btnTimeLineZoomOut.Size = new System.Drawing.Size(37, 30);
            this.btnTimeLineZoomOut.State = ralririx.src.GLOW_STATE.IDLE;
            this.btnTimeLineZoomOut.TabIndex = 34;
            this.tipMain.SetToolTip(this.btnTimeLineZoomOut, "Zoom out");
            this.btnTimeLineZoomOut.TransparancyChecked = 100;
            this.btnTimeLineZoomOut.TransparancyEntered = 50;
            this.btnTimeLineZoomOut.TransparancyIdle = 0;
            this.btnTimeLineZoomOut.MouseDown += new System.Windows.Forms.MouseEventHandler(this.btnTimeLineZoomOut_MouseDown);
            // 
            // btnTimeLineZoomIn
            // 
            this.btnTimeLineZoomIn.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.btnTimeLineZoomIn.BackColor = System.Drawing.Color.FromArgb(0, 0, 150, 255);
            this.btnTimeLineZoomIn.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnTimeLineZoomIn.BackgroundImage")));
            this.btnTimeLineZoomIn.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnTimeLineZoomIn.CheckBox = false;
            this.btnTimeLineZoomIn.ImageList = null;
            this.btnTimeLineZoomIn.Location = new System.Drawing.Point(620, 16);
            this.btnTimeLineZoomIn.Name = "btnTimeLineZoomIn";
            this.btnTimeLineZoomIn.Size = new System.Drawing.Size(37, 30);
            this.btnTimeLineZoomIn.State = ralririx.src.GLOW_STATE.IDLE;
            this.btnTimeLineZoomIn.TabIndex = 33;
            this.tipMain.SetToolTip(this.btnTimeLineZoomIn, "Zoom in");
            this.btnTimeLineZoomIn.TransparancyChecked = 100;
            this.btnTimeLineZoomIn.TransparancyEntered = 50;
            this.btnTimeLineZoomIn.TransparancyIdle = 0;
            this.btnTimeLineZoomIn.MouseDown += new System.Windows.Forms.MouseEventHandler(this.btnTimeLineZoomIn_MouseDown);
            // 
            // btnTimeLineSelection
            // 
            this.btnTimeLineSelection.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.btnTimeLineSelection.BackColor = System.Drawing.Color.FromArgb(0, 0, 180, 0);
            this.btnTimeLineSelection.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnTimeLineSelection.BackgroundImage")));
            this.btnTimeLineSelection.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnTimeLineSelection.CheckBox = false;
            this.btnTimeLineSelection.ImageList = null;
            this.btnTimeLineSelection.Location = new System.Drawing.Point(557, 16);
            this.btnTimeLineSelection.Name = "btnTimeLineSelection";
            this.btnTimeLineSelection.Size = new System.Drawing.Size(37, 30);
            this.btnTimeLineSelection.State = ralririx.src.GLOW_STATE.IDLE;
            this.btnTimeLineSelection.TabIndex = 32;
            this.tipMain.SetToolTip(this.btnTimeLineSelection, "Clicking the left mouse button sets the left boundary, clicking the right mouse button sets the right boundary.");
            this.btnTimeLineSelection.TransparancyChecked = 100;
            this.btnTimeLineSelection.TransparancyEntered = 50;
            this.btnTimeLineSelection.TransparancyIdle = 0;
            this.btnTimeLineSelection.Click += new System.EventHandler(this.btnTimeLineSelection_Click);
            // 
            // btnTimeLineOffset
            // 
            this.btnTimeLineOffset.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.btnTimeLineOffset.BackColor = System.Drawing.Color.FromArgb(0, 0, 180, 0);
            this.btnTimeLineOffset.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnTimeLineOffset.BackgroundImage")));
            this.btnTimeLineOffset.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnTimeLineOffset.CheckBox = false;
            this.btnTimeLineOffset.ImageList = null;
            this.btnTimeLineOffset.Location = new System.Drawing.Point(514, 16);
            this.btnTimeLineOffset.Name = "btnTimeLineOffset";
            this.btnTimeLineOffset.Size = new System.Drawing.Size(37, 30);
            this.btnTimeLineOffset.State = ralririx.src.GLOW_STATE.IDLE;
            this.btnTimeLineOffset.TabIndex = 31;
            this.tipMain.SetToolTip(this.btnTimeLineOffset, "Clicking the left mouse button sets the offset.");
            this.btnTimeLineOffset.TransparancyChecked = 100;
            this.btnTimeLineOffset.TransparancyEntered = 50;
            this.btnTimeLineOffset.TransparancyIdle = 0;
            this.btnTimeLineOffset.Click += new System.EventHandler(this.btnTimeLineOffset_Click);
            // 
            // pnlTimeLine
            // 
            this.pnlTimeLine.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.pnlTimeLine.BackColor = System.Drawing.Color.FromArgb(20, 20, 20);
            this.pnlTimeLine.Location = new System.Drawing.Point(10, 55);
            this.pnlTimeLine.MinimumSize = new System.Drawing.Size(1, 1);
            this.pnlTimeLine.Name = "pnlTimeLine";
            this.pnlTimeLine.Size = new System.Drawing.Size(909, 107);
            this.pnlTimeLine.TabIndex = 29;
            this.pnlTimeLine.Tag = "ColorControls";
            // 
            // lblHeaderMarkers
            // 
            this.lblHeaderMarkers.BackColor = System.Drawing.Color.FromArgb(30, 30, 30);
            this.lblHeaderMarkers.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblHeaderMarkers.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblHeaderMarkers.ForeColor = System.Drawing.Color.White;
            this.lblHeaderMarkers.Image = ((System.Drawing.Image)(resources.GetObject("lblHeaderMarkers.Image")));
            this.lblHeaderMarkers.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
            this.lblHeaderMarkers.Location = new System.Drawing.Point(0, 0);
            this.lblHeaderMarkers.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblHeaderMarkers.Name = "lblHeaderMarkers";
            this.lblHeaderMarkers.Size = new System.Drawing.Size(932, 48);
            this.lblHeaderMarkers.TabIndex = 14;
            this.lblHeaderMarkers.Tag = "ColorPanels";
            this.lblHeaderMarkers.Text = "Markers";
            this.lblHeaderMarkers.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // pnlPedal
            // 
            this.pnlPedal.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.pnlPedal.BackColor = System.Drawing.Color.Transparent;
            this.pnlPedal.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pnlPedal.BackgroundImage")));
            this.pnlPedal.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pnlPedal.Controls.Add(this.pnlPedal3);
            this.pnlPedal.Controls.Add(this.pnlPedal2);
            this.pnlPedal.Controls.Add(this.pnlPedal1);
            this.pnlPedal.Location = new System.Drawing.Point(852, 59);
            this.pnlPedal.Name = "pnlPedal";
            this.pnlPedal.Size = new System.Drawing.Size(53, 40);
            this.pnlPedal.TabIndex = 23;
            // 
            // pnlPedal3
            // 
            this.pnlPedal3.BackColor = System.Drawing.Color.FromArgb(0, 192, 0);
            this.pnlPedal3.Location = new System.Drawing.Point(46, 18);
            this.pnlPedal3.Name = "pnlPedal3";
            this.pnlPedal3.Size = new System.Drawing.Size(5, 20);
            this.pnlPedal3.TabIndex = 2;
            this.pnlPedal3.Visible = false;
            // 
            // pnlPedal2
            // 
            this.pnlPedal2.BackColor = System.Drawing.Color.FromArgb(0, 192, 0);
            this.pnlPedal2.Location = new System.Drawing.Point(11, 31);
            this.pnlPedal2.Name = "pnlPedal2";
            this.pnlPedal2.Size = new System.Drawing.Size(32, 5);
            this.pnlPedal2.TabIndex = 1;
            this.pnlPedal2.Visible = false;
            // 
            // pnlPedal1
            // 
            this.pnlPedal1.BackColor = System.Drawing.Color.FromArgb(0, 192, 0);
            this.pnlPedal1.Location = new System.Drawing.Point(3, 18);
            this.pnlPedal1.Name = "pnlPedal1";
            this.pnlPedal1.Size = new System.Drawing.Size(5, 20);
            this.pnlPedal1.TabIndex = 0;
            this.pnlPedal1.Visible = false;
            // 
            // cboTrackSelection
            // 
            this.cboTrackSelection.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.cboTrackSelection.BackColor = System.Drawing.Color.Black;
            this.cboTrackSelection.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboTrackSelection.ForeColor = System.Drawing.Color.White;
            this.cboTrackSelection.FormattingEnabled = true;
            this.cboTrackSelection.Location = new System.Drawing.Point(10, 78);
            this.cboTrackSelection.Name = "cboTrackSelection";
            this.cboTrackSelection.Size = new System.Drawing.Size(98, 21);
            this.cboTrackSelection.TabIndex = 7;
            this.cboTrackSelection.Tag = "ColorControls";
            this.tipMain.SetToolTip(this.cboTrackSelection, "Change the current recording");
            this.cboTrackSelection.SelectedIndexChanged += new System.EventHandler(this.cboTrackSelection_SelectedIndexChanged);
            // 
            // lblRecording
            // 
            this.lblRecording.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.lblRecording.BackColor = System.Drawing.Color.Transparent;
            this.lblRecording.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.lblRecording.ForeColor = System.Drawing.Color.White;
            this.lblRecording.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblRecording.Location = new System.Drawing.Point(10, 52);
            this.lblRecording.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblRecording.Name = "lblRecording";
            this.lblRecording.Size = new System.Drawing.Size(98, 20);
            this.lblRecording.TabIndex = 8;
            this.lblRecording.Tag = "";
            this.lblRecording.Text = "Recording";
            this.lblRecording.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // mnuMain
            // 
            this.mnuMain.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("mnuMain.BackgroundImage")));
            this.mnuMain.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.mnuMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem1,
            this.markerToolStripMenuItem,
            this.setupToolStripMenuItem,
            this.helpToolStripMenuItem1});
            this.mnuMain.Location = new System.Drawing.Point(0, 0);
            this.mnuMain.Name = "mnuMain";
            this.mnuMain.Size = new System.Drawing.Size(932, 24);
            this.mnuMain.TabIndex = 1;
            this.mnuMain.Tag = "ColorForms";
            // 
            // fileToolStripMenuItem1
            // 
            this.fileToolStripMenuItem1.BackColor = System.Drawing.Color.Transparent;
            this.fileToolStripMenuItem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.newToolStripMenuItem,
            this.openFromFileToolStripMenuItem,
            this.toolStripMenuItem3,
            this.closeToolStripMenuItem,
            this.toolStripMenuItem1,
            this.saveSessionToolStripMenuItem,
            this.saveSessionAsToolStripMenuItem,
            this.toolStripMenuItem2,
            this.exitToolStripMenuItem});
            this.fileToolStripMenuItem1.ForeColor = System.Drawing.Color.White;
            this.fileToolStripMenuItem1.Name = "fileToolStripMenuItem1";
            this.fileToolStripMenuItem1.ShortcutKeyDisplayString = "";
            this.fileToolStripMenuItem1.ShowShortcutKeys = false;
            this.fileToolStripMenuItem1.Size = new System.Drawing.Size(40, 20);
            this.fileToolStripMenuItem1.Text = "File ";
            // 
            // newToolStripMenuItem
            // 
            this.newToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fromAudioFileToolStripMenuItem});
            this.newToolStripMenuItem.Name = "newToolStripMenuItem";
            this.newToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
            this.newToolStripMenuItem.Text = "New session";
            // 
            // fromAudioFileToolStripMenuItem
            // 
            this.fromAudioFileToolStripMenuItem.Name = "fromAudioFileToolStripMenuItem";
            this.fromAudioFileToolStripMenuItem.Size = new System.Drawing.Size(166, 22);
            this.fromAudioFileToolStripMenuItem.Text = "From audio file ...";
            this.fromAudioFileToolStripMenuItem.Click += new System.EventHandler(this.fromAudioFileToolStripMenuItem_Click);
            // 
            // openFromFileToolStripMenuItem
            // 
            this.openFromFileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fromSessionFileToolStripMenuItem,
            this.fromSessionOverviewToolStripMenuItem});
            this.openFromFileToolStripMenuItem.Name = "openFromFileToolStripMenuItem";
            this.openFromFileToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
            this.openFromFileToolStripMenuItem.Text = "Open session";
            // 
            // fromSessionFileToolStripMenuItem
            // 
            this.fromSessionFileToolStripMenuItem.Name = "fromSessionFileToolStripMenuItem";
            this.fromSessionFileToolStripMenuItem.Size = new System.Drawing.Size(205, 22);
            this.fromSessionFileToolStripMenuItem.Text = "From session file ...";
            this.fromSessionFileToolStripMenuItem.Click += new System.EventHandler(this.openFileToolStripMenuItem_Click);
            // 
            // fromSessionOverviewToolStripMenuItem
            // 
            this.fromSessionOverviewToolStripMenuItem.Name = "fromSessionOverviewToolStripMenuItem";
            this.fromSessionOverviewToolStripMenuItem.Size = new System.Drawing.Size(205, 22);
            this.fromSessionOverviewToolStripMenuItem.Text = "From session overview ...";
            this.fromSessionOverviewToolStripMenuItem.Click += new System.EventHandler(this.openFileToolStripMenuItem_Click);
            // 
            // toolStripMenuItem3
            // 
            this.toolStripMenuItem3.Name = "toolStripMenuItem3";
            this.toolStripMenuItem3.Size = new System.Drawing.Size(164, 6);
            // 
            // closeToolStripMenuItem
            // 
            this.closeToolStripMenuItem.Name = "closeToolStripMenuItem";
            this.closeToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
            this.closeToolStripMenuItem.Text = "Close session";
            this.closeToolStripMenuItem.Click += new System.EventHandler(this.closeToolStripMenuItem_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(164, 6);
            // 
            // saveSessionToolStripMenuItem
            // 
            this.saveSessionToolStripMenuItem.Name = "saveSessionToolStripMenuItem";
            this.saveSessionToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
            this.saveSessionToolStripMenuItem.Text = "Save session";
            this.saveSessionToolStripMenuItem.Click += new System.EventHandler(this.saveSessionToolStripMenuItem_Click);
            // 
            // saveSessionAsToolStripMenuItem
            // 
            this.saveSessionAsToolStripMenuItem.Name = "saveSessionAsToolStripMenuItem";
            this.saveSessionAsToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
            this.saveSessionAsToolStripMenuItem.Text = "Save session As ...";
            this.saveSessionAsToolStripMenuItem.Click += new System.EventHandler(this.saveSessionAsToolStripMenuItem_Click);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.Size = new System.Drawing.Size(164, 6);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
            this.exitToolStripMenuItem.Text = "Exit";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // markerToolStripMenuItem
            // 
            this.markerToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addToolStripMenuItem,
            this.substractTimestampSecondsToolStripMenuItem,
            this.toolStripMenuItem9,
            this.markerFilteringToolStripMenuItem,
            this.timelineAppearanceToolStripMenuItem});
            this.markerToolStripMenuItem.Enabled = false;
            this.markerToolStripMenuItem.ForeColor = System.Drawing.Color.White;
            this.markerToolStripMenuItem.Name = "markerToolStripMenuItem";
            this.markerToolStripMenuItem.Size = new System.Drawing.Size(61, 20);
            this.markerToolStripMenuItem.Text = "Markers";
            // 
            // addToolStripMenuItem
            // 
            this.addToolStripMenuItem.Name = "addToolStripMenuItem";
            this.addToolStripMenuItem.Size = new System.Drawing.Size(241, 22);
            this.addToolStripMenuItem.Text = "Add [SPACE]";
            this.addToolStripMenuItem.Click += new System.EventHandler(this.addToolStripMenuItem_Click);
            // 
            // substractTimestampSecondsToolStripMenuItem
            // 
            this.substractTimestampSecondsToolStripMenuItem.Name = "substractTimestampSecondsToolStripMenuItem";
            this.substractTimestampSecondsToolStripMenuItem.Size = new System.Drawing.Size(241, 22);
            this.substractTimestampSecondsToolStripMenuItem.Text = "Substract timestamp seconds ...";
            this.substractTimestampSecondsToolStripMenuItem.Click += new System.EventHandler(this.substractTimestampSecondsToolStripMenuItem_Click);
            // 
            // toolStripMenuItem9
            // 
            this.toolStripMenuItem9.Name = "toolStripMenuItem9";
            this.toolStripMenuItem9.Size = new System.Drawing.Size(238, 6);
            // 
            // markerFilteringToolStripMenuItem
            // 
            this.markerFilteringToolStripMenuItem.Name = "markerFilteringToolStripMenuItem";
            this.markerFilteringToolStripMenuItem.Size = new System.Drawing.Size(241, 22);
            this.markerFilteringToolStripMenuItem.Text = "Marker filtering ...";
            this.markerFilteringToolStripMenuItem.Click += new System.EventHandler(this.markersFilteringToolStripMenuItem_Click);
            // 
            // timelineAppearanceToolStripMenuItem
            // 
            this.timelineAppearanceToolStripMenuItem.Name = "timelineAppearanceToolStripMenuItem";
            this.timelineAppearanceToolStripMenuItem.Size = new System.Drawing.Size(241, 22);
            this.timelineAppearanceToolStripMenuItem.Text = "Timeline appearance ...";
            this.timelineAppearanceToolStripMenuItem.Click += new System.EventHandler(this.timelineAppearanceToolStripMenuItem_Click);
            // 
            // setupToolStripMenuItem
            // 
            this.setupToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.interfaceToolStripMenuItem,
            this.toolStripMenuItem4,
            this.audioToolStripMenuItem,
            this.optionsToolStripMenuItem,
            this.toolStripMenuItem5,
            this.shortcutKeysToolStripMenuItem,
            this.pedalToolStripMenuItem,
            this.toolStripSeparator1,
            this.browseLicenseToolStripMenuItem});
            this.setupToolStripMenuItem.ForeColor = System.Drawing.Color.White;
            this.setupToolStripMenuItem.Name = "setupToolStripMenuItem";
            this.setupToolStripMenuItem.Size = new System.Drawing.Size(49, 20);
            this.setupToolStripMenuItem.Text = "Setup";
            // 
            // interfaceToolStripMenuItem
            // 
            this.interfaceToolStripMenuItem.Name = "interfaceToolStripMenuItem";
            this.interfaceToolStripMenuItem.Size = new System.Drawing.Size(163, 22);
            this.interfaceToolStripMenuItem.Text = "Interface ...";
            this.interfaceToolStripMenuItem.Click += new System.EventHandler(this.interfaceToolStripMenuItem_Click);
            // 
            // toolStripMenuItem4
            // 
            this.toolStripMenuItem4.Name = "toolStripMenuItem4";
            this.toolStripMenuItem4.Size = new System.Drawing.Size(160, 6);
            // 
            // audioToolStripMenuItem
            // 
            this.audioToolStripMenuItem.Name = "audioToolStripMenuItem";
            this.audioToolStripMenuItem.Size = new System.Drawing.Size(163, 22);
            this.audioToolStripMenuItem.Text = "Audio ...";
            this.audioToolStripMenuItem.Click += new System.EventHandler(this.audioToolStripMenuItem_Click);
            // 
            // optionsToolStripMenuItem
            // 
            this.optionsToolStripMenuItem.Name = "optionsToolStripMenuItem";
            this.optionsToolStripMenuItem.Size = new System.Drawing.Size(163, 22);
            this.optionsToolStripMenuItem.Text = "Options ...";
            this.optionsToolStripMenuItem.Click += new System.EventHandler(this.optionsToolStripMenuItem_Click);
            // 
            // toolStripMenuItem5
            // 
            this.toolStripMenuItem5.Name = "toolStripMenuItem5";
            this.toolStripMenuItem5.Size = new System.Drawing.Size(160, 6);
            // 
            // shortcutKeysToolStripMenuItem
            // 
            this.shortcutKeysToolStripMenuItem.Name = "shortcutKeysToolStripMenuItem";
            this.shortcutKeysToolStripMenuItem.Size = new System.Drawing.Size(163, 22);
            this.shortcutKeysToolStripMenuItem.Text = "Shortcut keys ...";
            this.shortcutKeysToolStripMenuItem.Click += new System.EventHandler(this.shortcutKeysToolStripMenuItem_Click);
            // 
            // pedalToolStripMenuItem
            // 
            this.pedalToolStripMenuItem.Name = "pedalToolStripMenuItem";
            this.pedalToolStripMenuItem.Size = new System.Drawing.Size(163, 22);
            this.pedalToolStripMenuItem.Text = "Pedal ...";
            this.pedalToolStripMenuItem.Click += new System.EventHandler(this.pedalToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(160, 6);
            this.toolStripSeparator1.Visible = false;
            // 
            // browseLicenseToolStripMenuItem
            // 
            this.browseLicenseToolStripMenuItem.Name = "browseLicenseToolStripMenuItem";
            this.browseLicenseToolStripMenuItem.Size = new System.Drawing.Size(163, 22);
            this.browseLicenseToolStripMenuItem.Text = "Browse license ...";
            this.browseLicenseToolStripMenuItem.Visible = false;
            this.browseLicenseToolStripMenuItem.Click += new System.EventHandler(this.browseLicenseToolStripMenuItem_Click);
            // 
            // helpToolStripMenuItem1
            // 
            this.helpToolStripMenuItem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.licenseToolStripMenuItem,
            this.aboutToolStripMenuItem1});
            this.helpToolStripMenuItem1.ForeColor = System.Drawing.Color.White;
            this.helpToolStripMenuItem1.Name = "helpToolStripMenuItem1";
            this.helpToolStripMenuItem1.Size = new System.Drawing.Size(44, 20);
            this.helpToolStripMenuItem1.Text = "Help";
            // 
            // licenseToolStripMenuItem
            // 
            this.licenseToolStripMenuItem.Name = "licenseToolStripMenuItem";
            this.licenseToolStripMenuItem.Size = new System.Drawing.Size(125, 22);
            this.licenseToolStripMenuItem.Text = "License ...";
            this.licenseToolStripMenuItem.Click += new System.EventHandler(this.licenseToolStripMenuItem_Click);
            // 
            // aboutToolStripMenuItem1
            // 
            this.aboutToolStripMenuItem1.Name = "aboutToolStripMenuItem1";
            this.aboutToolStripMenuItem1.Size = new System.Drawing.Size(125, 22);
            this.aboutToolStripMenuItem1.Text = "About ...";
            this.aboutToolStripMenuItem1.Click += new System.EventHandler(this.aboutToolStripMenuItem1_Click);
            // 
            // openSessionToolStripMenuItem
            // 
            this.openSessionToolStripMenuItem.Name = "openSessionToolStripMenuItem";
            this.openSessionToolStripMenuItem.Size = new System.Drawing.Size(153, 22);
            this.openSessionToolStripMenuItem.Text = "Open session ...";
            // 
            // viewToolStripMenuItem
            // 
            this.viewToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.absoluteToolStripMenuItem,
            this.relativeToolStripMenuItem});
            this.viewToolStripMenuItem.Name = "viewToolStripMenuItem";
            this.viewToolStripMenuItem.Size = new System.Drawing.Size(41, 20);
            this.viewToolStripMenuItem.Text = "View";
            // 
            // absoluteToolStripMenuItem
            // 
            this.absoluteToolStripMenuItem.Name = "absoluteToolStripMenuItem";
            this.absoluteToolStripMenuItem.Size = new System.Drawing.Size(121, 22);
            this.absoluteToolStripMenuItem.Text = "Absolute";
            // 
            // relativeToolStripMenuItem
            // 
            this.relativeToolStripMenuItem.Name = "relativeToolStripMenuItem";
            this.relativeToolStripMenuItem.Size = new System.Drawing.Size(121, 22);
            this.relativeToolStripMenuItem.Text = "Relative";
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.aboutToolStripMenuItem});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new System.Drawing.Size(40, 20);
            this.helpToolStripMenuItem.Text = "Help";
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Size = new System.Drawing.Size(107, 22);
            this.aboutToolStripMenuItem.Text = "About";
            // 
            // btnPlayStart
            // 
            this.btnPlayStart.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnPlayStart.BackColor = System.Drawing.Color.FromArgb(0, 0, 180, 0);
            this.btnPlayStart.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnPlayStart.BackgroundImage")));
            this.btnPlayStart.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnPlayStart.CheckBox = false;
            this.btnPlayStart.Cursor = System.Windows.Forms.Cursors.Default;
            this.btnPlayStart.ImageList = null;
            this.btnPlayStart.Location = new System.Drawing.Point(323, 32);
            this.btnPlayStart.Name = "btnPlayStart";
            this.btnPlayStart.Size = new System.Drawing.Size(50, 40);
            this.btnPlayStart.State = ralririx.src.GLOW_STATE.IDLE;
            this.btnPlayStart.TabIndex = 12;
            this.tipMain.SetToolTip(this.btnPlayStart, "Start playing");
            this.btnPlayStart.TransparancyChecked = 100;
            this.btnPlayStart.TransparancyEntered = 50;
            this.btnPlayStart.TransparancyIdle = 0;
            this.btnPlayStart.Click += new System.EventHandler(this.btnPlayStart_Click);
            // 
            // btnPlayFBCK
            // 
            this.btnPlayFBCK.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnPlayFBCK.BackColor = System.Drawing.Color.FromArgb(0, 150, 150, 150);
            this.btnPlayFBCK.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnPlayFBCK.BackgroundImage")));
            this.btnPlayFBCK.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnPlayFBCK.CheckBox = false;
            this.btnPlayFBCK.Cursor = System.Windows.Forms.Cursors.Default;
            this.btnPlayFBCK.ImageList = null;
            this.btnPlayFBCK.Location = new System.Drawing.Point(323, 78);
            this.btnPlayFBCK.Name = "btnPlayFBCK";
            this.btnPlayFBCK.Size = new System.Drawing.Size(50, 40);
            this.btnPlayFBCK.State = ralririx.src.GLOW_STATE.IDLE;
            this.btnPlayFBCK.TabIndex = 18;
            this.tipMain.SetToolTip(this.btnPlayFBCK, "Fast backwards");
            this.btnPlayFBCK.TransparancyChecked = 100;
            this.btnPlayFBCK.TransparancyEntered = 50;
            this.btnPlayFBCK.TransparancyIdle = 0;
            this.btnPlayFBCK.Click += new System.EventHandler(this.btnPlayFBCK_Click);
            // 
            // btnPlayPause
            // 
            this.btnPlayPause.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnPlayPause.BackColor = System.Drawing.Color.FromArgb(0, 255, 128, 0);
            this.btnPlayPause.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnPlayPause.BackgroundImage")));
            this.btnPlayPause.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnPlayPause.CheckBox = false;
            this.btnPlayPause.Cursor = System.Windows.Forms.Cursors.Default;
            this.btnPlayPause.ImageList = null;
            this.btnPlayPause.Location = new System.Drawing.Point(389, 32);
            this.btnPlayPause.Name = "btnPlayPause";
            this.btnPlayPause.Size = new System.Drawing.Size(50, 40);
            this.btnPlayPause.State = ralririx.src.GLOW_STATE.IDLE;
            this.btnPlayPause.TabIndex = 13;
            this.btnPlayPause.Tag = "";
            this.tipMain.SetToolTip(this.btnPlayPause, "Pause playing");
            this.btnPlayPause.TransparancyChecked = 100;
            this.btnPlayPause.TransparancyEntered = 50;
            this.btnPlayPause.TransparancyIdle = 0;
            this.btnPlayPause.Click += new System.EventHandler(this.btnPlayPause_Click);
            // 
            // btnPlayFFWD
            // 
            this.btnPlayFFWD.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnPlayFFWD.BackColor = System.Drawing.Color.FromArgb(0, 150, 150, 150);
            this.btnPlayFFWD.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnPlayFFWD.BackgroundImage")));
            this.btnPlayFFWD.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnPlayFFWD.CheckBox = false;
            this.btnPlayFFWD.Cursor = System.Windows.Forms.Cursors.Default;
            this.btnPlayFFWD.ImageList = null;
            this.btnPlayFFWD.Location = new System.Drawing.Point(389, 78);
            this.btnPlayFFWD.Name = "btnPlayFFWD";
            this.btnPlayFFWD.Size = new System.Drawing.Size(50, 40);
            this.btnPlayFFWD.State = ralririx.src.GLOW_STATE.IDLE;
            this.btnPlayFFWD.TabIndex = 16;
            this.tipMain.SetToolTip(this.btnPlayFFWD, "Fast forwards");
            this.btnPlayFFWD.TransparancyChecked = 100;
            this.btnPlayFFWD.TransparancyEntered = 50;
            this.btnPlayFFWD.TransparancyIdle = 0;
            this.btnPlayFFWD.MouseDown += new System.Windows.Forms.MouseEventHandler(this.btnPlayFFWD_MouseDown);
            this.btnPlayFFWD.MouseUp += new System.Windows.Forms.MouseEventHandler(this.btnPlayFFWD_MouseUp);
            // 
            // btnPlayStop
            // 
            this.btnPlayStop.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnPlayStop.BackColor = System.Drawing.Color.FromArgb(0, 0, 100, 255);
            this.btnPlayStop.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnPlayStop.BackgroundImage")));
            this.btnPlayStop.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnPlayStop.CheckBox = false;
            this.btnPlayStop.Cursor = System.Windows.Forms.Cursors.Default;
            this.btnPlayStop.ImageList = null;
            this.btnPlayStop.Location = new System.Drawing.Point(259, 32);
            this.btnPlayStop.Name = "btnPlayStop";
            this.btnPlayStop.Size = new System.Drawing.Size(50, 40);
            this.btnPlayStop.State = ralririx.src.GLOW_STATE.IDLE;
            this.btnPlayStop.TabIndex = 14;
            this.btnPlayStop.Tag = "";
            this.tipMain.SetToolTip(this.btnPlayStop, "Stop playing");
            this.btnPlayStop.TransparancyChecked = 100;
            this.btnPlayStop.TransparancyEntered = 50;
            this.btnPlayStop.TransparancyIdle = 0;
            this.btnPlayStop.Click += new System.EventHandler(this.btnPlayStop_Click);
            // 
            // btnPlayRewind
            // 
            this.btnPlayRewind.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnPlayRewind.BackColor = System.Drawing.Color.FromArgb(0, 150, 150, 150);
            this.btnPlayRewind.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnPlayRewind.BackgroundImage")));
            this.btnPlayRewind.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnPlayRewind.CheckBox = false;
            this.btnPlayRewind.Cursor = System.Windows.Forms.Cursors.Default;
            this.btnPlayRewind.ImageList = null;
            this.btnPlayRewind.Location = new System.Drawing.Point(259, 78);
            this.btnPlayRewind.Name = "btnPlayRewind";
            this.btnPlayRewind.Size = new System.Drawing.Size(50, 40);
            this.btnPlayRewind.State = ralririx.src.GLOW_STATE.IDLE;
            this.btnPlayRewind.TabIndex = 15;
            this.tipMain.SetToolTip(this.btnPlayRewind, "Rewind to the beginning of the recording");
            this.btnPlayRewind.TransparancyChecked = 100;
            this.btnPlayRewind.TransparancyEntered = 50;
            this.btnPlayRewind.TransparancyIdle = 0;
            this.btnPlayRewind.Click += new System.EventHandler(this.btnPlayRewind_Click);
            // 
            // pnlControl
            // 
            this.pnlControl.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pnlControl.BackgroundImage")));
            this.pnlControl.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pnlControl.Controls.Add(this.lblTimestampDuration);
            this.pnlControl.Controls.Add(this.lblTimestampOffset);
            this.pnlControl.Controls.Add(this.ofcOffset);
            this.pnlControl.Controls.Add(this.chkSpeed);
            this.pnlControl.Controls.Add(this.wheSpeed);
            this.pnlControl.Controls.Add(this.lblVolume);
            this.pnlControl.Controls.Add(this.wheVolume);
            this.pnlControl.Controls.Add(this.pnlPedal);
            this.pnlControl.Controls.Add(this.lblRecording);
            this.pnlControl.Controls.Add(this.cboTrackSelection);
            this.pnlControl.Controls.Add(this.btnPlayStart);
            this.pnlControl.Controls.Add(this.btnPlayFBCK);
            this.pnlControl.Controls.Add(this.btnPlayPause);
            this.pnlControl.Controls.Add(this.btnPlayFFWD);
            this.pnlControl.Controls.Add(this.btnPlayStop);
            this.pnlControl.Controls.Add(this.btnPlayRewind);
            this.pnlControl.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlControl.Location = new System.Drawing.Point(0, 446);
            this.pnlControl.Name = "pnlControl";
            this.pnlControl.Size = new System.Drawing.Size(932, 125);
            this.pnlControl.TabIndex = 2;
            // 
            // lblTimestampDuration
            // 
            this.lblTimestampDuration.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.lblTimestampDuration.BackColor = System.Drawing.Color.Transparent;
            this.lblTimestampDuration.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTimestampDuration.ForeColor = System.Drawing.Color.White;
            this.lblTimestampDuration.Location = new System.Drawing.Point(472, 79);
            this.lblTimestampDuration.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblTimestampDuration.Name = "lblTimestampDuration";
            this.lblTimestampDuration.Size = new System.Drawing.Size(92, 20);
            this.lblTimestampDuration.TabIndex = 37;
            this.lblTimestampDuration.Tag = "";
            this.lblTimestampDuration.Text = "0:00:00";
            this.lblTimestampDuration.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblTimestampOffset
            // 
            this.lblTimestampOffset.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.lblTimestampOffset.BackColor = System.Drawing.Color.Transparent;
            this.lblTimestampOffset.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTimestampOffset.ForeColor = System.Drawing.Color.White;
            this.lblTimestampOffset.Location = new System.Drawing.Point(472, 55);
            this.lblTimestampOffset.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblTimestampOffset.Name = "lblTimestampOffset";
            this.lblTimestampOffset.Size = new System.Drawing.Size(92, 20);
            this.lblTimestampOffset.TabIndex = 36;
            this.lblTimestampOffset.Tag = "";
            this.lblTimestampOffset.Text = "0:00:00";
            this.lblTimestampOffset.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // ofcOffset
            // 
            this.ofcOffset.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.ofcOffset.BackColor = System.Drawing.Color.FromArgb(12, 51, 12);
            this.ofcOffset.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("ofcOffset.BackgroundImage")));
            this.ofcOffset.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ofcOffset.Color = System.Drawing.Color.LimeGreen;
            this.ofcOffset.Cursor = System.Windows.Forms.Cursors.Hand;
            this.ofcOffset.Location = new System.Drawing.Point(10, 7);
            this.ofcOffset.Name = "ofcOffset";
            this.ofcOffset.Offset = 0;
            this.ofcOffset.Range = 0;
            this.ofcOffset.Size = new System.Drawing.Size(909, 10);
            this.ofcOffset.TabIndex = 35;
            // 
            // chkSpeed
            // 
            this.chkSpeed.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.chkSpeed.BackColor = System.Drawing.Color.Transparent;
            this.chkSpeed.ForeColor = System.Drawing.Color.White;
            this.chkSpeed.Location = new System.Drawing.Point(673, 49);
            this.chkSpeed.Name = "chkSpeed";
            this.chkSpeed.Size = new System.Drawing.Size(57, 17);
            this.chkSpeed.TabIndex = 34;
            this.chkSpeed.Text = "Speed";
            this.chkSpeed.UseVisualStyleBackColor = false;
            this.chkSpeed.CheckedChanged += new System.EventHandler(this.chkSpeed_CheckedChanged);
            // 
            // wheSpeed
            // 
            this.wheSpeed.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.wheSpeed.BackColor = System.Drawing.Color.Transparent;
            this.wheSpeed.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.wheSpeed.Cursor = System.Windows.Forms.Cursors.Default;
            this.wheSpeed.ForeColor = System.Drawing.Color.White;
            this.wheSpeed.Image = ((System.Drawing.Image)(resources.GetObject("wheSpeed.Image")));
            this.wheSpeed.Location = new System.Drawing.Point(683, 76);
            this.wheSpeed.Maximum = 200;
            this.wheSpeed.MaximumAngle = 180;
            this.wheSpeed.Minimum = 50;
            this.wheSpeed.MinimumAngle = -90;
            this.wheSpeed.Name = "wheSpeed";
            this.wheSpeed.Range = 5;
            this.wheSpeed.ShowValue = true;
            this.wheSpeed.Size = new System.Drawing.Size(62, 31);
            this.wheSpeed.TabIndex = 32;
            this.wheSpeed.Value = 50;
            this.wheSpeed.ValueBackColor = System.Drawing.Color.Transparent;
            this.wheSpeed.ValueForeColor = System.Drawing.Color.FromArgb(255, 255, 255);
            this.wheSpeed.Visualisation = default(trex.src.VISUALISATION);
            // 
            // lblVolume
            // 
            this.lblVolume.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.lblVolume.BackColor = System.Drawing.Color.Transparent;
            this.lblVolume.ForeColor = System.Drawing.Color.White;
            this.lblVolume.Location = new System.Drawing.Point(592, 46);
            this.lblVolume.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblVolume.Name = "lblVolume";
            this.lblVolume.Size = new System.Drawing.Size(85, 20);
            this.lblVolume.TabIndex = 31;
            this.lblVolume.Tag = "";
            this.lblVolume.Text = "Volume";
            this.lblVolume.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // wheVolume
            // 
            this.wheVolume.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.wheVolume.BackColor = System.Drawing.Color.Transparent;
            this.wheVolume.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.wheVolume.Cursor = System.Windows.Forms.Cursors.Default;
            this.wheVolume.ForeColor = System.Drawing.Color.White;
            this.wheVolume.Image = ((System.Drawing.Image)(resources.GetObject("wheVolume.Image")));
            this.wheVolume.Location = new System.Drawing.Point(617, 76);
            this.wheVolume.Maximum = 100;
            this.wheVolume.MaximumAngle = 135;
            this.wheVolume.Minimum = 0;
            this.wheVolume.MinimumAngle = -135;
            this.wheVolume.Name = "wheVolume";
            this.wheVolume.Range = 5;
            this.wheVolume.ShowValue = true;
            this.wheVolume.Size = new System.Drawing.Size(62, 31);
            this.wheVolume.TabIndex = 25;
            this.wheVolume.Value = 0;
            this.wheVolume.ValueBackColor = System.Drawing.Color.Transparent;
            this.wheVolume.ValueForeColor = System.Drawing.Color.FromArgb(255, 255, 255);
            this.wheVolume.Visualisation = default(trex.src.VISUALISATION);
            // 
            // FrmTReXPlay
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.Black;
            this.ClientSize = new System.Drawing.Size(932, 571);
            this.Controls.Add(this.spcChannels);
            this.Controls.Add(this.pnlControl);
            this.Controls.Add(this.mnuMain);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Name = "FrmTReXPlay";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Tag = "";
            this.Text = "Dalvator T-ReX Transcription";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FrmTReXPlay_FormClosing);
            this.Shown += new System.EventHandler(this.FrmTReXPlay_Shown);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FrmTReXPlay_KeyDown);
            this.spcChannels.Panel1.ResumeLayout(false);
            this.spcChannels.Panel2.ResumeLayout(false);
            this.spcChannels.ResumeLayout(false);
            this.spcSession.Panel1.ResumeLayout(false);
            this.spcSession.Panel2.ResumeLayout(false);
            this.spcSession.ResumeLayout(false);
            this.pnlAudio.ResumeLayout(false);
            this.pnlSession.ResumeLayout(false);
            this.pnlSessionInfo.ResumeLayout(false);
            this.pnlMarkers.ResumeLayout(false);
            this.pnlPedal.ResumeLayout(false);
            this.mnuMain.ResumeLayout(false);
            this.mnuMain.PerformLayout();
            this.pnlControl.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.SplitContainer spcChannels;
        private System.Windows.Forms.MenuStrip mnuMain;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem openSessionToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem viewToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem absoluteToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem relativeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem1;
        private System.Windows.Forms.CheckBox[] chkChannelSelector;
        private System.Windows.Forms.ToolStripMenuItem licenseToolStripMenuItem;
        private System.Windows.Forms.SplitContainer spcSession;
        private System.Windows.Forms.Panel pnlSession;
        private System.Windows.Forms.Label lblHeaderSession;
        private System.Windows.Forms.Panel pnlAudio;
        private System.Windows.Forms.Panel pnlChannels;
        private System.Windows.Forms.Label lblHeaderChannels;
        private System.Windows.Forms.Panel pnlMarkers;
        private System.Windows.Forms.Panel pnlTimeLine;
        private System.Windows.Forms.Label lblHeaderMarkers;
        private System.Windows.Forms.ComboBox cboTrackSelection;
        private System.Windows.Forms.Label lblRecording;
        private System.Windows.Forms.Button btnDummy;
        private ralririx.src.GlowControl btnPlayPause;
        private ralririx.src.GlowControl btnPlayStop;
        private ralririx.src.GlowControl btnPlayFFWD;
        private ralririx.src.GlowControl btnPlayRewind;
        private ralririx.src.GlowControl btnPlayFBCK;
        private ralririx.src.GlowControl btnTimeLineOffset;
        private ralririx.src.GlowControl btnTimeLineSelection;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private ralririx.src.GlowControl btnTimeLineZoomOut;
        private ralririx.src.GlowControl btnTimeLineZoomIn;
        private ralririx.src.GlowControl btnTimeSplitCount;
        private ralririx.src.GlowControl btnTimeSplitInterval;
        private ralririx.src.GlowControl btnTimeSplitMarkers;
        private ralririx.src.GlowControl btnTimeLineZoomAll;
        private System.Windows.Forms.ToolStripMenuItem saveSessionToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem2;
        private ralririx.src.GlowControl btnRecordingSplit;
        private System.Windows.Forms.ToolStripMenuItem saveSessionAsToolStripMenuItem;
        private System.Windows.Forms.SaveFileDialog dlgSaveAs;
        private ralririx.src.GlowControl btnSessionExport;
        private System.Windows.Forms.ToolTip tipMain;
        private System.Windows.Forms.ToolStripMenuItem openFromFileToolStripMenuItem;
        private System.Windows.Forms.OpenFileDialog dlgOpenFromFile;
        private System.Windows.Forms.ToolStripMenuItem fromSessionFileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem fromSessionOverviewToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem markerToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem addToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem9;
        private System.Windows.Forms.ToolStripMenuItem substractTimestampSecondsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem setupToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem shortcutKeysToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem interfaceToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem markerFilteringToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem timelineAppearanceToolStripMenuItem;
        private ralririx.src.GlowControl btnOrientationSession;
        private ralririx.src.GlowControl btnOrientationMain;
        private System.Windows.Forms.Panel pnlSessionInfo;
        private System.Windows.Forms.ToolStripMenuItem pedalToolStripMenuItem;
        private System.Windows.Forms.Panel pnlPedal;
        private System.Windows.Forms.Panel pnlPedal3;
        private System.Windows.Forms.Panel pnlPedal2;
        private System.Windows.Forms.Panel pnlPedal1;
        private System.Windows.Forms.ToolStripMenuItem newToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem closeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem fromAudioFileToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem3;
        private System.Windows.Forms.Panel pnlControl;
        private System.Windows.Forms.TreeView trvSessionInfo;
        private trex.src.AudioControl wheVolume;
        private System.Windows.Forms.Label lblVolume;
        private trex.src.AudioControl wheSpeed;
        private System.Windows.Forms.CheckBox chkSpeed;
        private trex.src.OffsetControl ofcOffset;
        private ralririx.src.GlowControl btnPlayStart;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem4;
        private System.Windows.Forms.ToolStripMenuItem audioToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem5;
        private System.Windows.Forms.Label lblTimestampDuration;
        private System.Windows.Forms.Label lblTimestampOffset;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem browseLicenseToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem optionsToolStripMenuItem;
    }
}
