/*
 * Shows a routing grid of inputs (rows) against outputs (columns) in a WinForms panel, and lets
 * the mouse toggle the links at their crossings. ReadConfig fills the layout settings and both
 * port lists from XML, and AddLink, RemoveLink and ClearLinkList change the links under a lock on
 * the link list. Resize turns the port counts and cell-size settings into pixel row heights and
 * column widths and creates an off-screen bitmap. A timer and each mouse move call the private
 * Invalidate, which draws links, labels, grid and cursor into that bitmap and copies it to the
 * panel. Initialize must come first because every caught error is passed to the IMatrix it stores,
 * and Start must follow the adding of ports so that Resize lays them out.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using System.Xml;


namespace ralririx.src
{
    /// <summary>
    /// The grid sits below a top band OutputHeaderSize pixels tall and right of a left band
    /// InputHeaderSize pixels wide. The cell for input row i and output column j has its top-left
    /// corner at (InputHeaderSize + j * column width, OutputHeaderSize + i * row height). Row
    /// height and column width are m_inputSize and m_outputSize, which only Resize sets.
    /// </summary>
    public class Matrix : System.Windows.Forms.UserControl
    {
        // interface to the parent
        private IMatrix m_iMatrix;

        // true if multiple inputs for one output are allowed
        private bool m_allowMultiInputOnOutput;

        // true if multiple outputs for one input are allowed
        private bool m_allowMultiOutputOnInput;

        // timer for refrehing the display
        private System.Windows.Forms.Timer m_timer;

        // true when the matrix is able to be displayed
        private bool m_b_running;

        // input name header size
        private int m_inputHeaderSize;
        // input cell size
        private int m_inputCellSize = 20;          // default value. Others are set by the XML
        // input cell height
        private int m_inputSize;
        // input font size
        private int m_inputFontSize;
        // input font
        private Font m_inputFont;

        // output header size
        private int m_outputHeaderSize;
        // output cell size
        private int m_outputCellSize = 20;         // default value. Others are set by the XML
        // output cell width
        private int m_outputSize;
        // output font size
        private int m_outputFontSize;
        // output font
        private Font m_outputFont;

        // cursor font size
        private int m_cursorFontSize;
        // cursor font 
        private Font m_cursorFont;
        // mouse x position
        int m_mouseX;
        // mouse y position
        int m_mouseY;

        // pen for "on" links
        private Pen m_penLinkOn;
        // pen for "off" links
        private Pen m_penLinkOff;
        // pen for "wait" links
        private Pen m_penLinkWait;
        // pen for matrix background
        private Pen m_penBack;
        // pen for inputs
        private Pen m_penInput;
        // pen for outputs
        private Pen m_penOutput;
        // pen for cursor link
        private Pen m_penCursor;
        // pen for matrix cells
        private Pen m_penMatrix;

        // the points (links) between inputs and outputs
        private LinkList m_linkList;
        // the list of inputs
        private PortList m_inputList;
        // the list of ouputs
        private PortList m_outputList;

        // input name under the mouse
        private Port m_selectedInput;
        // output name under the mouse
        private Port m_selectedOutput;

        // off screen device context
        Graphics m_offScreenDC;
        // off screen picture
        Bitmap m_offScreenBmp;

        // off screen picture file name 
        private String m_imageFile;

        // true to update image
        private bool m_b_updateImage;

        // A link has been added in the matrix display
        public event EventHandler OnLinkAdded;

        // A link has been removed in the matrix display
        public event EventHandler OnLinkRemoved;

        // A new image is ready to be saved
        public event EventHandler OnImageReady;


        // true to enable multiple inputs on the same output
        public bool AllowMultiInputOnOutput
        { 
            // Only the mouse-click handler reads this flag. When it is false, a click first
            // removes every other link on the clicked output. Links added through AddLink are not
            // checked against it.
            get { return m_allowMultiInputOnOutput; } 
            set { m_allowMultiInputOnOutput = value; } 
        }

        // true to enable multiple outputs on the same input
        public bool AllowMultiOutputOnInput
        {
            // Only the mouse-click handler reads this flag. When it is false, a click first
            // removes every other link from the clicked input.
            get { return m_allowMultiOutputOnInput; }
            set { m_allowMultiOutputOnInput = value; }
        }


        // background 'on' color
        public Color ColorBack 
        { 
            // Each color setter swaps in a new Pen. Drawing uses that pen's Brush for fills, so
            // the change appears on the next frame. The background color both clears the bitmap
            // and draws the cursor text.
            get { return m_penBack.Color; }
            set { m_penBack = new Pen(value); }
        }

        // link 'on' color
        public Color ColorLinkOn 
        { 
            get { return m_penLinkOn.Color; }
            set { m_penLinkOn = new Pen(value); }
        }

        // link 'off' color
        public Color ColorLinkOff
        {
            get { return m_penLinkOff.Color; }
            set { m_penLinkOff = new Pen(value); }
        }

        // link 'wait' color
        public Color ColorLinkWait
        {
            get { return m_penLinkWait.Color; }
            set { m_penLinkWait = new Pen(value); }
        }

        // input 'on' color
        public Color ColorInput
        {
            get { return m_penInput.Color; }
            set { m_penInput = new Pen(value); }
        }
        // output 'on' color
        public Color ColorOutput
        {
            get { return m_penOutput.Color; }
            set { m_penOutput = new Pen(value); }
        }


        // sets the input header size (in pixels)
        public int InputHeaderSize { 
            // The width of the left band that holds the right-aligned input names. It is the x
            // origin of column 0, and a change reaches the bitmap size only at the next Resize.
            get { return m_inputHeaderSize; }
            set { m_inputHeaderSize = value; } }

        // sets the output header size (in pixels)
        public int OutputHeaderSize { 
            // The height of the top band that holds the vertical output names. It is the y origin
            // of row 0, and a change reaches the bitmap size only at the next Resize.
            get { return m_outputHeaderSize; }
            set { m_outputHeaderSize = value; } }

        // gets the link list
        public LinkList LinkList { get { return m_linkList; } }
        // gets the input list
        public PortList InputList { get { return m_inputList; } }
        // gets the output list
        public PortList OutputList { get { return m_outputList; } }

        // gets/sets the off screen picture file
        public string ImageFile
        {
            get 
            {
                // A null value turns off saving the picture. Otherwise the drawing code writes it
                // to this path whenever m_b_updateImage is set.
                return m_imageFile;
            }
            set
            {
                m_imageFile = value;
            }
        }
        
        // gets the image as an off screen bitmap
        public Bitmap Image
        {
            get 
            {
                Bitmap Image;
                
                // Holding the same lock that the drawing code holds for a whole frame means the
                // copy is never taken from a half-drawn bitmap. Invalidate reads this property
                // while it already holds the lock, and that works because Monitor locks are
                // re-entrant on one thread.
                lock(m_linkList) 
                {
                    // Returns a separate bitmap covering the full off-screen image, so the caller
                    // can keep or save it while later frames overwrite the original.
                    Image = (Bitmap)m_offScreenBmp.Clone(new Rectangle(0, 0, m_offScreenBmp.Width, m_offScreenBmp.Height),
                        PixelFormat.Undefined);
                }
                
                return Image;
            }
        }

        // matrix lines color
        public Color ColorMatrix 
        {
            get { return m_penMatrix.Color; }
            set 
            { 
                m_penMatrix = new Pen(value);
                // Grid lines are the only thing drawn with a pen's width (DrawLine). The other
                // pens are used only through their Brush.
                m_penMatrix.Width = 1;
            }
        }

        // cursor color 
        public Color ColorCursor
        {
            get { return m_penCursor.Color; }
            set 
            { 
                m_penCursor = new Pen(value);
                m_penCursor.Width = 2;
            }
        }

        
        // refresh interval in milliseconds
        public int RefreshInterval
        {
            get 
            {
                try
                {
                    // If the timer read fails, the error goes to IMatrix and the property returns
                    // 0.
                    return m_timer.Interval;
                }
                catch (Exception x)
                {
                    m_iMatrix.Error(x);
                }

                return 0;
            }

            set
            {
                try
                {
                    // Windows Forms timers reject intervals below 1 with an exception, which is
                    // caught here and reported, so the old interval stays.
                    m_timer.Interval = value;
                }
                catch (Exception x)
                {
                    m_iMatrix.Error(x);
                }
            }
        }


        // input font size
        public int InputFontSize
        {
            get { return m_inputFontSize; }
            set
            {
                m_inputFontSize = value;
                // The font is measured in pixels so that the label centring in Invalidate can
                // subtract the font size directly from the row height. For example, a 20-pixel row
                // and a 12-pixel font give a 4-pixel top offset.
                m_inputFont = new Font("Courier New", m_inputFontSize, FontStyle.Regular, GraphicsUnit.Pixel);
            }
        }

        // output font size
        public int OutputFontSize
        {
            get { return m_outputFontSize; }
            set
            {
                m_outputFontSize = value;
                m_outputFont = new Font("Courier New", m_outputFontSize, FontStyle.Regular, GraphicsUnit.Pixel);
            }
        }

        // cursor font size
        public int CursorFontSize
        {
            get { return m_cursorFontSize; }
            set
            {
                m_cursorFontSize = value;
                m_cursorFont = new Font("Courier New", m_cursorFontSize, FontStyle.Regular, GraphicsUnit.Pixel);
            }
        }

        // set the input cell height (in pixels)
        public int InputCellSize { 
            // Sets the row height rule Resize uses. A negative value means the input font size,
            // zero means the free panel height divided by the input count, and a positive value is
            // taken as pixels.
            get { return m_inputCellSize; }
            set { m_inputCellSize = value; } }

        // sets the output cell width (in pixels)
        public int OutputCellSize { 
            // Sets the column width rule Resize uses. A negative value means the output font size,
            // zero means the free panel width divided by the output count, and a positive value is
            // taken as pixels.
            get { return m_outputCellSize; }
            set { m_outputCellSize = value; } }

        // constructor
        public Matrix()
        {
            InitializeComponent();
            
            // initial values
            try
            {
                // The setters are used instead of the fields so that each one also builds its
                // Courier New pixel font.
                InputFontSize = 12;
                OutputFontSize = 12;
                CursorFontSize = 12;

                m_offScreenDC = null; 
                m_offScreenBmp = null;

                // Starting with the flag set makes the first frame drawn after ImageFile is
                // assigned save a picture, even before any link change.
                m_b_updateImage = true;

                // can be overridden
                ColorBack = Color.Black;
                ColorLinkOn = Color.Green;
                ColorLinkOff = Color.Red;
                ColorLinkWait = Color.Orange;
                ColorInput = Color.White;
                ColorOutput = Color.White;
                ColorCursor = Color.LightGray;
                ColorMatrix = Color.FromArgb(70, 70, 70);
                // Both headers default to 200 pixels, so the grid starts at (200, 200) until the
                // config changes that.
                InputHeaderSize = 200;
                OutputHeaderSize = 200;

                // not running if it must be started
                m_b_running = false;

                m_timer = new System.Windows.Forms.Timer();
                // A 500 ms tick redraws the whole matrix twice a second. This lets link state
                // changes made through AddLink appear without mouse activity.
                m_timer.Interval = 500;
                m_timer.Tick += new EventHandler(m_timer_Tick);

                // The three lists are built here while m_iMatrix is still unset, because
                // Initialize is what assigns it.
                m_linkList = new LinkList(m_iMatrix);
                m_inputList = new PortList(m_iMatrix);
                m_outputList = new PortList(m_iMatrix);

                m_selectedInput = null;
                m_selectedOutput = null;

                OnLinkAdded = null;
                OnLinkRemoved = null;
                OnImageReady = null;

                m_mouseX = 0;
                m_mouseY = 0;
            }
            catch (Exception x)
            {
                throw x;
            }
        }

        // initialize the component
        public void Initialize(IMatrix iMatrix)
        {
            m_iMatrix = iMatrix;

            // Resize runs once here with whatever ports exist. Ports read later are laid out by
            // Start or by the next panel resize.
            try
            {
                // recompute the size matrix
                Resize();
            }
            catch (Exception x)
            {
                m_iMatrix.Error(x);
            }
        }

        // get the string value of an XML node
        public string GetXMLString(XmlNode node, string def)
        {
            try
            {
                // A missing node yields the caller's default. This lets config elements that are
                // not there fall back to the current property values.
                if (node == null)
                {
                    return def;
                }
                // An empty element such as <name/> gives an empty string here, not the default.
                // Only a missing node uses def.
                if (node.InnerText != null)
                {
                    return node.InnerText;
                }
            }
            catch
            {
            }

            return def;
        }

        // get the int value of a node
        public int GetXMLInt(XmlNode node, int min, int max, int def)
        {
            try
            {
                int i;
                string s;

                if (node == null)
                {
                    return def;
                }

                // The default is passed as text, so an unreadable value parses back to def. An
                // out-of-range value also gives def; for example, a font size of 50 with range
                // 6–40 keeps the old size.
                s = GetXMLString(node, def.ToString());
                if (!int.TryParse(s, out i) || i < min || i > max)
                {
                    return def;
                }

                return i;
            }
            catch
            {
            }

            return def;
        }

        // get the int value of an attribute
        public int GetXMLAttributeInt(XmlNode node, string name, int def)
        {
            try
            {
                XmlAttribute attr = node.Attributes[name];

                if (attr != null)
                {
                    int val = def;
                    // int.TryParse writes 0 to val when parsing fails. A present but unparsable
                    // attribute therefore returns 0, and def applies only when the attribute is
                    // missing or the lookup throws.
                    int.TryParse(attr.InnerText, out val);
                    return (val);
                }
            }
            catch { }

            return def;
        }


        // read the XML config file
        public bool ReadConfig(string configFile)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, loading does not fetch external DTDs or entities named by the
                // file.
                doc.XmlResolver = null;
                doc.Load(configFile);

                XmlElement elt = doc.DocumentElement;

                // Each setting passes its current property value as the default. Missing or
                // out-of-range entries keep what the constructor or an earlier call set.
                InputHeaderSize = GetXMLInt(elt.SelectSingleNode("config/input/headersize"), 20, 400, InputHeaderSize);
                // The lower limit of -1 allows the "use font size" and "share the panel evenly"
                // cell rules described for InputCellSize.
                InputCellSize = GetXMLInt(elt.SelectSingleNode("config/input/cellsize"), -1, 400, InputCellSize);
                InputFontSize = GetXMLInt(elt.SelectSingleNode("config/input/fontsize"), 6, 40, InputFontSize);
                OutputHeaderSize = GetXMLInt(elt.SelectSingleNode("config/output/headersize"), 20, 400, OutputHeaderSize);
                OutputCellSize = GetXMLInt(elt.SelectSingleNode("config/output/cellsize"), -1, 100, OutputCellSize);
                OutputFontSize = GetXMLInt(elt.SelectSingleNode("config/output/fontsize"), 6, 40, OutputFontSize);
                CursorFontSize = GetXMLInt(elt.SelectSingleNode("config/cursor/fontsize"), 6, 40, CursorFontSize);

                // set inputs
                foreach (XmlNode node in elt.SelectNodes("inputlist/input"))
                {
                    // Ports are stored under the value of their id attribute. Links and clicks
                    // find ports by their port number.
                    int id = GetXMLAttributeInt(node, "id", 0);
                    String name = GetXMLString(node.SelectSingleNode("name"), "xxx");
                    // Port numbers outside 0–80, or missing ones, become 0, so several such inputs
                    // end up with the same number.
                    int port = GetXMLInt(node.SelectSingleNode("port"), 0, 80, 0);
                    string userInfo = GetXMLString(node.SelectSingleNode("userData"), "");
                    // Only the list changes here. Row heights are not recomputed until the next
                    // Resize.
                    AddInput(id, port, name, userInfo);
                }

                // set outputs
                foreach (XmlNode node in elt.SelectNodes("outputlist/output"))
                {
                    int id = GetXMLAttributeInt(node, "id", 0);
                    String name = GetXMLString(node.SelectSingleNode("name"), "xxx");
                    int port = GetXMLInt(node.SelectSingleNode("port"), 0, 80, 0);
                    string userInfo = GetXMLString(node.SelectSingleNode("userData"), "");
                    AddOutput(id, port, name, userInfo);
                }

                // True means the whole file was read. On any exception, ports added before the
                // failure stay in the lists, and false is returned after IMatrix is told.
                return true;
            }
            catch (Exception x)
            {
                m_iMatrix.Error(x);
            }

            return false;
        }

        // timer tick
        void m_timer_Tick(object sender, EventArgs e)
        {
            // The tick runs on the UI thread and calls the class's own Invalidate, which hides the
            // Control method of that name, so each tick redraws the whole bitmap.
            try
            {
                // redraw the matrix
                Invalidate();
            }
            catch (Exception x)
            {
                m_iMatrix.Error(x);
            }
        }

        // add an input
        public Port AddInput(int id, int portNumber, string name, object userData)
        {
            try
            {
                lock(m_inputList)
                {
                    // Returns whatever PortList.Add returns. On an exception, the error goes to
                    // IMatrix and the caller gets null.
                    return m_inputList.Add(id, portNumber, name, userData);
                }
            }
            catch (Exception x)
            {
                m_iMatrix.Error(x);
            }

            return null;
        }

        // add an output
        public Port AddOutput(int id, int portNumber, string name, Object userData)
        {
            try
            {
                lock (m_outputList)
                {
                    return m_outputList.Add(id, portNumber, name, userData);
                }
            }
            catch (Exception x)
            {
                m_iMatrix.Error(x);
            }

            return null;
        }

        // add a link
        public Link AddLink(int portNumberInput, int portNumberOutput, Link.LINK_STATE state)
        {
            try
            {
                lock (m_linkList)
                {
                    // Links are found by the pair of port numbers, not by port ids.
                    Link link = m_linkList.GetLink(portNumberInput, portNumberOutput);

                    // link exists
                    if (link != null)
                    {
                        // An existing link only has its state changed. The picture flag is not
                        // set, so a state change alone does not save a new picture.
                        link.State = state;
                        return link;
                    }

                    // Both ports must already be in the port lists. If either number is unknown,
                    // the method returns null and adds nothing.
                    Port input = m_inputList.GetPortByNumber(portNumberInput);
                    Port output = m_outputList.GetPortByNumber(portNumberOutput);

                    if (input == null || output == null)
                    {
                        return null;
                    }

                    link = m_linkList.Add(input, output, state);

                    // Tells the next frame to save the picture again, because the set of links has
                    // changed.
                    m_b_updateImage = true;

                    return link;
                }
            }
            catch (Exception x)
            {
                m_iMatrix.Error(x);
            }

            return null;
        }

        // clear the outputs inpus
        public void ClearLinkList()
        {
            try
            {
                lock (m_linkList)
                {
                    // Clearing under the lock keeps a frame that is being drawn from walking a
                    // list that is being emptied.
                    m_linkList.Clear();

                    m_b_updateImage = true;
                }
            }
            catch (Exception x)
            {
                m_iMatrix.Error(x);
            }
        }


        // remove a link
        public bool RemoveLink(int portNumberInput, int portNumberOutput)
        {
            try
            {
                lock (m_linkList)
                {
                    // Removing a link that is not there returns false and leaves the picture flag
                    // as it was.
                    Link link = m_linkList.GetLink(portNumberInput, portNumberOutput);

                    if (link == null)
                    {
                        return false;
                    }

                    // Raises no removal event here. The click handler calls NotifyLinkRemoved
                    // itself before it calls this method.
                    m_linkList.Remove(link);

                    m_b_updateImage = true;

                    return true;
                }
            }
            catch (Exception x)
            {
                m_iMatrix.Error(x);
            }

            return false;
        }

        // start the display
        public bool Start()
        {
            try
            {
                // Recomputes the cell sizes and bitmap from the current port lists, so Start must
                // come after the config or AddInput calls.
                Resize();

                // The flag is set before the timer starts, so the first tick already draws.
                m_b_running = true;
                m_timer.Start();
                return true;
            }
            catch (Exception x)
            {
                m_iMatrix.Error(x);
            }

            return false;
        }

        // stops the display
        public bool Stop()
        {
            try
            {
                // The timer keeps ticking after Stop. Each tick finds the flag false and draws
                // nothing, and Start turns drawing back on.
                m_b_running = false;
                return true;
            }
            catch (Exception x)
            {
                m_iMatrix.Error(x);
            }

            return false;
        }

        // draws a link in the off screen drawing bitmap
        private void DrawLink(int x, int y, Pen pen, int hor, int ver, Boolean b_over)
        {
            try
            {
                // The link is drawn in the middle half of the cell. For a 20×20 cell at (200,
                // 200), the corner moves to (205, 205), and hor and ver become 10.
                x = x + ver / 4;
                y = y + hor / 4;
                hor = hor / 2;
                ver = ver / 2;

                // b_over true draws a link. A horizontal bar runs from the left edge of the bitmap
                // to the cell, and a vertical bar runs from the top edge down to the cell. Both
                // bars cross the header bands, which is why labels are drawn after links.
                if (b_over)
                {
                    // Horizontal bar from x = hor / 2 to the right side of the centre square, one
                    // half-row tall. With the numbers above, it is x 5 to 215 at y 205, 10 pixels
                    // tall.
                    m_offScreenDC.FillRectangle(pen.Brush, hor / 2, y, x + ver - hor / 2, hor);
                    // Vertical bar from y = ver / 2 down to the top of the centre square, one
                    // half-column wide. With the numbers above, it is x 205 to 215, y 5 to 205.
                    m_offScreenDC.FillRectangle(pen.Brush, x, ver / 2, ver, y - ver / 2);
                    // The two triangles at x 0 to hor / 2 fill the top and bottom of the bar's
                    // left end. They leave a V-shaped notch pointing right at the bar's centre
                    // line.
                    m_offScreenDC.FillPolygon(pen.Brush, new Point[] { new Point(0, y), new Point(hor / 2, y), new Point(hor / 2, y + hor / 2) });
                    m_offScreenDC.FillPolygon(pen.Brush, new Point[] { new Point(0, y + hor), new Point(hor / 2, y + hor / 2), new Point(hor / 2, y + hor) });
                    // A triangle above the vertical bar, with its tip at the top edge of the
                    // bitmap over the bar's centre.
                    m_offScreenDC.FillPolygon(pen.Brush, new Point[] { new Point(x + ver / 2, 0), new Point(x + ver, ver / 2), new Point(x, ver / 2) });
                }
                else
                {
                    // The cursor form (b_over false) keeps its bars inside the grid: from the
                    // input header edge across to the cell, and from the output header edge down
                    // to it.
                    m_offScreenDC.FillRectangle(pen.Brush, m_inputHeaderSize, y, x + ver - m_inputHeaderSize, hor);
                    m_offScreenDC.FillRectangle(pen.Brush, x, m_outputHeaderSize, ver, y - m_outputHeaderSize);
                }
            }
            catch (Exception e)
            {
                m_iMatrix.Error(e);
            }
        }

        // draws all links in the off screen drawing bitmap
        private void Invalidate()
        {
            // The panel Graphics is created for each frame and disposed in finally, even when
            // drawing stops early.
            Graphics gfx = null;
            try
            {
                // Guards calls that arrive before the constructor has built the list, such as a
                // resize raised during InitializeComponent.
                if (m_linkList == null)
                {
                    return;
                }

                // The whole frame is drawn while holding this lock, so link changes from other
                // threads wait until the bitmap is finished.
                lock (m_linkList)
                {
                    if (m_b_running)
                    {
                        // The bitmap exists only after the first Resize. Until then the frame is
                        // skipped.
                        if (m_offScreenDC == null || m_offScreenBmp == null)
                        {
                            return;
                        }

                        gfx = pnlWindow.CreateGraphics();

                        if (gfx == null)
                        {
                            return;
                        }

                        // clear the image
                        m_offScreenDC.FillRectangle(m_penBack.Brush, 0, 0, pnlWindow.Width, pnlWindow.Height);

                        StringFormat format = new StringFormat();
                        // Far alignment puts the end of each input name at the point given, so
                        // names grow leftwards into the input header band.
                        format.Alignment = StringAlignment.Far;

                        // draw links
                        foreach (Link link in m_linkList)
                        {
                            int x, y;

                            // The column and row come from the ports' positions in the lists, not
                            // from their port numbers.
                            x = m_inputHeaderSize + m_outputList.IndexOf(link.Output) * m_outputSize;
                            y = m_outputHeaderSize + m_inputList.IndexOf(link.Input) * m_inputSize;

                            // ON and WAIT have their own pens. Any other state, including the OFF
                            // that clicks give, is drawn with the "off" pen.
                            if (link.State == Link.LINK_STATE.ON)
                            {
                                DrawLink(x, y, m_penLinkOn, m_inputSize, m_outputSize, true);
                            }
                            else if (link.State == Link.LINK_STATE.WAIT)
                            {
                                DrawLink(x, y, m_penLinkWait, m_inputSize, m_outputSize, true);
                            }
                            else
                            {
                                DrawLink(x, y, m_penLinkOff, m_inputSize, m_outputSize, true);
                            }
                        }

                        // draw input labels
                        int x2 = m_inputHeaderSize;
                        // Text is placed at the row top plus half the unused height. With 20-pixel
                        // rows and a 12-pixel font, the first name's top is at OutputHeaderSize +
                        // 4.
                        int y2 = m_outputHeaderSize + (m_inputSize - m_inputFontSize) / 2;

                        lock (m_inputList)
                        {
                            foreach (Port input in m_inputList)
                            {
                                // Each label is drawn with the brush of the input pen, so
                                // ColorInput sets the text color.
                                m_offScreenDC.DrawString(input.Name, m_inputFont, m_penInput.Brush, x2, y2, format);
                                y2 = y2 + m_inputSize;
                            }
                        }

                        // draw output labels
                        format.FormatFlags = StringFormatFlags.DirectionVertical;
                        // Output names are drawn vertically at the column centre: the column left
                        // edge plus half the gap between column width and font size.
                        x2 = m_inputHeaderSize + (m_outputSize - m_outputFontSize) / 2;
                        y2 = m_outputHeaderSize;

                        lock (m_outputList)
                        {
                            foreach (Port output in m_outputList)
                            {
                                m_offScreenDC.DrawString(output.Name, m_outputFont, m_penOutput.Brush, x2, y2, format);
                                x2 = x2 + m_outputSize;
                            }
                        }

                        // draw matrix
                        int nCols = m_outputList.Count * m_outputSize;
                        // The grid's width and height in pixels. The lines below stretch across
                        // exactly this area.
                        int nLines = m_inputList.Count * m_inputSize;
                        y2 = m_outputHeaderSize;

                        foreach (Port input in m_inputList)
                        {
                            m_offScreenDC.DrawLine(m_penMatrix, m_inputHeaderSize, y2, m_inputHeaderSize + nCols, y2);
                            y2 = y2 + m_inputSize;
                        }

                        // One more line closes the bottom edge, so n inputs give n + 1 horizontal
                        // lines.
                        m_offScreenDC.DrawLine(m_penMatrix, m_inputHeaderSize, y2, m_inputHeaderSize + nCols, y2);

                        x2 = m_inputHeaderSize;

                        foreach (Port output in m_outputList)
                        {
                            m_offScreenDC.DrawLine(m_penMatrix, x2, m_outputHeaderSize, x2, m_outputHeaderSize + nLines);
                            x2 = x2 + m_outputSize;
                        }

                        m_offScreenDC.DrawLine(m_penMatrix, x2, m_outputHeaderSize, x2, m_outputHeaderSize + nLines);

                        // save the hardcopy
                        if (ImageFile != null && m_b_updateImage == true)
                        {
                            // The flag is cleared before saving, so a save that throws is not
                            // retried on every tick.
                            m_b_updateImage = false;

                            // The picture is saved before the cursor is drawn, so the file shows
                            // links, labels and grid but no hover cursor.
                            Image.Save(ImageFile);

                            if (OnImageReady != null)
                            {
                                OnImageEventArgs link = new OnImageEventArgs(ImageFile);
                                OnImageReady(this, link);
                            }
                        }

                        // draw cursor
                        if (m_inputSize > 0 && m_outputSize > 0 && m_selectedInput != null && m_selectedOutput != null)
                        {
                            // The mouse position snaps to the top-left of the cell under it. Mouse
                            // x 247 with a 200 header and 20-pixel columns gives 200 + (47 / 20) *
                            // 20 = 240.
                            x2 = m_inputHeaderSize + ((m_mouseX - m_inputHeaderSize) / m_outputSize) * m_outputSize;
                            y2 = m_outputHeaderSize + ((m_mouseY - m_outputHeaderSize) / m_inputSize) * m_inputSize;

                            DrawLink(x2, y2, m_penCursor, m_inputSize, m_outputSize, false);

                            format.FormatFlags = 0;

                            SizeF i = gfx.MeasureString(m_selectedInput.Name, m_cursorFont);
                            SizeF o = gfx.MeasureString(m_selectedOutput.Name, m_cursorFont);

                            // The label box is as wide as the longer of the two names, measured in
                            // the cursor font.
                            int n = i.Width > o.Width ? (int)i.Width : (int)o.Width;

                            // The box sits 5 pixels left of and above the cell corner, with one
                            // row for each name. With corner (240, 240), n = 80 and a font height
                            // of 14, it starts at (155, 207).
                            x2 = x2 - 5 - n;
                            y2 = y2 - 5 - (m_cursorFont.Height + m_cursorFont.Height);

                            m_offScreenDC.FillRectangle(m_penCursor.Brush, x2, y2, n, m_cursorFont.Height);
                            m_offScreenDC.FillRectangle(m_penCursor.Brush, x2, y2 + m_cursorFont.Height, n, m_cursorFont.Height);

                            format.Alignment = StringAlignment.Near;
                            m_offScreenDC.DrawString(m_selectedInput.Name, m_cursorFont, m_penBack.Brush, x2, y2, format);
                            m_offScreenDC.DrawString(m_selectedOutput.Name, m_cursorFont, m_penBack.Brush, x2, y2 + m_cursorFont.Height, format);
                        }

                        // draw off screen drawing bitmap to window
                        gfx.DrawImage(m_offScreenBmp, 0, 0);
                    }
                }
            }
            catch (Exception x)
            {
                m_iMatrix.Error(x);
            }
            finally
            {
                // Disposes only the panel Graphics. The off-screen bitmap and its Graphics live
                // until the next Resize.
                if (gfx != null)
                {
                    gfx.Dispose();
                }
            }
        }


        // notify of added link
        private void NotifyLinkAdded(Link link)
        {
            try
            {
                // If no handler is attached, nothing happens, so clicks work without subscribers.
                if (OnLinkAdded == null)
                {
                    return;
                }

                // The event carries the link, and handlers run on the clicking thread while the
                // link-list lock is held.
                OnLinkEventArgs eventArgs = new OnLinkEventArgs(link);
                OnLinkAdded(this, eventArgs);
            }
            catch (Exception x)
            {
                m_iMatrix.Error(x);
            }
        }

        // notify of removed link
        private void NotifyLinkRemoved(Link link)
        {
            try
            {
                // The click handler calls this before RemoveLink, so handlers still find the link
                // in LinkList.
                if (OnLinkRemoved == null)
                {
                    return;
                }

                OnLinkEventArgs eventArgs = new OnLinkEventArgs(link);
                OnLinkRemoved(this, eventArgs);
            }
            catch (Exception x)
            {
                m_iMatrix.Error(x);
            }
        }


        // on mouse move event
        private void pnlWindow_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                // The mouse position is kept for the cursor drawing in the next frame.
                m_mouseX = e.X;
                m_mouseY = e.Y;

                // select an output
                int n;

                // A column width of 0 means no outputs were laid out. Dividing by it is avoided,
                // and nothing is selected.
                if (m_outputSize > 0)
                {
                    // Integer division maps the mouse to a column. With a 200 header and 20-pixel
                    // columns, x 299 gives column 4, and x 300 gives 5.
                    n = (m_mouseX - m_inputHeaderSize) / m_outputSize;

                    // The x >= header test is needed because integer division rounds toward zero:
                    // x 190 would give column 0 without it. The n < Count test drops positions to
                    // the right of the last column.
                    if (m_mouseX >= m_inputHeaderSize && n < m_outputList.Count)
                    {
                        m_selectedOutput = m_outputList[n];
                    }
                    else
                    {
                        m_selectedOutput = null;
                    }
                }
                else
                {
                    m_selectedOutput = null;
                }

                // select an input
                if (m_inputSize > 0)
                {
                    // Same mapping for rows. y 219 with a 200 header and 20-pixel rows gives row
                    // 0.
                    n = (m_mouseY - m_outputHeaderSize) / m_inputSize;

                    // The same two limits as for columns keep pointers above the grid or below the
                    // last row from selecting an input.
                    if (m_mouseY >= m_outputHeaderSize && n < m_inputList.Count)
                    {
                        m_selectedInput = m_inputList[n];
                    }
                    else
                    {
                        m_selectedInput = null;
                    }
                }
                else
                {
                    m_selectedInput = null;
                }


                // redraw the screen
                this.Invalidate();
            }
            catch (Exception x)
            {
                m_iMatrix.Error(x);
            }
        }

        // on mouse click event
        private void pnlWindow_MouseClick(object sender, MouseEventArgs e)
        {
            try
            {
                // The lock is held across the whole toggle. RemoveLink and AddLink take it again,
                // which Monitor allows on the same thread, so no frame is drawn midway.
                lock (m_linkList)
                {
                    // update the crosspoint
                    if (m_selectedInput != null && m_selectedOutput != null)
                    {
                        // A click with the pointer outside the grid leaves a selection null and
                        // does nothing.
                        Link link = m_linkList.GetLink(m_selectedInput.PortNumber, m_selectedOutput.PortNumber);

                        // crosspoint exists => remove it
                        if (link != null)
                        {
                            // Clicking an existing crossing removes it, whatever its state.
                            NotifyLinkRemoved(link);
                            RemoveLink(link.Input.PortNumber, link.Output.PortNumber);
                        }
                        else
                        {
                            // remove link on the same output
                            if (AllowMultiInputOnOutput == false)
                            {
                                // The loop repeats until GetLink returns null, removing one link
                                // on this output each pass.
                                while ((link = m_linkList.GetLink(-1, m_selectedOutput.PortNumber)) != null)
                                {
                                    NotifyLinkRemoved(link);
                                    RemoveLink(link.Input.PortNumber, link.Output.PortNumber);
                                }
                            }

                            // remove link on the same input
                            if (AllowMultiOutputOnInput == false)
                            {
                                // Same clearing for the clicked input, applied after the output
                                // pass.
                                while ((link = m_linkList.GetLink(m_selectedInput.PortNumber, -1)) != null)
                                {
                                    NotifyLinkRemoved(link);
                                    RemoveLink(link.Input.PortNumber, link.Output.PortNumber);
                                }
                            }

                            // add a crosspoint
                            link = AddLink(m_selectedInput.PortNumber, m_selectedOutput.PortNumber, Link.LINK_STATE.OFF);
                            // The new link starts in the OFF state, so it is drawn with the "off"
                            // pen until AddLink is called again with another state.
                            NotifyLinkAdded(link);
                        }
                    }
                }
            }
            catch (Exception x)
            {
                m_iMatrix.Error(x);
            }
        }

        // resize the off screen drawing bitmap
        private void Resize()
        {
            // Runs at Initialize, at Start, and on every panel resize, and builds a new bitmap
            // each time.
            try
            {
                // compute matrix element size
                if (m_outputList != null && m_outputList.Count != 0)
                {
                    // A negative OutputCellSize uses the output font size as the column width,
                    // which suits the vertical one-line names.
                    if (OutputCellSize < 0)
                    {
                        m_outputSize = OutputFontSize;
                    }
                    else if (OutputCellSize == 0)
                    {
                        // Zero shares the panel width left of the header among the outputs. For
                        // example, (579 - 200) / 3 gives 126-pixel columns.
                        m_outputSize = (pnlWindow.Width - m_inputHeaderSize) / m_outputList.Count;
                    }
                    else
                    {
                        m_outputSize = OutputCellSize;
                    }
                    
                }
                else
                {
                    m_outputSize = 0;
                }

                if (m_inputList != null && m_inputList.Count != 0)
                {
                    if (InputCellSize < 0)
                    {
                        m_inputSize = InputFontSize;
                    }
                    else if (InputCellSize == 0)
                    {
                        // The same even split for rows: (457 - 200) / 4 inputs gives 64-pixel
                        // rows.
                        m_inputSize = (pnlWindow.Height - m_outputHeaderSize) / m_inputList.Count;
                    }
                    else
                    {
                        m_inputSize = InputCellSize;
                    }
                }
                else
                {
                    m_inputSize = 0;
                }

                // The bitmap covers only the headers plus the grid. With no lists at all, it falls
                // back to 100 pixels each way.
                int x = m_outputList != null ? m_inputHeaderSize + m_outputSize * m_outputList.Count : 100;
                int y = m_inputList != null ? m_outputHeaderSize + m_inputSize * m_inputList.Count : 100;

                // create a new off screen drawing bitmap
                m_offScreenBmp = new Bitmap(x + 10, y + 10);
                // The new drawing surface replaces the old one. Every later frame draws into this
                // bitmap.
                m_offScreenDC = Graphics.FromImage(m_offScreenBmp);

                // Draws at once so the new layout appears without waiting for a tick. Nothing is
                // drawn until Start has set the running flag.
                Invalidate();
            }
            catch (Exception x)
            {
                m_iMatrix.Error(x);
            }
        }

        // on resize event
        private void pnlWindow_Resize(object sender, EventArgs e)
        {
            // Cell sizes set to 0 follow the panel size, so every panel resize recomputes the
            // layout.
            Resize();
        }

        /* Window generated code */
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// The panel fills the control and receives all the mouse and resize events. The frames are
        /// copied onto it, not onto the control itself.
        /// </summary>
        private System.Windows.Forms.Panel pnlWindow;

        protected override void Dispose(bool disposing)
        {
            // Disposes the designer components. The timer is handled separately just below.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // the refresh timer is no component: it would go on drawing a disposed panel
            if (disposing && m_timer != null) m_timer.Dispose();
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.pnlWindow = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // pnlWindow
            // 
            this.pnlWindow.BackColor = System.Drawing.Color.Black;
            this.pnlWindow.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlWindow.Location = new System.Drawing.Point(0, 0);
            this.pnlWindow.Name = "pnlWindow";
            this.pnlWindow.Size = new System.Drawing.Size(579, 457);
            this.pnlWindow.TabIndex = 11;
            this.pnlWindow.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pnlWindow_MouseMove);
            this.pnlWindow.MouseClick += new System.Windows.Forms.MouseEventHandler(this.pnlWindow_MouseClick);
            this.pnlWindow.Resize += new System.EventHandler(this.pnlWindow_Resize);
            // 
            // Matrix
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Black;
            this.Controls.Add(this.pnlWindow);
            this.Name = "Matrix";
            this.Size = new System.Drawing.Size(579, 457);
            this.ResumeLayout(false);

        }
    }
}
