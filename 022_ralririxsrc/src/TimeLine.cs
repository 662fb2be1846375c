/*
 * A Windows Forms control that draws markers, selections and split segments for a time range from
 * Minimum to Maximum. It draws them on an off-screen bitmap and then copies that bitmap onto a
 * panel. After construction, Initialize must run before other members are used: it sets defaults,
 * pens and fonts, creates the refresh timer, the three lists, the offset marker and the menu. The
 * panel's Resize handler creates the bitmap, and Invalidate draws nothing until the bitmap exists.
 * Start sets running and starts the timer. Each tick may add process markers, may move Maximum to
 * the current time, and redraws. The mouse handlers use GetParams' visible window to turn pointer
 * positions into a millisecond offset, and they raise the offset, marker and split events.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;
using System.Xml;
using System.Text;

namespace ralririx.src
{
    /// <summary>
    /// Summary description for TimeLine.
    /// </summary>
    public class TimeLine : System.Windows.Forms.UserControl
    {
        #region Events
        /// <summary>
        /// Each event has explicit accessors that change a private delegate field under lock(this).
        /// Because of this, the class can test the field for null and invoke it directly, as
        /// NotifyOffsetChanged and the split code do.
        /// </summary>
        public event System.EventHandler      OnOffsetChanged
        {
            add { lock(this) { eventOnOffsetChanged += value; }}
            remove { lock(this) { eventOnOffsetChanged -= value; }}
        }
        /// <summary>
        /// Raised from the double-click handler when the left button hits a hovered marker. The
        /// argument is an OnMarkerEditEventArgs that carries that marker.
        /// </summary>
        public event System.EventHandler      OnMarkerEdit
        {
            add { lock(this) { eventOnMarkerEdit += value; }}
            remove { lock(this) { eventOnMarkerEdit -= value; }}
        }
        /// <summary>
        /// Raised on a left double-click that hits no marker, in OFFSET user mode and horizontal
        /// view only. Its argument carries mouseOffset in milliseconds, not in seconds.
        /// </summary>
        public event System.EventHandler      OnMarkerAdd
        {
            add { lock(this) { eventOnMarkerAdd += value; }}
            remove { lock(this) { eventOnMarkerAdd -= value; }}
        }
        /// <summary>
        /// Raised while the horizontal drawing runs, the first time the offset lies inside a split
        /// segment. Split.Entered keeps it from firing again until the offset has left the segment.
        /// </summary>
        public event System.EventHandler      OnSplitEnter
        {
            add { lock(this) { eventOnSplitEnter += value; }}
            remove { lock(this) { eventOnSplitEnter -= value; }}
        }
        /// <summary>
        /// Raised while drawing when the offset leaves a segment whose Entered flag is set. The
        /// flag is cleared at the same time, so each entry gets exactly one matching leave.
        /// </summary>
        public event System.EventHandler      OnSplitLeave
        {
            add { lock(this) { eventOnSplitLeave += value; }}
            remove { lock(this) { eventOnSplitLeave -= value; }}
        }
        #endregion
        #region Properties
        /// <summary>
        /// When true, MarkerIsInWindow and the marker x or y positions use each marker's TimeOffset
        /// relative to the window start. When false, they compare the marker's DateTime against the
        /// window's absolute times.
        /// </summary>
        public bool UseMarkerOffset
        {
            get   { return useMarkerOffset; }
            set   { useMarkerOffset = value;}
        }

        /// <summary>
        /// Read-only. The draw passes set it to the marker under the pointer at the last redraw,
        /// and the drag code keeps it fixed while a marker is being moved.
        /// </summary>
        public Marker SelectedMarker {
            get { return selectedMarker; }
        }
        
        /// <summary>
        /// This flag and the three after it select which parts ShowMarker joins into a label: the
        /// time, then the offset, then the name (always shown), then the type in brackets. The info
        /// part is added only when it is not empty, with newlines replaced by spaces.
        /// </summary>
        public bool ShowMarkerTime
        {
            get   { return showMarkerTime; }
            set   { showMarkerTime = value;}
        }
        public bool ShowMarkerTimeOffset
        {
            get   { return showMarkerTimeOffset; }
            set   { showMarkerTimeOffset = value;}
        }
        public bool ShowMarkerInfo
        {
            get   { return showMarkerInfo; }
            set   { showMarkerInfo = value;}
        }
        public bool ShowMarkerType
        {
            get   { return showMarkerType; }
            set   { showMarkerType = value; }
        }
        /// <summary>
        /// Only the VERTICAL_SCALED_TIME view reads this flag when it decides whether to draw the
        /// offset line. Because &amp;&amp; binds tighter than ||, the horizontal view draws the
        /// line whatever the flag holds.
        /// </summary>
        public bool ShowOffset
        {
            get { return showOffset; }
            set { showOffset = value; }
        }

        /// <summary>
        /// The "Timeline" menu that Initialize builds, ready for a host form to add to its own
        /// menu. The value is null until Initialize has run.
        /// </summary>
        public ToolStripMenuItem ToolStripMenuItem
        {
            get { return this.miMain; }
        }
        /// <summary>
        /// Needed before a right-button press on a hovered marker starts a drag, and dragging also
        /// requires the horizontal view.
        /// </summary>
        public bool AllowMarkerMoving
        {
            get { return allowMarkerMoving; }
            set { allowMarkerMoving = value; }
        }
        /// <summary>
        /// In the vertical list views, a small square is drawn before each marker whose TimeOffset
        /// is at or before the offset marker's TimeOffset, which shows the markers already passed.
        /// </summary>
        public bool ShowCurrentMarker
        {
            get { return showCurrentMarker; }
            set { showCurrentMarker = value; }
        }
        public MarkerList MarkerList
        {
            // Replaces the list and applies the current filter list to it. A null value leaves the
            // field null, and Invalidate then returns at once without drawing.
            set {
                try {
                    this.markerList = value;
                    if (markerList != null)
                {
                    this.markerList.ActivateFilter(this.markerFilterList);
                }}
                catch (Exception e2) { iTimeLine.Error(e2); }
            }
            get   { return this.markerList; }
        }
        public MarkerFilterList MarkerFilterList
        {
            // The new filter list is applied to the list that already exists. Markers added later
            // get it separately in MarkerAdd.
            set {
                try {
                    this.markerFilterList = value;
                    if (markerList != null)
                {
                    this.markerList.ActivateFilter(this.markerFilterList);
                }}
                catch (Exception e2) { iTimeLine.Error(e2); }
            }
            get   { return this.markerFilterList; }
        }
        public SelectionList SelectionList
        {
            get   { return this.selectionList; }
        }
        public SplitList SplitList
        {
            get   { return this.splitList; }
        }
        public DateTime Minimum {
            get   { return min; }
            // The field is stored before the label is updated. The marshalled delegate reads min
            // when it runs, so it shows the newest value.
            set   { 
                try {
                min= value; 
                // The label may only be changed on the thread that created it. Invoke runs the
                // update there and blocks this caller until it has finished.
                if (this.lblMinimum.InvokeRequired) 
                    {
                        this.lblMinimum.Invoke(new EventHandler(delegate { this.lblMinimum.Text = FormatTimeString(min);}));
                    }
                    else
                    {
                lblMinimum.Text = FormatTimeString(min); 
                    }
                } catch (Exception e2) { iTimeLine.Error(e2); }
            }
        }

        public DateTime Maximum {
            get   { return max; }
            // Also assigned on every timer tick while Start ran in current-time mode, so the range
            // then grows with the clock.
            set   { 
                try {
                    max = value;
                    if (this.lblMaximum.InvokeRequired) 
                    {
                        this.lblMaximum.Invoke(new EventHandler(delegate { this.lblMaximum.Text = FormatTimeString(max);}));
                    }
                    else
                    {
                        this.lblMaximum.Text = FormatTimeString(max);
                    }
                } catch (Exception e2) { iTimeLine.Error(e2); }
            }
        }

        /// <summary>
        /// The span in milliseconds, for example 60000 for a one-minute range. The Int32 cast holds
        /// only spans up to Int32.MaxValue milliseconds, which is about 24.8 days.
        /// </summary>
        public Int32 Total {
            get {
                try {
                    TimeSpan ts = this.Maximum.Subtract(this.Minimum);
                    return (Int32)ts.TotalMilliseconds;
                }
                catch (Exception e2) { iTimeLine.Error(e2); }
                return 0;
            }
        }

        /// <summary>
        /// The middle of the visible window, in milliseconds from Minimum. The track bar drag sets
        /// it. GetParams ignores it when the zoom covers the whole range or when docking is LEFT,
        /// RIGHT or OFFSET.
        /// </summary>
        public Int32 Center {
            get   { return center;}
            set   { center = value; }
        }

        /// <summary>
        /// The width of the visible window in milliseconds. Int32.MaxValue means "show all" and is
        /// stored unchanged.
        /// </summary>
        public Int32 Zoom
        {
            get   { return zoom; }
            set
            {
                try {
                    // Any other value is clamped to the range 10000 to Total. With Total 60000,
                    // 5000 becomes 10000 and 80000 becomes 60000. With Total 4000, 3000 still
                    // becomes 10000, and GetParams then shows the whole range.
                    if (Int32.MaxValue != value)
                    {
                    if (value > this.Total) zoom = this.Total;
                    else zoom = value < 10000 ? 10000 : value;
                    }
                    else
                    {
                        zoom = value;
                    }
                }
                catch (Exception e2) { iTimeLine.Error(e2); }
            }
        }
        /// <summary>
        /// Sets both the requested mode and the mode in effect. A track bar drag changes only
        /// dockingModeActual, to NONE, and the horizontal drawing puts it back to OFFSET once the
        /// offset line is visible again.
        /// </summary>
        public DOCKING_MODE DockingMode
        {
            get   { return dockingMode; }
            set   
            {   
                dockingMode = value;
                dockingModeActual = value;
            }
        }
        /// <summary>
        /// The three labels are shown only in the horizontal view. Invalidate picks the list
        /// drawing for VERTICAL_LAST_ON_TOP and VERTICAL_LAST_ON_BOTTOM, and the scaled drawing for
        /// every other mode.
        /// </summary>
        public VIEW_MODE ViewMode
        {
            get   { return viewMode; }
            set   
            {
                viewMode = value;
                switch (viewMode)
                {
                    case VIEW_MODE.HORIZONTAL:
                        lblMinimum.Visible = true;
                        lblMaximum.Visible = true;
                        lblMouse.Visible   = true;
                        break;
                    default:
                        lblMinimum.Visible = false;
                        lblMaximum.Visible = false;
                        lblMouse.Visible   = false;
                        break;
                }
            }
        }
        /// <summary>
        /// In OFFSET mode, clicks report a position and double-clicks request a new marker. In
        /// SELECTION mode, mouse presses move the bounds of the active selection.
        /// </summary>
        public USER_MODE UserMode
        {
            get   { return userMode; }
            set   { userMode = value;}
        }
        /// <summary>
        /// Each colour setter creates a new Pen. Drawing uses the pen for lines and pen.Brush for
        /// fills and text. Before a pen exists, the getter returns the default colour written here.
        /// </summary>
        public Color ColorBack
        {
            get   { return penBack==null ? Color.Black : penBack.Color; }
            set   { penBack = new Pen(value); }
        }
        public Color ColorOffset
        {
            get   { return penOffset == null ? Color.White : penOffset.Color; }
            set   { penOffset = new Pen(value); }
        }
        public Color ColorTicks
        {
            get   { return penSeconds == null ? Color.White : penSeconds.Color; }
            set   { penSeconds = new Pen(value); }
        }
        public Color ColorZoomBar
        {
            get   { return penZoomBar == null ? Color.Yellow : penZoomBar.Color; }
            set   { penZoomBar = new Pen(value); }
        }
        public Color ColorZoomText
        {
            get   { return penZoomText == null ? Color.Yellow : penZoomText.Color; }
            set   { penZoomText = new Pen(value); }
        }
        public Color ColorSelection
        {
            get   { return penSelection == null ? Color.Blue : penSelection.Color; }
            set   { penSelection = new Pen(value); }
        }
        public Color ColorSplit
        {
            get   { return penSplit == null ? Color.Red : penSplit.Color; }
            set   { penSplit = new Pen(value); }
        }
        /// <summary>
        /// Write-only. The brush of this pen is what GetBrush returns for a marker type that has no
        /// entry in the brush table.
        /// </summary>
        public Color ColorMarkerName
        {
            set   { penMarkerName = new Pen(value); }
        }
        /// <summary>
        /// Reports 500, the interval Initialize uses, before the timer exists. The setter has no
        /// effect until Initialize has created the timer.
        /// </summary>
        public Int32 RefreshInterval
        {
            get   
            { 
                try
                {
                    return this.timer == null ? 500 : timer.Interval; 
                }
                catch (Exception e2) { iTimeLine.Error(e2); }
                return 0;
            }
            set   
            { 
                try
                {
                    if (this.timer != null)
                    {
                    timer.Interval = value;
                }}
                catch (Exception e2) { iTimeLine.Error(e2); }
            }
        }
        /// <summary>
        /// The height in pixels of the top band, where the zoom bar is drawn and where a left press
        /// scrolls. fontZoom keeps the size that Initialize took from this value.
        /// </summary>
        public Int32 TrackBarHeight
        {
            set { trackBarHeight = value; }
        }
        /// <summary>
        /// fontSize is also the row height of the vertical list and the row step of horizontal
        /// labels. The font uses pixel units, so its height stays close to that row step.
        /// </summary>
        public Int32 FontSizeMarker
        {
            set { 
                fontSize = value;
                fontMarker = new System.Drawing.Font("Courier New",fontSize, 
                    System.Drawing.FontStyle.Regular,
                    System.Drawing.GraphicsUnit.Pixel);
            }
        }

        #endregion

        #region Members
        private Label lblMaximum;
        private Label lblMinimum;
        private Panel pnlWindow;
        private Label lblMouse;
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Receives every exception caught here through Error, and is passed to the constructors of
        /// the lists and markers.
        /// </summary>
        private ITimeLine iTimeLine;
        /// <summary>
        /// A Windows Forms timer, so Tick runs on the UI thread, the same thread as the mouse
        /// handlers.
        /// </summary>
        private System.Windows.Forms.Timer          timer;
        /// <summary>
        /// When false, Invalidate paints only the background.
        /// </summary>
        private Boolean                             running;
        private DateTime                            min;
        private DateTime                            max;
        private Int32                               center;
        private Int32                               zoom;
        /// <summary>
        /// The play position. Its DateTime places the offset line, and its TimeOffset is tested
        /// against selections, splits and, in the list views, the markers.
        /// </summary>
        private Marker                              offset;
        /// <summary>
        /// The selection that held the offset the last time it was checked. Leaving it makes the
        /// control request a jump to the next selection.
        /// </summary>
        private Selection                           offsetHook;
        private Marker                              selectedMarker;
        private DOCKING_MODE                        dockingMode;
        /// <summary>
        /// The docking mode GetParams actually uses. It can differ from dockingMode after a track
        /// bar drag.
        /// </summary>
        private DOCKING_MODE                        dockingModeActual;
        private VIEW_MODE                           viewMode;
        private USER_MODE                           userMode;
        /// <summary>
        /// The last pointer position inside the panel. ShowMarker hit-tests labels against it
        /// during the next redraw.
        /// </summary>
        private Int32                               mouseX;
        private Int32                               mouseY;
        private Pen                                 penOffset;
        private Pen                                 penBack;
        private Pen                                 penSelection;
        private Pen                                 penSplit;
        private Pen                                 penMarkerName;
        private Pen                                 penSeconds;
        private Pen                                 penZoomBar;
        private Pen                                 penZoomText;
        private MarkerList                          markerList;
        private SelectionList                       selectionList;
        private SplitList                           splitList;
        private System.Drawing.Font                 fontMarker;
        private System.Drawing.Font                 fontZoom;
        private Int32                               fontSize;
        /// <summary>
        /// The processes that AddProcessMarker reports on. null turns the reporting off.
        /// </summary>
        private Process[]                           processList;
        /// <summary>
        /// The number of timer ticks between process reports. processTimeoutCur counts ticks up to
        /// it.
        /// </summary>
        private Int32                               processTimeout;
        private Int32                               processTimeoutCur;
        /// <summary>
        /// Open while logging is active, and accessed only under locker.
        /// </summary>
        private XmlTextWriter                       loggingXmlWriter;
        /// <summary>
        /// True while the left button, pressed in the track bar band, is held down.
        /// </summary>
        private Boolean                             b_scroll;
        private Boolean                             allowMarkerMoving;
        /// <summary>
        /// True while a right-button drag moves selectedMarker.
        /// </summary>
        private Boolean                             b_moveMarker;
        /// <summary>
        /// The distance in milliseconds between the grab point and the marker's offset, kept so the
        /// marker does not jump to the pointer.
        /// </summary>
        private Int32                               moveMarkerOffset;
        /// <summary>
        /// Set by Start. When true, every tick moves Maximum to the current time.
        /// </summary>
        private Boolean                             b_userCurrentTime;
        private Int32                               trackBarHeight;
        private System.Windows.Forms.ToolStripMenuItem     miFontSize;
        private System.Windows.Forms.ToolStripMenuItem     miDockingMode;
        private System.Windows.Forms.ToolStripMenuItem     miViewMode;
        private System.Windows.Forms.ToolStripMenuItem     miMain;
        private Boolean                             useMarkerOffset;
        private Boolean                             showMarkerTime;
        private Boolean                             showMarkerTimeOffset;
        private Boolean                             showMarkerInfo;
        private Boolean                             showMarkerType;
        private Boolean                             showOffset;
        private Boolean                             showCurrentMarker;
        /// <summary>
        /// The pointer position converted to milliseconds from Minimum, recomputed on every mouse
        /// move.
        /// </summary>
        private Int32                               mouseOffset;
        /// <summary>
        /// The off-screen bitmap and the Graphics that draws on it. Both are created on every panel
        /// resize and stay null before the first one.
        /// </summary>
        private System.Drawing.Graphics             offScreenDC;
        private System.Drawing.Bitmap               offScreenBmp;
        /// <summary>
        /// Maps a marker type string to the brush its labels are drawn with.
        /// </summary>
        private System.Collections.Hashtable        brushTable;
        private MarkerFilterList                    markerFilterList;
        private EventHandler eventOnOffsetChanged;
        private EventHandler eventOnMarkerEdit;
        private EventHandler eventOnMarkerAdd;
        private EventHandler eventOnSplitEnter;
        private EventHandler eventOnSplitLeave;
        /// <summary>
        /// Serialises the logging writer between MarkerAdd, EnableLogging and CloseLoggingFile.
        /// </summary>
        private object locker = new object();

        #endregion

        #region Public methods
        
        /// <summary>
        /// TimeLine constructor
        /// </summary>
        public TimeLine()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
            // Created in the constructor, so AddBrush works even before Initialize. Everything
            // else stays unset until Initialize runs.
            brushTable = new Hashtable();
        }

        /// <summary>
        /// Must be called once before the control is used. Later properties rely on the pens, the
        /// font, the timer and the lists created here, and an exception is only passed to
        /// iTimeLine.Error.
        /// </summary>
        public void Initialize(ITimeLine iTimeLine)
        {
            this.iTimeLine  = iTimeLine;
            try
            {
                offScreenDC = null;
                offScreenBmp = null;
                fontSize    = 10;
                trackBarHeight = 10;
                fontZoom = new System.Drawing.Font("Courier New", trackBarHeight,
                    System.Drawing.FontStyle.Regular,
                    System.Drawing.GraphicsUnit.Pixel);

                // Midnight of the current day. The next line adds 60 seconds, so Total starts at
                // 60000.
                this.Minimum         = new DateTime(DateTime.Now.Year,DateTime.Now.Month,DateTime.Now.Day);
                this.Maximum         = this.Minimum.Add(new TimeSpan(0,0,60));
                // Assigned directly, bypassing the Zoom clamp. A 10000 ms window centred at 5000
                // shows the first ten seconds.
                this.center          = 5000;
                this.zoom            = 10000;
                // The property sets fontSize to 8, replacing the 10 assigned above, and creates
                // fontMarker.
                this.FontSizeMarker  = 8;
                this.ColorBack       = Color.Black;
                this.ColorOffset     = Color.LimeGreen;
                this.ColorTicks      = Color.White;
                this.ColorZoomBar    = Color.Yellow;
                this.ColorZoomText   = Color.Black;
                this.ColorSelection  = Color.DarkGreen;
                this.ColorMarkerName = Color.White;
                this.ColorSplit      = Color.Yellow;

                this.running         = false;
                this.timer           = new System.Windows.Forms.Timer();
                this.timer.Interval  = 500;
                this.timer.Tick      += new EventHandler(this.m_timer_Tick);

                this.markerList      = new MarkerList(iTimeLine);
                this.selectionList   = new SelectionList(iTimeLine);
                this.splitList       = new SplitList(iTimeLine);
                this.selectedMarker  = null;
                // The offset marker starts at Minimum with a zero offset. SetOffset moves it
                // later.
                this.offset          = new Marker(this.iTimeLine,"timeline","0","markerLine","markerLine",this.Minimum,new TimeSpan(0,0,0),true);
                this.offsetHook      = null;
                this.eventOnOffsetChanged  = null;
                this.eventOnMarkerEdit     = null;
                this.eventOnMarkerAdd      = null;
                this.eventOnSplitEnter     = null;
                this.eventOnSplitLeave     = null;

                this.processList     = null;
                this.processTimeout  = 0;
                this.processTimeoutCur = 0;
                lock (locker)
                {
                    this.loggingXmlWriter         = null;
                }

                this.b_scroll        = false;
                this.b_moveMarker    = false;
                this.allowMarkerMoving = false;

                this.UseMarkerOffset = false;
                this.mouseOffset     = 0;

                this.userMode        = USER_MODE.OFFSET; 

                this.miMain          = new ToolStripMenuItem("Timeline");
                // Each AddMenuItem call adds a child to the given parent and returns it. These
                // three become parents of the submenus below.
                this.miViewMode      = AddMenuItem(miMain,    "View mode",    null, null);
                this.miDockingMode   = AddMenuItem(miMain,    "Docking mode", null, null);
                this.miFontSize      = AddMenuItem(miMain,    "Font size",    null, null);

                EventHandler eFontSize       = new EventHandler(this.itemFontSize_Click);
                EventHandler eDockingMode    = new EventHandler(this.itemDockingMode_Click);
                EventHandler eViewMode       = new EventHandler(this.itemViewMode_Click);

                // The Tag holds the value that the click handler casts back. Unboxing needs the
                // exact type, so these tags must stay VIEW_MODE, DOCKING_MODE and boxed Int32
                // values.
                AddMenuItem(miViewMode,"Vertical height scaled",VIEW_MODE.VERTICAL_SCALED_HEIGHT,eViewMode);
                AddMenuItem(miViewMode,"Vertical time scaled",VIEW_MODE.VERTICAL_SCALED_TIME,eViewMode);
                AddMenuItem(miViewMode,"Horizontal scaled",VIEW_MODE.HORIZONTAL,eViewMode);

                AddMenuItem(miDockingMode,"None",DOCKING_MODE.NONE,eDockingMode);
                AddMenuItem(miDockingMode,"Left",DOCKING_MODE.LEFT,eDockingMode);
                AddMenuItem(miDockingMode,"Right",DOCKING_MODE.RIGHT,eDockingMode);
                AddMenuItem(miDockingMode,"Offset",DOCKING_MODE.OFFSET,eDockingMode);

                AddMenuItem(miFontSize,"10",10,eFontSize);
                AddMenuItem(miFontSize,"12",12,eFontSize);
                AddMenuItem(miFontSize,"14",14,eFontSize);
                AddMenuItem(miFontSize,"16",16,eFontSize);
                AddMenuItem(miFontSize,"20",20,eFontSize);
                AddMenuItem(miFontSize,"26",26,eFontSize);
            }
            catch (Exception e2) { iTimeLine.Error(e2); }
        }

        /// <summary>
        /// Hashtable.Add throws on a type that is already present or on a null type, and this
        /// method does not catch it. The return value is the count minus one, so the third brush
        /// added returns 2. Hashtable keeps no order, so that number is not a position in the
        /// table.
        /// </summary>
        public UInt32 AddBrush(String type, Brush brush)
        {
            brushTable.Add(type, brush);
            return (UInt32)(brushTable.Count>0 ? brushTable.Count-1 : 0);
        }

        public void ClearBrushTable()
        {
            brushTable.Clear();
        }

        public Brush GetBrush(String type)
        {
            // The Hashtable indexer returns null for a missing key, and that is how an
            // unregistered type falls through to the default brush. A null type throws inside this
            // method.
            Brush brush = (Brush)brushTable[type];
            if (brush == null)
            {
                return penMarkerName == null ? Brushes.White : penMarkerName.Brush;                        
            }
            return brush;
        }

        #region Menu commands

        /// <summary>
        /// Returns the new item, or null if creating or adding it failed. The exception goes to
        /// iTimeLine.Error.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem AddMenuItem(System.Windows.Forms.ToolStripMenuItem mi,
                                String text,
                                object tag,
                                EventHandler eh)
        {                    
            System.Windows.Forms.ToolStripMenuItem mi2 = null;
            try
            {
                mi2     = new ToolStripMenuItem(text,null,eh);
                mi2.Tag = tag;
                mi.DropDownItems.Add(mi2);
            }
            catch (Exception e2) { iTimeLine.Error(e2); }
            return mi2;
        }
        private void itemViewMode_Click(object sender, System.EventArgs e)
        {
            // The clicked item's Tag is the VIEW_MODE set in Initialize. Setting ViewMode also
            // shows or hides the labels.
            try {this.ViewMode = (VIEW_MODE)((System.Windows.Forms.ToolStripItem)sender).Tag; }
            catch (Exception e2) { iTimeLine.Error(e2); }
        }
        private void itemFontSize_Click(object sender, System.EventArgs e)
        {
            try {this.FontSizeMarker = (Int32)((System.Windows.Forms.ToolStripItem)sender).Tag; }
            catch (Exception e2) { iTimeLine.Error(e2); }
        }
        private void itemDockingMode_Click(object sender, System.EventArgs e)
        {
            try {this.DockingMode = (DOCKING_MODE)((System.Windows.Forms.ToolStripItem)sender).Tag; }
            catch (Exception e2) { iTimeLine.Error(e2); }
        }
        #endregion

        /// <summary>
        /// Set the actual offset [msec]
        /// </summary>
        /// <param name="offset"></param>
        public void SetOffset(Int32 offset)
        {
            // The offset is given in milliseconds from Minimum. The DateTime keeps the full value.
            // The third argument to SetTimeOffset is offset/1000 with integer division, so 2500 ms
            // passes 2.
            try
            {
                this.offset.SetDateTime(this.Minimum.Add(new TimeSpan(0,0,0,0,offset)));
                this.offset.SetTimeOffset(0,0,offset/1000);
            }
            catch (Exception e2) { iTimeLine.Error(e2); }
        }

        /// <summary>
        /// clone the style of a button button to other. Usefull, if you want to clone the style
        /// of a buton of 3d party library (i.e. Windows 7) within a lib created by old framework
        /// (i.e. Windows XP)
        /// </summary>
        /// <param name="btnFrom"></param>
        /// <param name="btnTo"></param>
        private void CloneButtonStyle(System.Windows.Forms.Button btnFrom,
                                      System.Windows.Forms.Button btnTo)
        {
            // Copies flat style, border, background image and colours. A null source returns with
            // the target unchanged. A null target throws, and the exception is reported.
            try
            {
                if (btnFrom == null) return;

                btnTo.FlatStyle                 = btnFrom.FlatStyle;
                btnTo.FlatAppearance.BorderColor= btnFrom.FlatAppearance.BorderColor;
                btnTo.FlatAppearance.BorderSize = btnFrom.FlatAppearance.BorderSize;
                btnTo.BackgroundImage           = btnFrom.BackgroundImage;
                btnTo.BackgroundImageLayout     = btnFrom.BackgroundImageLayout;
                btnTo.BackColor                 = btnFrom.BackColor;
                btnTo.ForeColor                 = btnFrom.ForeColor;
            }
            catch (Exception e2) { iTimeLine.Error(e2); }
        }

        /// <summary>
        /// Add a new marker to the TimeLine
        /// </summary>
        /// <param name="marker"></param>
        public void MarkerAdd(Marker marker)
        {
            try
            {
                // The list insert and the log write are done under one lock, so EnableLogging
                // cannot close the writer between them.
                lock (locker)
                {
                    this.markerList.AddMarker(marker);
                    marker.ActivateFilter(this.markerFilterList);
                    if (this.loggingXmlWriter != null)
                    {
                        // Each marker becomes its own element under the root that EnableLogging
                        // opened. The writer is flushed after every marker, so the file on disk
                        // always contains it.
                        this.loggingXmlWriter.WriteStartElement(this.MarkerList.XPATH_MARKER);
                        marker.Save(this.loggingXmlWriter);
                        this.loggingXmlWriter.WriteEndElement();
                        this.loggingXmlWriter.Flush();
                    }
                }
            }
            catch (Exception e2) { iTimeLine.Error(e2); }
        }

        /// <summary>
        /// Add a new marker to the TimeLine
        /// </summary>
        /// <param name="marker"></param>
        public void MarkerAdd
                   (String type,
                    String id,
                    String name,
                    String info,
                    DateTime dateTime,
                    TimeSpan timeOffset)
        {
            try
            {
                // Builds the marker and passes it to the overload above, which adds it, applies
                // the filter and logs it.
                Marker marker = new Marker(this.iTimeLine, type, id, name, info, dateTime, timeOffset,true);
                this.MarkerAdd(marker);
            }
            catch (Exception e2) { iTimeLine.Error(e2); }
        }

        /// <summary>
        /// Zoom In to the timeline
        /// </summary>
        public void ZoomIn()
        {
            try
            {
                // The "show all" value cannot be halved directly, so it is first replaced by
                // Total. Halving from there: 60000 becomes 30000, then 15000, then 10000, and
                // after that the setter's minimum of 10000 holds.
                if (Int32.MaxValue == this.Zoom) Zoom = Total;
                this.Zoom = this.Zoom / 2;
            }
            catch (Exception e2) { iTimeLine.Error(e2); }
        }

        /// <summary>
        /// Zoom Out to the timeline
        /// </summary>
        public void ZoomOut()
        {
            try
            {
                // At "show all" there is nothing wider to reach. Otherwise the setter clamps the
                // doubled width to Total.
                if (Int32.MaxValue != this.Zoom)
                this.Zoom = this.Zoom * 2;
            }
            catch (Exception e2) { iTimeLine.Error(e2); }
        }

        /// <summary>
        /// Set zoom to 100%
        /// </summary>
        public void ZoomAll()
        {
            try
            {
                // GetParams treats any zoom at or above the total as the whole range, centred.
                this.Zoom = Int32.MaxValue;
            }
            catch (Exception e2) { iTimeLine.Error(e2); }
        }

        /// <summary>
        /// Split the timeline by the existing markers
        /// </summary>
        public void SplitByMarkers()
        {
            try
            {
                // The segments run from 0 to each shown marker's TimeOffset in list order, then on
                // to the end. For shown markers at 10 s and 25 s in a 60 s range, the segments are
                // 0–10000, 10000–25000 and 25000–60000. Two markers with equal offsets give a
                // zero-width segment.
                this.SplitList.Clear();
                Int32 left = 0;
                foreach (Marker m in this.MarkerList)
                {
                    if (m.Show)
                    {
                        this.SplitList.Add(left,(Int32)m.TimeOffset.TotalMilliseconds);
                        left = (Int32)m.TimeOffset.TotalMilliseconds;
                    }
                }
                {
                    TimeSpan ts = this.Maximum.Subtract(this.Minimum);
                    this.SplitList.Add(left,(Int32)ts.TotalMilliseconds);
                }
            }
            catch (Exception e2) { iTimeLine.Error(e2); }
        }

        /// <summary>
        /// Split the timeline by an interval
        /// </summary>
        public void SplitByInterval(Int32 interval)
        {
            try
            {
                Int32 partCount = 0;
                TimeSpan ts = this.Maximum.Subtract(this.Minimum);
                // partCount is the span divided by the interval, rounded up. For 60000 ms with a
                // 25000 ms interval, 2.4 becomes 2, and the remainder raises it to 3.
                partCount = (Int32)(ts.TotalMilliseconds / interval);
                if (ts.TotalMilliseconds % interval > 0) partCount++;

                this.SplitList.Clear();
                Int32 left = 0, right = 0;
                // Creates partCount-1 full-width segments, and then one last segment that ends
                // exactly at the span. For the example above: 0–25000, 25000–50000 and
                // 50000–60000. A zero span makes only 0–0.
                for (Int32 i=0;i<partCount-1;i++)
                {
                    right += interval;
                    this.SplitList.Add(left,right);
                    left = right;
                }
                this.SplitList.Add(left,(Int32)ts.TotalMilliseconds);
            }
            catch (Exception e2) { iTimeLine.Error(e2); }
        }

        /// <summary>
        /// Split the timeline by a period
        /// </summary>
        public void SplitByMinutes(Int32 minutes)
        {
            try
            {
                // Converts minutes to milliseconds, for example 2 gives 120000.
                SplitByInterval(minutes*60*1000);
            }
            catch (Exception e2) { iTimeLine.Error(e2); }
        }

        /// <summary>
        /// Split the timeline to a number of equal parts
        /// </summary>
        public void SplitByCount(Int32 count)
        {
            try
            {
                Int32 left,right;
                TimeSpan ts = this.Maximum.Subtract(this.Minimum);

                this.SplitList.Clear();
                left = right = 0;
                // Boundaries sit at i*span/count. For 60000 ms and count 4 they are 15000, 30000
                // and 45000, and the last segment ends at 60000. A count of 1 or less gives one
                // segment over the whole range.
                for (Int32 i=1;i<count;i++)
                {
                    right = (Int32)(i * ts.TotalMilliseconds / count);
                    this.SplitList.Add(left, right);
                    left = right;
                }
                this.SplitList.Add(left,(Int32)ts.TotalMilliseconds);
            }
            catch (Exception e2) { iTimeLine.Error(e2); }
        }

        /// <summary>
        /// Format a dateTime
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public static String FormatDateString(DateTime dateTime)
        {
            // Year, month and day joined with slashes and no zero padding.
            try { return dateTime.Year + "/" + dateTime.Month + "/" + dateTime.Day; }
            catch (Exception) {}
            return "error";
        }
        /// <summary>
        /// Format a dateTime
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public static String FormatTimeString(DateTime dateTime)
        {
            // The hour is not padded, while minutes and seconds always have two digits, so 9 h 5
            // min 3 s gives 9:05:03. The date part is dropped.
            try {return dateTime.Hour + ":" + dateTime.Minute.ToString("00") +":" + dateTime.Second.ToString("00");}
            catch (Exception) { }
            return "error";
        }

        /// <summary>
        /// Create a time from a formatted time string
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public static DateTime DeFormatTimeString(String dateTime)
        {
            char[] newLine = new char[] {':'};
            try
            {
                // Only a string with exactly three colon-separated fields is converted. A field
                // that fails to parse leaves its value at 0, because TryParse sets it to 0.
                String[] field = dateTime.Split(newLine);
                if (3==field.Length)
                {
                    Int32 h=0,m=0,s=0;
                    Int32.TryParse(field[0],out h);
                    Int32.TryParse(field[1],out m);
                    Int32.TryParse(field[2],out s);

                    // The date part is year 1, day 1, so only the time of day carries meaning. An
                    // hour of 24 or more, or minutes or seconds of 60 or more, throw, and the
                    // method then returns new DateTime().
                    return new DateTime(1,1,1,h,m,s);
                }
            }
            catch (Exception) {}
            return new DateTime();
        }

        /// <summary>
        /// Format a timeSpan
        /// </summary>
        /// <param name="timeSpan"></param>
        /// <returns></returns>
        public static String FormatSpanString(TimeSpan timeSpan)
        {
            // Uses the Hours component, so whole days are dropped: 1 day 2 h gives "2:00:00".
            try {return timeSpan.Hours +":"+timeSpan.Minutes.ToString("00") +":" + timeSpan.Seconds.ToString("00");}
            catch (Exception) { }
            return "error";
        }
        /// <summary>
        /// Format a timeSpan
        /// </summary>
        /// <param name="timeSpan"></param>
        /// <returns></returns>
        public String FormatSpanString(Int32 msecs)
        {
            try
            {
                // Milliseconds to a span, so 125000 gives "0:02:05".
                TimeSpan timeSpan = new TimeSpan(0,0,0,0,msecs);
                return FormatSpanString(timeSpan);
            }
            catch (Exception e2) { iTimeLine.Error(e2); }
            return "error";
        }

        /// <summary>
        /// Create a time from a formatted time string
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public static TimeSpan DeFormatSpanString(String timeSpan)
        {
            char[] newLine = new char[]{':'};
            try
            {
                String[] field = timeSpan.Split(newLine);
                if (3==field.Length)
                {
                    Int32 h=0,m=0,s=0;
                    Int32.TryParse(field[0],out h);
                    Int32.TryParse(field[1],out m);
                    Int32.TryParse(field[2],out s);

                    // TimeSpan accepts field values out of their usual range and normalises them,
                    // so "0:90:00" gives 1 h 30 min. A string without three fields gives a zero
                    // span.
                    return new TimeSpan(h,m,s);
                }
            }
            catch (Exception) {}
            return new TimeSpan();
        }
       
        /// <summary>
        /// Max refresh rate timer callback
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_timer_Tick(object sender, System.EventArgs e)
        {
            try
            {
                // Counts ticks since the last process report. With a 500 ms interval and a
                // processTimeout of 4, a report comes every 2 seconds. A processTimeout of 0
                // reports on every tick.
                processTimeoutCur++;
                if (processTimeoutCur >= processTimeout)
                {
                    AddProcessMarker();
                    processTimeoutCur = 0;
                }
                // In current-time mode the right edge follows the clock, so new markers at the
                // current time stay inside the range.
                if (b_userCurrentTime) Maximum = DateTime.Now;

                // This is the class's own Invalidate, so each tick redraws the bitmap at once.
                Invalidate();
            }
            catch (Exception e2) { iTimeLine.Error(e2); }
        }

        public Boolean Start(Boolean b_userCurrentTime)
        {
            try
            {
                // In current-time mode both ends start at the current time, so Total is 0 until
                // the next tick moves Maximum. Until then the horizontal drawing skips everything
                // after the splits.
                this.b_userCurrentTime = b_userCurrentTime;
                if (b_userCurrentTime == true)
                {
                    this.Minimum  = DateTime.Now;
                    this.Maximum  = this.Minimum;
                }

                running       = true;
                timer.Start();
                return true;
            }
            catch (Exception e2) { iTimeLine.Error(e2); }
            return false;
        }

        /// <summary>
        /// Clears running and redraws once, which paints only the background. The timer is not
        /// stopped here, so ticks still run process reports and, in current-time mode, still move
        /// Maximum.
        /// </summary>
        public Boolean Stop()
        {
            try
            {
                running      = false;
                Invalidate();
                return true;
            }
            catch (Exception e2) { iTimeLine.Error(e2); }
            return false;
        }

        public Boolean EnableProcessMarker(Boolean b_enable, String processName, Int32 refreshTimeout)
        {
            try
            {
                // refreshTimeout counts timer ticks, not milliseconds.
                this.processTimeout = refreshTimeout;
                if (this.processList != null)
                {
                    this.processList  = null;
                }
                if (b_enable)
                {
                    // A null or empty name reports on the current process. Otherwise every process
                    // with that name is used, which can be none.
                    if (null == processName || "" == processName)
                    {
                        processList    = new Process[1];
                        processList[0] = Process.GetCurrentProcess();
                    }
                    else
                    {
                        this.processList = Process.GetProcessesByName(processName);
                    }
                }
                return true;
            }
            catch (Exception e2) { iTimeLine.Error(e2); }
            return false;
        }

        public void CloseLoggingFile()
        {
            // Ends the root element and closes the file. A second call finds the writer null and
            // does nothing.
            lock (locker)
            {
                if (this.loggingXmlWriter != null)
                {
                    this.loggingXmlWriter.WriteEndElement();
                    this.loggingXmlWriter.Close();
                    this.loggingXmlWriter = null;
                }
            }
        }

        /// <summary>
        /// Any open log is closed first. A null fileName therefore just turns logging off.
        /// Otherwise the file is created in Unicode with the given root element, and MarkerAdd
        /// appends to it.
        /// </summary>
        public Boolean EnableLogging(String fileName, String xmlElement)
        {
            try
            {
                lock (locker)
                {
                    if (this.loggingXmlWriter != null)
                    {
                        this.loggingXmlWriter.WriteEndElement();
                        this.loggingXmlWriter.Close();
                        this.loggingXmlWriter = null;
                    }
                    if (fileName != null)
                    {
                        this.loggingXmlWriter           = new XmlTextWriter(fileName, System.Text.Encoding.Unicode);
                        if (this.loggingXmlWriter != null)
                        {
                            this.loggingXmlWriter.Formatting    = System.Xml.Formatting.Indented;
                            this.loggingXmlWriter.WriteStartDocument();
                            this.loggingXmlWriter.WriteStartElement(xmlElement);
                        }
                    }
                }
            }
            catch (Exception e2) { iTimeLine.Error(e2); return false; }
            // Returns false only when an exception was caught. The writer may then be left in
            // whatever state it reached.
            return true;
        }

        /// <summary>
        /// Add a marker of the process status
        /// </summary>
        private Boolean AddProcessMarker()
        {
            // Returns false when process reporting is off. Otherwise it returns true, even when a
            // process failed.
            if (this.processList == null) return false;

            try
            {
                foreach (Process p in this.processList)
                {
                    // Refresh discards the cached process data, so the values below are read at
                    // this moment.
                    p.Refresh();
                    TimeSpan ts = p.TotalProcessorTime;
                    String s_name = p.ProcessName;
                    String s_pId  = p.Id.ToString();
                    // The first field is TotalHours minus one, floored at 0 and rounded by the ##0
                    // format. For 2.5 total hours it is 1.5, which is shown as 2.
                    String s_cpu  = String.Format("{0}:{1}:{2}",
                                                    (ts.TotalHours-1>0 ? ts.TotalHours-1:0).ToString("##0"),
                                                    ts.Minutes.ToString("00"),
                                                    ts.Seconds.ToString("00"),
                                                    ts.Milliseconds.ToString("000"));
                    // Working set and peak working set in whole kilobytes.
                    String s_mem   = (p.WorkingSet/1024).ToString() + "k";
                    String s_pmem  = (p.PeakWorkingSet/1024).ToString() + "k";
                    String s_hndl  = (p.HandleCount).ToString();
                    String s_thrds = (p.Threads.Count).ToString();
                    String s_ids   = "ThreadIDs";
                    foreach (ProcessThread thrd in p.Threads)
                    {
                        s_ids += "[" + thrd.Id.ToString() + "]";
                    }
                    // One marker of type "ProcessInfo" per process, stamped with the current time
                    // and a zero offset. An exception, for example from a process that has exited,
                    // stops the loop for the remaining processes.
                    this.MarkerAdd("ProcessInfo",
                                    "0",
                                    p.ProcessName +"[CPU="+ s_cpu +"/MEM="+s_mem+"/pMEM="+s_pmem+"/H="+s_hndl+"/T="+s_thrds+"]",
                                    s_ids,
                                    DateTime.Now,
                                    new TimeSpan(0,0,0));
                }
            }
            catch (Exception e2) { iTimeLine.Error(e2); }

            return true;
        }

        /// <summary>
        /// Get the parameters dependend on the state
        /// </summary>
        private void GetParams(out Int32 total, out Int32 left, out Int32 right)
        {
            // Zeroed first, so a caller gets 0, 0, 0 when an exception is caught below.
            total = 0;
            left  = 0;
            right = 0;

            try
            {
                TimeSpan ts     = this.Maximum.Subtract(this.Minimum);
                total           = (Int32)ts.TotalMilliseconds;

                Int32 center    = this.center;
                Int32 zoom      = this.zoom;

                // This covers the "show all" zoom value and ranges shorter than the zoom: the
                // window becomes the whole range, centred.
                if (this.zoom >= total)
                {
                    zoom         = total;
                    center       = total / 2;
                }
                else
                {
                    // LEFT keeps the window at the start, RIGHT at the end (in current-time mode,
                    // the newest markers), and OFFSET centres it on the play position. NONE keeps
                    // the centre set by the track bar.
                    switch (dockingModeActual)
                    {
                        case DOCKING_MODE.LEFT:
                            center   = zoom / 2;
                            break;
                        case DOCKING_MODE.OFFSET:
                            ts       = offset.DateTime.Subtract(this.Minimum);
                            center   = (Int32)ts.TotalMilliseconds;
                            break;
                        case DOCKING_MODE.RIGHT:
                            center   = total - zoom / 2;
                            break;
                    }
                }
                // The window is kept in 0..total at its width. With the play position at 2000 ms
                // and zoom 10000, the centre is 2000 and left becomes -3000. Left is then raised
                // to 0, so right is 10000; a window past the end is shifted back to end at total.
                left        = center - zoom / 2;
                left        = left+zoom>total ? total-zoom : left;
                left        = left<0     ? 0          : left;
                right       = left + zoom;
                right       = right>total ? total : right;
            }
            catch (Exception e2) { iTimeLine.Error(e2); }
        }

        private Boolean MarkerIsInWindow(Marker marker, 
                                       DateTime dtL, DateTime dtR, 
                                       TimeSpan tsL, TimeSpan tsR)
        {
            try
            {
                // Both bounds are inclusive, and a hidden marker is never in the window.
                if (UseMarkerOffset)
                {
                    if (marker.Show == true)
                    {
                    if (marker.TimeOffset >= tsL && marker.TimeOffset <= tsR) return true;
                }}
                else
                {
                    if (marker.Show == true)
                    {
                    if (marker.DateTime  >= dtL && marker.DateTime <= dtR)    return true;
                }}
            }
            catch (Exception e2) { iTimeLine.Error(e2); }
            return false;
        }
        /// <summary>
        /// Show marker
        /// </summary> 
        private void ShowMarker(System.Drawing.Graphics g, Marker marker, 
                                  float x, float y, ref Marker selectedMarker)
        {
            try
            {
                // Starts as null. String concatenation treats null as empty, so the first part
                // added simply becomes the text.
                String text = null;

                if (this.ShowMarkerTime)
                {
                    text += TimeLine.FormatTimeString(marker.DateTime) + " ";
                }
                if (this.ShowMarkerTimeOffset)
                {
                    text += TimeLine.FormatSpanString(marker.TimeOffset) + " ";
                }
                text += marker.Name;
                if (this.ShowMarkerType)
                {
                    text += " [" + marker.Type + "]";
                }
                if (this.ShowMarkerInfo && marker.Info != null && "" != marker.Info)
                {
                    text += " [" + marker.Info.Replace('\n',' ') + "]";
                }

                // Cleared on every draw, so only the marker hit in this pass is left with Selected
                // set.
                marker.Selected = false;
                // g only measures the text. All drawing goes to the off-screen bitmap, which
                // Invalidate copies to the panel afterwards.
                SizeF m = g.MeasureString(text,fontMarker);
                Brush brush = this.GetBrush(marker.Type);

                // During a drag, the dragged marker stays highlighted no matter where the pointer
                // is. The highlight is the type brush as background with the text in the
                // background colour.
                if (this.b_moveMarker)
                {
                    if (marker == this.selectedMarker)
                    {
                        offScreenDC.FillRectangle(brush,x,y,m.Width,fontMarker.Height);
                        offScreenDC.DrawString(text,fontMarker,penBack.Brush,x,y);
                    }
                    else
                    {
                        offScreenDC.DrawString(text,fontMarker,brush,x,y);
                    }
                }
                else
                {
                    // The ref parameter holds the first marker hit in this pass. Labels drawn
                    // after it are not hit-tested, so where labels overlap, the one drawn earlier
                    // wins.
                    if (null == selectedMarker)
                    {
                        // The hit box is the measured text width by the font height, starting at
                        // the label's top-left corner.
                        if (mouseX >= x && mouseX <= x+m.Width && mouseY >= y && mouseY <= y + fontMarker.Height)
                        {
                            selectedMarker    = marker;
                            marker.Selected   = true;
                            offScreenDC.FillRectangle(brush,x,y,m.Width,fontMarker.Height);
                            offScreenDC.DrawString(text,fontMarker,penBack.Brush,x,y);
                        }
                        else
                        {
                            offScreenDC.DrawString(text,fontMarker,brush,x,y);
                        }
                    }
                    else
                    {
                        offScreenDC.DrawString(text,fontMarker,brush,x,y);
                    }
                }
            }
            catch (Exception e2) { iTimeLine.Error(e2); }
        }
        /// <summary>
        /// Invalidate display in Vertical line mode
        /// </summary>
        private void InvalidateVertical(System.Drawing.Graphics g)
        {
            // Draws one row per shown marker, each fontSize pixels high, inside the panel's scroll
            // area. It does nothing when the list is empty.
            Int32 n_winOffset,n_winLimitY;
            Marker selMarker = null;

            Int32 halfSize = fontMarker.Height/2;
            Int32 quarterSize = fontMarker.Height/4;

            try
            {
            if (this.markerList.Count <= 0) return;

            // The number of rows that fit, capped at the marker count. For a panel 127 pixels high
            // and fontSize 8, this gives 15.
            n_winLimitY = pnlWindow.Height / this.fontSize;
            if (n_winLimitY > 0)
            {
                if (n_winLimitY > this.markerList.Count) 
                    n_winLimitY = this.markerList.Count;
                    
                Int32 n_autoScrollMarginHeight = n_winLimitY * this.fontSize;
                // The scroll height counts every marker, hidden ones included. Both sizes are only
                // assigned when they change, so the panel does not lay out again on every tick.
                Int32 n_autoScrollMinSizeHeight= this.markerList.Count * this.fontSize;
                    
                if (n_autoScrollMarginHeight != pnlWindow.AutoScrollMargin.Height)
                {
                    pnlWindow.AutoScrollMargin      = new Size(0, n_autoScrollMarginHeight);
                }
                if (n_autoScrollMinSizeHeight != pnlWindow.AutoScrollMinSize.Height)
                {
                    pnlWindow.AutoScrollMinSize     = new Size(0, n_autoScrollMinSizeHeight);
                }
 
    
                selMarker     = null;
                // Rows start above the panel by the scroll amount. A row is drawn only while its
                // position is above -fontSize, that is, at least partly visible.
                n_winOffset   = -pnlWindow.VerticalScroll.Value;

                // LAST_ON_TOP walks the list from its end, so the last marker appears first. Every
                // other mode handled here walks it from the start.
                if (VIEW_MODE.VERTICAL_LAST_ON_TOP == this.ViewMode)
                {
                for (Int32 i = this.markerList.Count - 1; i >= 0; i--)
                {
                    Marker marker = (Marker)this.markerList[i];
                    if (marker.Show)
                    {
                        if (n_winOffset > -this.fontSize)
                        {
                            // The x position equals the font height, which leaves room at the left
                            // for the passed-marker square.
                            ShowMarker(g,marker,   fontMarker.Height,n_winOffset, ref selMarker);
                            if (this.ShowCurrentMarker)
                            {
                                TimeSpan ts    = marker.TimeOffset;
                                if (ts <= this.offset.TimeOffset)
                                {
                                    // The square is half the font height on each side and sits a
                                    // quarter of the font height in from the row's corner.
                                    this.offScreenDC.FillRectangle(this.penOffset.Brush,quarterSize,
                                        n_winOffset+quarterSize, halfSize,halfSize);
                                }
                            }
                        }
                        // Only shown markers take up a row, so hidden markers leave no gaps.
                        n_winOffset += this.fontSize;
                    }
                    // The loop stops once the row position passes the scroll value plus the panel
                    // height, so rows below the view are not drawn.
                    if (n_winOffset > pnlWindow.VerticalScroll.Value + pnlWindow.Height) break;
                }
                }

                else
                {
                for (Int32 i = 0; i < this.markerList.Count; i++)
                {
                    Marker marker = (Marker)this.markerList[i];
                    if (marker.Show)
                    {
                        if (n_winOffset > -this.fontSize)
                        {
                            ShowMarker(g, marker, fontMarker.Height, n_winOffset, ref selMarker);
                            if (this.ShowCurrentMarker)
                            {
                                TimeSpan ts    = marker.TimeOffset;
                                if (ts <= this.offset.TimeOffset)
                                {
                                    this.offScreenDC.FillRectangle(this.penOffset.Brush,quarterSize,
                                        n_winOffset+quarterSize, halfSize,halfSize);
                                }
                            }
                        }
                        n_winOffset += this.fontSize;
                    }
                    if (n_winOffset > pnlWindow.VerticalScroll.Value + pnlWindow.Height) break;
                }
                }
                // During a drag the selection stays on the dragged marker. Otherwise it becomes
                // whatever this pass hit, or null.
                if (false == this.b_moveMarker)
                {
                    selectedMarker = selMarker;
                }
            }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Invalidate display
        /// </summary>
        private void InvalidateHorizontal(System.Drawing.Graphics g)        
        {
            // Draws in this order: selections, splits with their enter and leave events, the zoom
            // bar and range text, marker labels, the offset line, and the offset tick in the track
            // bar. Later items are drawn over earlier ones.
            try
            {
                DateTime dtL, dtR;
                TimeSpan ts,ts2;
                Int32 n_win, n_width;
                Int32 x, y;
                Int32 n_winMax, n_winLeft, n_winRight;
                TimeSpan tsWinMin, tsWinMax=new TimeSpan(0);
                // format and string alignment (center)
                System.Drawing.StringFormat format = new System.Drawing.StringFormat();

                // The window in milliseconds from Minimum, converted both to spans and to absolute
                // times, so markers can be compared either way.
                this.GetParams(out n_winMax, out n_winLeft, out n_winRight);
                tsWinMin= new TimeSpan(0,0,0,0,n_winLeft);
                tsWinMax= new TimeSpan(0,0,0,0,n_winRight);
                dtL     = Minimum.Add(tsWinMin);
                dtR     = Minimum.Add(tsWinMax);

                /// Show all selections
                int selCount = 0;
                foreach (Selection selection in this.selectionList)
                {
                    /// Activate existing selection if offset is in the selection area
                    if (selection.Left != selection.Right)
                    {
                        // Hook: the first selection of non-zero width that contains the offset is
                        // remembered. When the offset leaves that selection, the control asks,
                        // through OnOffsetChanged, for the Left of the next selection, wrapping to
                        // the first. With selections of 10–20 s and 40–50 s, passing 20 s requests
                        // 40.
                        if (null == this.offsetHook)
                        {
                            if (this.offset.TimeOffset.TotalMilliseconds >= selection.Left &&
                                this.offset.TimeOffset.TotalMilliseconds <= selection.Right)
                            {
                                this.offsetHook = selection;
                            }
                        }
                        else if (selection == this.offsetHook && 
                                (this.offset.TimeOffset.TotalMilliseconds <  selection.Left ||
                                 this.offset.TimeOffset.TotalMilliseconds >  selection.Right))
                        {
                            if (selCount+1 < this.selectionList.Count)
                                NotifyOffsetChanged(((Selection)this.selectionList[selCount+1]).Left/1000);
                            else
                                NotifyOffsetChanged(((Selection)this.selectionList[0]).Left/1000);
                            this.offsetHook = null;
                        }
                    }
                    
                    /// Check the selection
                    if (n_winLeft != n_winRight)
                    {
                        if (selection.Left  >= n_winLeft || 
                            selection.Right >= n_winLeft || 
                            selection.Left  <= n_winLeft || selection.Right <= n_winRight)
                        {
                            // Both ends are clipped to the window and made relative to its left
                            // edge. For a window of 10000–20000 and a selection of 15000–30000,
                            // the ends become 5000 and 10000.
                            Int32 left = selection.Left > n_winLeft ? selection.Left - n_winLeft : 0;
                            Int32 right= selection.Right < n_winRight? selection.Right - n_winLeft : n_winRight-n_winLeft;
                            switch (this.viewMode)
                            {
                                case VIEW_MODE.HORIZONTAL:
                                    // Relative milliseconds are scaled to pixels. On a panel 555
                                    // pixels wide, those ends become 277 and 555, and the fill
                                    // sits below the track bar band.
                                    left   = (Int32)((double)pnlWindow.Width * left / (n_winRight-n_winLeft));
                                    right  = (Int32)((double)pnlWindow.Width * right/ (n_winRight-n_winLeft));
                                    if (right-left > 0)
                                        offScreenDC.FillRectangle(this.penSelection.Brush,left,trackBarHeight, 
                                            right-left,pnlWindow.Height-trackBarHeight);
                                    break;
                                case VIEW_MODE.VERTICAL_SCALED_HEIGHT:
                                case VIEW_MODE.VERTICAL_SCALED_TIME:
                                    // In the scaled vertical views, the same fractions are applied
                                    // to the panel height, and the fill spans the width minus a
                                    // track-bar-sized margin.
                                    left  = (Int32)((double)pnlWindow.Height * left / (n_winRight-n_winLeft));
                                    right = (Int32)((double)pnlWindow.Height * right/ (n_winRight-n_winLeft));
                                    if (right-left > 0)
                                        offScreenDC.FillRectangle(this.penSelection.Brush,0,left, 
                                            pnlWindow.Width-trackBarHeight,right-left);
                                    break;
                            }
                        }
                    }
                    selCount++;
                }

                /// Show all splittings
                if (this.splitList != null && 
                    this.splitList.Count > 0)
                {
                int fontHeight        = fontZoom.Height;
                int quarterFontHeight = fontZoom.Height/2;

                n_width = 0;
                // Split segments are drawn in a band one zoom-font line high at the bottom of the
                // panel.
                n_win   = pnlWindow.Height - fontHeight;
                foreach (Selection split in this.splitList)
                {
                    // The range is half-open. At an exact boundary only the later segment counts
                    // as entered, so adjacent segments never hold the offset at the same time.
                    if (offset.TimeOffset.TotalMilliseconds >= split.Left && 
                        offset.TimeOffset.TotalMilliseconds <  split.Right)
                    {
                        if (false == split.Entered)
                        {
                            split.Entered = true;
                            // These events are raised from inside the redraw, on the UI thread,
                            // while Invalidate holds the marker list lock.
                            if (this.eventOnSplitEnter != null)
                            {
                                OnSplitEventArgs args = new OnSplitEventArgs(split);
                                this.eventOnSplitEnter(this, args);
                            }
                        }
                    }
                    else
                    {
                        if (true == split.Entered)
                        {
                            split.Entered = false;
                            if (this.eventOnSplitLeave != null)
                            {
                                OnSplitEventArgs args = new OnSplitEventArgs(split);
                                this.eventOnSplitLeave(this, args);
                            }
                        }
                    }

                    // True when the segment starts inside the window, ends inside it, or covers it
                    // entirely.
                    if (split.Left >= n_winLeft && split.Left < n_winRight  ||
                        split.Right >=n_winLeft && split.Right< n_winRight  ||
                        split.Left  < n_winLeft && split.Right>=n_winRight)
                    {
                        Int32 left = split.Left > n_winLeft ? split.Left - n_winLeft : 0;
                        Int32 right= split.Right < n_winRight? split.Right - n_winLeft: n_winRight-n_winLeft;
                        left  = (Int32)((double)pnlWindow.Width * left / (n_winRight-n_winLeft));
                        right = (Int32)((double)pnlWindow.Width * right/ (n_winRight-n_winLeft));

                        // The segment holding the offset is filled. All others are outlined.
                        if (split.Entered == true)
                            offScreenDC.FillRectangle(this.penSplit.Brush,left,n_win,right-left,fontHeight);
                        else
                        offScreenDC.DrawRectangle(this.penSplit,left,n_win,right-left,fontHeight-1);
                        n_width = right;
                    }
                }

                }

                // A zero-length range, for example right after Start in current-time mode, skips
                // everything from here on, so no scaling divides by zero.
                if (n_winMax != 0)
                {
                // The zoom bar shows the window's share of the whole range. For 60000 ms total, a
                // window of 20000–30000 and a width of 555, it runs from about 185 to 277.
                double left   = (double)pnlWindow.Width *  n_winLeft / n_winMax;
                double right  = (double)pnlWindow.Width *  n_winRight/ n_winMax;
                offScreenDC.FillRectangle(this.penZoomBar.Brush, (Int32)left,0, (Int32)(right-left-1), trackBarHeight);

                format.Alignment  = StringAlignment.Center;
                offScreenDC.DrawString(TimeLine.FormatTimeString(dtL) + " - " + TimeLine.FormatTimeString(dtR), this.fontZoom, 
                    penZoomText.Brush,(float)((left + right) / 2), 5, format);

                n_width   = 0;
                ts2 = dtR - dtL;

                if (ViewMode == VIEW_MODE.HORIZONTAL)
                {
                    // Horizontal labels cycle through this many rows under the track bar, which
                    // spreads out neighbouring markers. For a height of 127, a track bar of 10 and
                    // fontSize 8, (127-20-8)/9 gives 11 rows.
                    n_win     = (pnlWindow.Height - (10+trackBarHeight) - fontSize) / (fontSize+1);
                }
                else
                {
                    // The scaled vertical views count the markers in the window.
                    // VERTICAL_SCALED_HEIGHT divides by this count, which is used only when a
                    // marker is in the window, so the count is never zero there.
                    n_win = 0;
                    // Count markers
                    foreach (Marker marker in markerList)
                    {
                        if (this.MarkerIsInWindow(marker, dtL, dtR, tsWinMin, tsWinMax)) n_win++;
                    }
                }

                Marker selMarker = null;
                Int32 n_markerCounter = 0;
                foreach (Marker marker in markerList)
                {
                    if ( marker.Show && this.MarkerIsInWindow(marker, dtL, dtR, tsWinMin, tsWinMax) )
                    {
                        // The marker's distance from the window start, measured in whichever clock
                        // UseMarkerOffset selects.
                        if (UseMarkerOffset)
                            ts = marker.TimeOffset - tsWinMin;
                        else
                            ts = marker.DateTime   - dtL;

                        // A mode with no case here leaves the label at -1000, -1000, outside the
                        // panel.
                        x = -1000;
                        y = -1000;
                        switch (ViewMode)
                        {
                            case VIEW_MODE.HORIZONTAL:
                                if (0 == ts2.Ticks)
                                    x = pnlWindow.Width / 2;
                                else
                                    x = (Int32)(ts.Ticks * pnlWindow.Width / ts2.Ticks);
                                // The row is n_width, which cycles from 0 to n_win-1 as labels are
                                // placed.
                                y = 10+trackBarHeight+(fontSize+1)*n_width;
                                break;
                            case VIEW_MODE.VERTICAL_SCALED_HEIGHT:
                                x = 10;
                                // Evenly spaced by order, not by time. A 127-pixel panel with
                                // fontSize 8 and 5 markers steps 119/5 = 23 pixels.
                                y = 10+trackBarHeight+(((pnlWindow.Height-fontSize)/n_win)*n_markerCounter);
                                break;
                            case VIEW_MODE.VERTICAL_SCALED_TIME:
                                x = 10;
                                if (0 == ts2.Ticks)
                                    y = pnlWindow.Height / 2;
                                else
                                    y = 10+trackBarHeight+(Int32)(ts.Ticks * (pnlWindow.Height-10-trackBarHeight) / ts2.Ticks);
                                break;
                        }

                        n_width++;
                        // Wraps the row counter. When n_win is 0 or negative, it resets on every
                        // marker and all labels share row 0.
                        if (n_width >=  n_win) n_width=0;

                        this.ShowMarker(g, marker, x, y, ref selMarker);
                        n_markerCounter++;
                    }
                }
                // Same rule as in the vertical list: a drag keeps its marker selected.
                if (false == this.b_moveMarker)
                {
                    selectedMarker = selMarker;
                }

                // && binds tighter than ||, so the horizontal view always draws the offset, and
                // VERTICAL_SCALED_TIME draws it only with ShowOffset.
                if (ViewMode == VIEW_MODE.HORIZONTAL || ViewMode == VIEW_MODE.VERTICAL_SCALED_TIME && ShowOffset == true)
                {
                    if (offset.DateTime >= dtL && offset.DateTime <= dtR)
                    {
                        // Once the offset is back in the window, OFFSET docking resumes after a
                        // track bar drag had switched it off.
                        if (dockingMode == DOCKING_MODE.OFFSET) dockingModeActual = DOCKING_MODE.OFFSET;

                        ts = offset.DateTime.Subtract(dtL);
                        switch (viewMode)
                        {
                            case VIEW_MODE.HORIZONTAL:
                                if (0 == ts2.Ticks)
                                    x = pnlWindow.Width  / 2;
                                else
                                    x  = (Int32)(ts.Ticks * pnlWindow.Width  / ts2.Ticks);
                                // A full-height line below the track bar, with the offset written
                                // vertically at half the panel's height.
                                offScreenDC.DrawLine(this.penOffset, x, trackBarHeight, x, pnlWindow.Height-2);

                                format.FormatFlags = StringFormatFlags.DirectionVertical;
                                offScreenDC.DrawString(FormatSpanString(offset.TimeOffset),fontMarker,
                                                       this.penOffset.Brush,x,pnlWindow.Height/2,format);
                                break;
                            default:
                                if (0 == ts2.Ticks)
                                    y = pnlWindow.Height / 2;
                                else
                                    y  = (Int32)(ts.Ticks * pnlWindow.Height / ts2.Ticks);
                                // In the vertical case the offset is a horizontal line, shifted
                                // down by the track bar band.
                                y += this.trackBarHeight;
                                offScreenDC.DrawLine(this.penOffset, 0, y, pnlWindow.Width, y);
                                offScreenDC.DrawString(FormatSpanString(offset.TimeOffset),fontMarker,
                                                       this.penOffset.Brush,pnlWindow.Width/2,y);
                                break;
                        }
                    }
                    // The track bar tick always uses the whole range, whatever the zoom, so it
                    // shows where the offset lies overall.
                    if (offset.DateTime >= Minimum && offset.DateTime <= Maximum)
                    {
                        ts2    = Maximum.Subtract(Minimum);
                        ts     = offset.DateTime - Minimum;
                        if (0 == ts2.Ticks)
                            x = pnlWindow.Width  / 2;
                        else
                            x  = (Int32)(ts.Ticks * pnlWindow.Width  / ts2.Ticks);
                        offScreenDC.DrawLine(this.penOffset, x, 0, x, trackBarHeight);
                    }
                }
                }
            }
            catch (Exception) {}
        }

        /// <summary>
        /// Refresh timeline display
        /// </summary>
        private void Invalidate()
        {
            // The one place the panel is updated: it clears the bitmap, draws the content when
            // running, and copies the bitmap to the panel. Calls inside this class reach this
            // private method, not Control.Invalidate.
            try
            {
                if (this.markerList == null) return;

                // The marker list stays locked for the whole redraw, including the split events
                // raised during it.
                lock (this.markerList)
                {
                    // Nothing can be drawn until the first panel Resize has created the bitmap.
                    if (offScreenDC == null || offScreenBmp == null) return;

                    Graphics g  = pnlWindow.CreateGraphics();
                    if (g == null) return;

                    offScreenDC.FillRectangle(this.penBack.Brush,0,0,pnlWindow.Width,pnlWindow.Height);

                    if (running)
                    {
                        // The two LAST_ON list modes use the vertical list drawing. HORIZONTAL and
                        // both scaled vertical views use the horizontal routine, which handles all
                        // three.
                        if (VIEW_MODE.VERTICAL_LAST_ON_BOTTOM == ViewMode || VIEW_MODE.VERTICAL_LAST_ON_TOP == ViewMode)
                        {
                            InvalidateVertical(g);
                        }
                        else
                        {
                            InvalidateHorizontal(g);
                        }
                    }
                    // The Graphics object is created and disposed on every redraw. The bitmap is
                    // one pixel larger than the panel on each side.
                    g.DrawImage(offScreenBmp,0,0);
                    g.Dispose();
                }
            }
            catch (Exception e2) { iTimeLine.Error(e2); }
        }

        /// <summary>
        /// The value is in whole seconds; callers divide milliseconds by 1000 before calling.
        /// </summary>
        private void NotifyOffsetChanged(Int32 offset)
        {
            try
            {
                if (this.eventOnOffsetChanged == null) return;
                OnOffsetChangedEventArgs args = new OnOffsetChangedEventArgs(offset);
                this.eventOnOffsetChanged(this, args);
            }
            catch (Exception e2) { iTimeLine.Error(e2); }
        }

        /// <summary>
        /// Mouse down on the time line
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void pnlWindow_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            try
            {
            // A press in the track bar band is handled only as scrolling. A left press breaks any
            // docking and calls MouseMove at once, so the window jumps to the pointer before any
            // dragging.
            if (e.Y <= this.trackBarHeight)
            {
                if (MouseButtons.Left == e.Button)
                {
                    b_scroll           = true;
                    dockingModeActual  = DOCKING_MODE.NONE;

                    pnlWindow_MouseMove(sender,e);
                }
                return;
            }
            /// if marker in focus
            if (this.selectedMarker != null)
            {
                // The selected marker comes from the last redraw's hit test. A right press on it
                // starts a drag only in the horizontal view with moving allowed. Any press on a
                // marker returns before selection editing.
                if (MouseButtons.Right == e.Button)
                {
                    if (VIEW_MODE.HORIZONTAL == viewMode)
                    {
                        if (this.allowMarkerMoving)
                        {
                            b_moveMarker       = true;
                            // Example: the pointer at 12300 ms on a marker at 12000 stores 300.
                            // When the pointer later reaches 15300, MouseMove moves the marker to
                            // 15000.
                            moveMarkerOffset   = this.mouseOffset - (Int32)this.selectedMarker.TimeOffset.TotalMilliseconds;
                        }
                    }
                }
                return;
            }

            /// if there is no marker: view selection (left) / offset (right)
            switch (userMode)
            {
                case USER_MODE.OFFSET:
                    break;

                case USER_MODE.SELECTION:
                    if (this.selectionList.ActiveSelection != null)
                    {
                        if (MouseButtons.Left == e.Button)
                        {
                            // A left press moves Left, a right press moves Right, and the other
                            // end follows when they cross, so Left never exceeds Right. With
                            // 5000–8000, a left press at 9000 gives 9000–9000.
                            this.selectionList.ActiveSelection.Left = this.mouseOffset;
                            if (this.selectionList.ActiveSelection.Left > this.selectionList.ActiveSelection.Right)
                            {
                                this.selectionList.ActiveSelection.Right = this.mouseOffset;
                            }
                        }
                        else
                        {
                            this.selectionList.ActiveSelection.Right = this.mouseOffset;
                            if (this.selectionList.ActiveSelection.Right < this.selectionList.ActiveSelection.Left)
                            {
                                this.selectionList.ActiveSelection.Left = this.mouseOffset;
                            }
                        }
                    }
                    break;
            }
            } catch (Exception e2) { iTimeLine.Error(e2); }
        }

        /// <summary>
        /// Mouse moves the the time line
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void pnlWindow_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // The centre from before this event, used to redraw only when the scroll actually
            // changes it.
            Int32 tmpCenter = this.center;
            try
            {
                mouseX = e.X;
                mouseY = e.Y;

                if (b_scroll == true)
                {
                        // Clamped to the panel, so dragging past an edge holds the window at the
                        // start or end of the range.
                        Int32  x  = mouseX < 0 ? 0 : mouseX;
                        x         = (x > pnlWindow.Width-1) ? pnlWindow.Width-1 : x;
                        double max= this.Maximum.Subtract(this.Minimum).TotalMilliseconds;

                        // x maps linearly from a window at the start (centre zoom/2) to a window
                        // at the end. For a 60000 ms range, zoom 10000, width 555 and x 277:
                        // 50000*277/555 = 24954, plus 5000, gives 29954.
                        this.center = (Int32)((max-zoom)*x/pnlWindow.Width) + zoom / 2;
                        if (this.center != tmpCenter)
                        {
                            tmpCenter = this.center;
                            Invalidate();
                        }
                }
                    
                Int32 total,left,right;
                // Recomputed after the scroll, so the pointer offset below uses the window just
                // shown.
                GetParams(out total,out left,out right);
                Int32   length     = right - left;
                switch (viewMode)
                {
                    case VIEW_MODE.HORIZONTAL:
                        // A fraction of the window width added to its left edge. A window at 20000
                        // that is 10000 long on a 555-pixel panel, with x 111, gives 22000.
                        mouseOffset      = left + (Int32)((double)e.X * length / pnlWindow.Width);
                        break;
                    default:
                        // The vertical views measure from below the track bar band and scale over
                        // the full panel height.
                        mouseOffset      = left + (Int32)((double)(e.Y-this.trackBarHeight) * length / pnlWindow.Height);
                        break;
                }
                this.lblMouse.Text =this.FormatSpanString(mouseOffset);

                if (true == this.b_moveMarker)
                {
                    if (this.selectedMarker != null)
                    {
                        // The marker keeps the grab distance from the pointer and is floored at 0
                        // ms.
                        Int32 h    = mouseOffset - moveMarkerOffset;
                        if (h < 0) h = 0;

                        // Only TimeOffset changes during a drag. The list is sorted once, on
                        // release.
                        this.selectedMarker.TimeOffset = new TimeSpan(0,0,0,0,h);
                    }
                }
            }
            catch (Exception e2) { iTimeLine.Error(e2); }
        }

        /// <summary>
        /// Mouse up on the time line
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void pnlWindow_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            try
            {
                // Releasing the left button ends track bar scrolling. Docking stays NONE until the
                // horizontal drawing restores OFFSET.
                if (MouseButtons.Left == e.Button)
                {
                    b_scroll = false;
                }

                if (MouseButtons.Right == e.Button)
                {
                    b_moveMarker = false;
                    // The sort puts the dragged marker into order by its new offset, which
                    // SplitByMarkers and the vertical list both follow.
                    this.markerList.SortByTimeOffset();
                }
            }
            catch (Exception e2) { iTimeLine.Error(e2); }
        }

        /// <summary>
        /// Mouse click on the time line
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void pnlWindow_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            try
            {
                // A left click on a hovered marker reports that marker's offset, truncated to
                // whole seconds.
                if (this.selectedMarker != null)
                {
                    if (MouseButtons.Left == e.Button)
                    {
                        this.NotifyOffsetChanged((Int32)this.selectedMarker.TimeOffset.TotalSeconds);
                    }
                }
                else
                {
                    if (VIEW_MODE.HORIZONTAL == this.ViewMode ||
                        VIEW_MODE.VERTICAL_SCALED_HEIGHT == this.ViewMode ||
                        VIEW_MODE.VERTICAL_SCALED_TIME == this.ViewMode)
                    {
                        switch (userMode)
                        {
                            case USER_MODE.OFFSET:
                                if (MouseButtons.Left == e.Button)
                                {
                                    // With no marker hit, OFFSET mode reports the pointer position
                                    // in whole seconds, for example 22000 ms becomes 22.
                                    this.NotifyOffsetChanged(this.mouseOffset/1000);
                                }
                                break;
                            case USER_MODE.SELECTION:
                                break;
                        }
                    }
                }
            }
            catch (Exception e2) { iTimeLine.Error(e2); }
        }

        /// <summary>
        /// Mouse double left click on the time line
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void pnlWindow_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            try
            {
                // Double-clicking a marker asks the host to edit it. Otherwise, in OFFSET mode in
                // the horizontal view, it asks for a new marker at the pointer's millisecond
                // offset.
                if (this.selectedMarker != null)
                {
                    if (MouseButtons.Left == e.Button && this.eventOnMarkerEdit != null && this.selectedMarker != null)
                    {
                        OnMarkerEditEventArgs args = new OnMarkerEditEventArgs(this.selectedMarker);
                        this.eventOnMarkerEdit(this, args);
                    }
                }
                else
                {
                    switch (userMode)
                    {
                        case USER_MODE.OFFSET:
                            if (MouseButtons.Left == e.Button && this.eventOnMarkerAdd != null && VIEW_MODE.HORIZONTAL == this.ViewMode)
                            {
                                OnMarkerAddEventArgs args = new OnMarkerAddEventArgs(mouseOffset);
                                this.eventOnMarkerAdd(this, args);
                            }
                            break;
                        case USER_MODE.SELECTION:
                            break;
                    }
                }
            } catch (Exception e2) { iTimeLine.Error(e2); }
        }

        /// <summary>
        /// Resize the the time line
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void pnlWindow_Resize(object sender, System.EventArgs e)
        {
            // Create new offscreen support
            try
            {
                // Replaced on every resize so that drawing matches the panel size. The bitmap and
                // Graphics from before are simply overwritten.
                offScreenBmp       = new System.Drawing.Bitmap(pnlWindow.Width + 1,pnlWindow.Height + 1);
                offScreenDC        = System.Drawing.Graphics.FromImage((Image)offScreenBmp);
            } catch (Exception e2) { iTimeLine.Error(e2); }
             
        }

        private void pnlWindow_Scroll(object sender, System.Windows.Forms.ScrollEventArgs e)
        {
            // Redraws on scrolling, so the vertical list follows the new scroll position at once
            // instead of waiting for the next tick.
            Invalidate();
        }

        protected override void Dispose( bool disposing )
        {
            // The components container is disposed first, then the refresh timer, and base.Dispose
            // runs in every case.
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
                // the refresh timer is no component: it would go on drawing a disposed panel
                if (timer != null) timer.Dispose();
            }
            base.Dispose( disposing );
         }
        #endregion
        #region Components initialization
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblMaximum = new System.Windows.Forms.Label();
            this.lblMinimum = new System.Windows.Forms.Label();
            this.pnlWindow = new System.Windows.Forms.Panel();
            this.lblMouse = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblMaximum
            // 
            this.lblMaximum.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblMaximum.ForeColor = System.Drawing.Color.White;
            this.lblMaximum.Location = new System.Drawing.Point(479, 0);
            this.lblMaximum.Name = "lblMaximum";
            this.lblMaximum.Size = new System.Drawing.Size(71, 20);
            this.lblMaximum.TabIndex = 10;
            this.lblMaximum.Text = "Maximum";
            this.lblMaximum.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblMinimum
            // 
            this.lblMinimum.ForeColor = System.Drawing.Color.White;
            this.lblMinimum.Location = new System.Drawing.Point(1, 0);
            this.lblMinimum.Name = "lblMinimum";
            this.lblMinimum.Size = new System.Drawing.Size(100, 20);
            this.lblMinimum.TabIndex = 9;
            this.lblMinimum.Text = "Minimum";
            this.lblMinimum.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // pnlWindow
            // 
            this.pnlWindow.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                        | System.Windows.Forms.AnchorStyles.Left) 
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlWindow.AutoScroll = true;
            this.pnlWindow.BackColor = System.Drawing.Color.Black;
            this.pnlWindow.Location = new System.Drawing.Point(0, 23);
            this.pnlWindow.Name = "pnlWindow";
            this.pnlWindow.Size = new System.Drawing.Size(555, 127);
            this.pnlWindow.TabIndex = 11;
            this.pnlWindow.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pnlWindow_MouseMove);
            this.pnlWindow.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.pnlWindow_MouseDoubleClick);
            this.pnlWindow.Scroll += new System.Windows.Forms.ScrollEventHandler(this.pnlWindow_Scroll);
            this.pnlWindow.MouseClick += new System.Windows.Forms.MouseEventHandler(this.pnlWindow_MouseClick);
            this.pnlWindow.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pnlWindow_MouseDown);
            this.pnlWindow.Resize += new System.EventHandler(this.pnlWindow_Resize);
            this.pnlWindow.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pnlWindow_MouseUp);
            // 
            // lblMouse
            // 
            this.lblMouse.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.lblMouse.ForeColor = System.Drawing.Color.White;
            this.lblMouse.Location = new System.Drawing.Point(225, 0);
            this.lblMouse.Name = "lblMouse";
            this.lblMouse.Size = new System.Drawing.Size(100, 20);
            this.lblMouse.TabIndex = 12;
            this.lblMouse.Text = "Mouse";
            this.lblMouse.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // TimeLine
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Black;
            this.Controls.Add(this.lblMouse);
            this.Controls.Add(this.pnlWindow);
            this.Controls.Add(this.lblMaximum);
            this.Controls.Add(this.lblMinimum);
            this.Name = "TimeLine";
            this.Size = new System.Drawing.Size(555, 150);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
