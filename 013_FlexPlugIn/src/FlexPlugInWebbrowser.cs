/*
 * Embeds a WinForms WebBrowser in a host control and lets the host drive the page: it sets element
 * attributes, calls page scripts and reads attributes back, and reports results and mouse clicks
 * through the IFlexPlugIn callbacks. Property and script requests are marshalled to the browser's
 * thread with Control.Invoke. While the main page or any of its frames is still loading, they are
 * queued as BufferedItem objects in delayedActions. The queue is replayed in order when the
 * top-level DocumentCompleted fires, or when the last frame tracked in m_busyFrames raises its
 * Load event. Navigate must run before any buffered call, because it creates the queues and resets
 * the loaded flag. Mouse and selection handlers block text selection outside text fields, new
 * windows are cancelled, and a separate hidden browser handles printing, optionally after changing
 * the Windows default printer through WMI.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Collections;
using System.Windows.Forms;
using mshtml;
using System.Management;
using System.Threading;

namespace FlexPlugIn
{
    /// <summary>
    /// Load state lives in the loaded and debuffering flags. A call made while loaded is false, or
    /// while debuffering is true and the call is not itself a replay, is appended to delayedActions
    /// instead of running.
    /// </summary>
    public class FlexPlugInWebbrowser : FlexPlugInBase
    {
        #region private variables
        /// <summary>
        /// The visible browser, docked into the parent control; every page operation in this class
        /// runs against its Document.
        /// </summary>
        private WebBrowser m_wb;
        private WebBrowser m_printingWb;
        /// <summary>
        /// FIFO of BufferedItem entries waiting for the page to finish loading. Replay runs the
        /// entry at index 0 and removes it only afterwards. Each Navigate replaces the list, so
        /// items still pending from the previous page are dropped.
        /// </summary>
        private ArrayList delayedActions;
        private ArrayList delayedScripts;
        /// <summary>
        /// Document that received the last mouse down on an element other than INPUT or TEXTAREA.
        /// Null means the last click was in a text field, so Document_SelectStart lets selection go
        /// ahead there.
        /// </summary>
        private HtmlDocument m_lastClickedDocument;
        /// <summary>
        /// One WebbrowserFrame per frame name, for frames whose navigation has started but whose
        /// Load event has not yet been seen. While it is non-empty, window_Load does not mark the
        /// page loaded.
        /// </summary>
        private ArrayList m_busyFrames;
        //delegates:
        private delegate void m_delPrint( string url, string printer );
        private m_delPrint m_print;
        /// <summary>
        /// These three delegates wrap the Internal methods, are created once in the constructor,
        /// and are passed to m_wb.Invoke so the DOM work runs on the thread that owns the browser.
        /// </summary>
        public del_setProperty m_SetProperty;
        public del_invokeScript m_InvokeScript;
        public del_getProperty m_GetProperty;

        //public variables

        public string currentUrl;
        /// <summary>
        /// Cleared by Navigate and by any frame navigation; set again by the main document's
        /// completion or by the Load of the last busy frame.
        /// </summary>
        public bool loaded;
        /// <summary>
        /// True only while window_Load replays the queue. Requests arriving then without the replay
        /// flag are appended behind the pending ones instead of running ahead of them.
        /// </summary>
        public bool debuffering;
        /// <summary>
        /// Set by Dispose; handlers and public entry points check it first and return without
        /// touching the disposed browser.
        /// </summary>
        public bool m_b_disposing;
        public bool m_firstTime;
        //mutex for printing:
        public Mutex m_printingMutex;
        //ArrayList for browsers for printing
        public ArrayList m_printJobs;
        #endregion

        #region properties

        public int Height { get { return m_wb.Height; } set { m_wb.Height = value; } }
        public int Width { get { return m_wb.Width; } set { m_wb.Width = value; } }
        /// <summary>
        /// Inverse of ScriptErrorsSuppressed, which the constructor sets to true, so script errors
        /// are hidden until a caller sets this to true.
        /// </summary>
        public bool ShowErrors { get { return !m_wb.ScriptErrorsSuppressed; } set { m_wb.ScriptErrorsSuppressed = !value; } }
        public string Url { get { return m_wb.Url.ToString(); } }

        #endregion

        #region constructor and initialization
        public FlexPlugInWebbrowser( IFlexPlugIn iFlexPlugIn, Control parentControl )
            : base( iFlexPlugIn, parentControl )
        {
            // Any exception during setup is reported to the host instead of propagating, which can
            // leave the plug-in only partly initialised.
            try
            {
                m_busyFrames = new ArrayList();
                m_b_disposing = false;
                m_firstTime = true;
                m_SetProperty = new del_setProperty( InternalSetProperty );
                m_InvokeScript = new del_invokeScript( InternalInvokeScript );
                m_GetProperty = new del_getProperty( InternalGetProperty );
                currentUrl = "";
                // init the browser:
                m_wb = new WebBrowser();
                m_wb.AllowWebBrowserDrop = false;
                m_wb.NewWindow += new CancelEventHandler( m_wb_NewWindow );
                // Initial blank page; currentUrl is still empty, so its completion takes the frame
                // branch of m_wb_DocumentCompleted and does not count as a main page load.
                m_wb.Navigate( "about:blank" );
                m_wb.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler( m_wb_DocumentCompleted );
                m_wb.Navigating += new WebBrowserNavigatingEventHandler( m_wb_Navigating );
                m_wb.Navigated += new WebBrowserNavigatedEventHandler( m_wb_Navigated );
                //just try to extend the browser to its parentControl
                m_wb.Dock = DockStyle.Fill;
                m_wb.ScriptErrorsSuppressed = true;
                parentControl.Controls.Add( m_wb );
                // Size is copied from the parent as well as docking with Fill.
                m_wb.Width = parentControl.Width;
                m_wb.Height = parentControl.Height;
                m_wb.WebBrowserShortcutsEnabled = false;
                //mutex for printing:
                m_printingMutex = new Mutex( true );
                //release it:
                m_printingMutex.ReleaseMutex();
                m_printJobs = new ArrayList();
                //delegate for printing:
                m_print = new m_delPrint( Print );

            }
            catch ( Exception e )
            {
                m_iFlexPlugIn.FlexPlugInError( this, "Exception error in FlexPlugInWebbrowser - Constructor", e.Message );
            }
        }

        private void m_wb_Navigated( object sender, WebBrowserNavigatedEventArgs e )
        {

        }

        private void window_Unload( object sender, HtmlElementEventArgs e )
        {
        }

        /// <summary>
        /// Load handler attached to frames by m_wb_DocumentCompleted. It removes the frame from
        /// m_busyFrames by window name and, once no busy frames remain, marks the page loaded and
        /// replays delayedActions.
        /// </summary>
        private void window_Load( object sender, HtmlElementEventArgs e )
        {
            try
            {
                //remove from array; its not busy anymore:
                WebbrowserFrame removeFrame = null;
                for ( int i = 0; i < m_busyFrames.Count; i++ )
                {
                    if ( ( ( WebbrowserFrame ) m_busyFrames[ i ] ).Name == ( ( HtmlWindow ) sender ).Name )
                    {
                        removeFrame = ( WebbrowserFrame ) m_busyFrames[ i ];
                        break;
                    }
                }
                // If no frame of that name was found, removeFrame is null and Remove leaves the
                // list unchanged.
                m_busyFrames.Remove( removeFrame );
                if ( m_busyFrames.Count == 0 )//check if loaded:
                {
                    if ( delayedActions.Count > 0 || delayedScripts.Count > 0 )//if anything is delayed:
                    {
                        // With debuffering true, requests that a replayed item makes without the
                        // replay flag, such as the PropertyChanged script InternalSetProperty
                        // calls, are appended to delayedActions and picked up later by this same
                        // loop.
                        debuffering = true;
                        loaded = true;
                        //invoke action or script again:
                        while ( delayedActions.Count > 0 && loaded )
                        {
                            // The loop also stops if loaded is cleared during replay, leaving the
                            // remaining items queued for the next completion.
                            BufferedItem temp = ( BufferedItem ) delayedActions[ 0 ];
                            if ( temp.ScriptOrAction )
                            {
                                object[] details = temp.Details;
                                // Replayed items pass ignoreDeBuffering true, so they execute
                                // instead of being queued again.
                                InvokeScript( ( string ) details[ 0 ], ( object[] ) details[ 1 ], true );
                            }
                            else
                            {
                                // Property items keep a string[] in the object[] field, which
                                // array covariance allows; the double cast recovers the {id,
                                // property, value} array.
                                string[] details = ( string[] ) ( object ) temp.Details;
                                SetProperty( details[ 0 ], details[ 1 ], details[ 2 ], true );
                            }
                            // The item is removed only after it ran, so anything it appended stays
                            // behind the items that were already waiting.
                            delayedActions.RemoveAt( 0 );
                        }
                        debuffering = false;
                    }
                    else
                    {
                        debuffering = false;
                        loaded = true;
                    }
                }
            }
            catch ( Exception ex )
            {
                // An exception mid-replay clears debuffering so later requests are not held back;
                // items not yet replayed stay in delayedActions.
                debuffering = false;
                m_iFlexPlugIn.FlexPlugInError( this, "Exception error in FlexPlugInWebbrowser at window_load", ex.StackTrace );
            }
        }

        private void unbuffer()
        {
            MessageBox.Show("ok");
            Thread.Sleep(5000);
            loaded = true;
            MessageBox.Show("loaded");
            Thread.Sleep(5000);

           string message = "";
           if ( delayedActions.Count > 0 )//if anything is delayed:
                    {
                        //invoke action or script again:
                        if ( delayedActions.Count > 0 )//actions last, do not add to the array again when it can be done, so ignore deBuffering property in routines
                        {
                            while ( delayedActions.Count > 0 && loaded )
                            {
                                 BufferedItem temp = ( BufferedItem ) delayedActions[ 0 ];
                                if ( temp.ScriptOrAction )
                                {
                                    object[] details = temp.Details;
                                    message += "script: " + ( string ) details[ 0 ] + "(";
                                    foreach ( object o in ( object[] ) details[ 1 ] )
                                    {
                                        message += o.ToString() + ",";
                                    }
                                    message += ") \r\n";
                                    InvokeScript( ( string ) details[ 0 ], ( object[] ) details[ 1 ], true );
                                }
                                else
                                {
                                    string[] details = ( string[] ) ( object ) temp.Details;
                                    SetProperty( details[ 0 ], details[ 1 ], details[ 2 ], true );
                                    message += "action: id=" + details[ 0 ] + " property=" + details[ 1 ] + " value=" + details[ 2 ] + "\r\n";
                                }
                                delayedActions.RemoveAt( 0 );
                            }
                        }
                    }
        }

        /// <summary>
        /// Top-level navigations have an empty TargetFrameName and are ignored. A frame navigation
        /// clears loaded and records the frame once by name, so a frame that navigates twice before
        /// loading needs only one Load to be cleared.
        /// </summary>
        private void m_wb_Navigating( object sender, WebBrowserNavigatingEventArgs e )
        {
            try
            {
                if ( e.TargetFrameName != "" )
                {
                    loaded = false;
                    //add this frame to the list:
                    WebbrowserFrame addFrame = null;
                    for ( int i = 0; i < m_busyFrames.Count; i++ )
                    {
                        if ( ( ( WebbrowserFrame ) m_busyFrames[ i ] ).Name == e.TargetFrameName )
                        {
                            addFrame = ( WebbrowserFrame ) m_busyFrames[ i ];
                            break;
                        }
                    }
                    if ( addFrame == null )
                    {
                        m_busyFrames.Add( new WebbrowserFrame( e.TargetFrameName ) );
                    }
                }
            }
            catch ( Exception ex )
            {
                m_iFlexPlugIn.FlexPlugInError( this, "Exception error in FlexPlugInWebbrowser at m_wb_Navigating", ex.StackTrace );

            }
        }

        /// <summary>
        /// Cancelling NewWindow stops pages from opening a separate browser window.
        /// </summary>
        private void m_wb_NewWindow( object sender, CancelEventArgs e )
        {
            e.Cancel = true;
        }

        private void m_wb_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            try
            {

                if ( m_b_disposing ) return;
                // Only the completion of the top-level document counts as the main page;
                // completions of any other URL are treated as frame loads and get their handlers
                // attached.
                if ( currentUrl != "" && e.Url.Equals( m_wb.Url ) )
                {
                    loaded = true;
                    m_firstTime = false;
                    if (delayedActions.Count > 0)
                    {
                        while (delayedActions.Count > 0 && loaded)
                        {
                            BufferedItem temp = (BufferedItem)delayedActions[0];
                            if ( temp.ScriptOrAction )
                            {
                                object [] details = temp.Details;
                                InvokeScript((string)details[0], (object[])details[1], true);
                            }
                            else
                            {
                                string [] details = (string[]) (object) temp.Details;
                                SetProperty(details[0], details[1], details[2], true);
                            }
                            delayedActions.RemoveAt(0);
                        }
                    }
                    // Every frame body gets the onselectstart handler, so selection is blocked
                    // inside frames as well.
                    for ( int i = 0; i < m_wb.Document.Window.Frames.Count; i++ )
                    {
                        m_wb.Document.Window.Frames[ i ].Document.Body.AttachEventHandler( "onselectstart", new EventHandler( Document_SelectStart ) );
                    }
                    //attach eventhandler
                    m_wb.Document.MouseDown -= new HtmlElementEventHandler(Document_MouseDown);
                    // Removing before adding keeps a document that completes more than once from
                    // getting a second MouseDown handler.
                    m_wb.Document.MouseDown += new HtmlElementEventHandler(Document_MouseDown);

                    m_wb.Document.Body.AttachEventHandler("onselectstart", new EventHandler(Document_SelectStart));
                }
                else //check in the frames for the url:
                {
                    //check frames:
                    for ( int i = 0; i < m_wb.Document.Window.Frames.Count; i++ )
                    {
                        // The frame whose Url matches gets mouse-down and selection handlers plus
                        // Load and Unload handlers; its Load handler is what later clears it from
                        // m_busyFrames.
                        if ( m_wb.Document.Window.Frames[ i ].Url == e.Url )
                        {
                            //add mouse_down eventhandler to frame:
                            m_wb.Document.Window.Frames[ i ].Document.MouseDown += new HtmlElementEventHandler( Document_MouseDown );
                            m_wb.Document.Window.Frames[ i ].Document.Body.AttachEventHandler( "onselectstart", new EventHandler( Document_SelectStart ) );
                            m_wb.Document.Window.Frames[i].Unload += new HtmlElementEventHandler(window_Unload);
                            m_wb.Document.Window.Frames[i].Load += new HtmlElementEventHandler(window_Load);
                        }
                    }
               }

            }
           catch ( Exception ex )
           {
                m_iFlexPlugIn.FlexPlugInError( this, "Exception error in FlexPlugInWebbrowser at m_wb_DocumentCompleted", ex.StackTrace );
            }
       }

        /// <summary>
        /// Cancels a selection start by setting returnValue false on the current DOM event. It
        /// tries the window of the last clicked document first and falls back to the main window.
        /// Nothing is cancelled when m_lastClickedDocument is null, which keeps text fields
        /// selectable.
        /// </summary>
        private void Document_SelectStart( object sender, EventArgs e )
        {
            try
            {
                //cancel selecting:
                if ( m_lastClickedDocument != null )
                {
                    IHTMLWindow2 window2 = null;
                    if ( m_lastClickedDocument.Window != null && m_lastClickedDocument.Window.DomWindow != null )
                    {
                        window2 = ( IHTMLWindow2 ) m_lastClickedDocument.Window.DomWindow;
                    }
                    if ( window2 != null && window2.@event != null )
                    {
                        window2.@event.returnValue = false;
                    }
                    else
                    {
                        window2 = ( IHTMLWindow2 ) m_wb.Document.Window.DomWindow;
                        if ( window2 != null )
                        {
                            if ( window2.@event != null )
                            {
                                window2.@event.returnValue = false;
                            }
                        }
                    }
                }
            }
            catch ( Exception ex )
            {
                m_iFlexPlugIn.FlexPlugInError( this, "Exception error in FlexPlugInWebbrowser at Document_selectStart", ex.Message + "\r\n" + ex.StackTrace );
            }
        }       

        /// <summary>
        /// Clears any selection in the sender document after a mouse up, except when the pointer is
        /// over an INPUT, TEXTAREA or IFRAME element.
        /// </summary>
        private void Document_MouseUp( object sender, HtmlElementEventArgs e )
        {
            if ( m_b_disposing )
                return;
            try
            {
                HtmlDocument document = ( HtmlDocument ) sender;
                //only do this when clicked on something else than a textbox or textarea
                HtmlElement element = document.GetElementFromPoint( e.MousePosition );
                if ( element.TagName != "INPUT" && element.TagName != "TEXTAREA" && element.TagName != "IFRAME" )
                {
                    document.ExecCommand( "UnSelect", true, null );
                }
            }
            catch ( Exception ex )
            {
                m_iFlexPlugIn.FlexPlugInError( this, "Exception error in FlexPlugInWebbrowser at Document_MouseUp", ex.StackTrace );
            }
        }

        /// <summary>
        /// Cancelling the event and stopping its bubbling makes a drag that starts here have no
        /// effect.
        /// </summary>
        private void Body_Drag( object sender, HtmlElementEventArgs e )
        {
            e.ReturnValue = false;
            e.BubbleEvent = false;
        }

        /// <summary>
        /// Handles mouse down in the main document and in frame documents. It records where the
        /// click happened for Document_SelectStart and forwards the element details to the host.
        /// </summary>
        private void Document_MouseDown( object sender, HtmlElementEventArgs e )
        {
            if ( m_b_disposing ) return;
            try
            {
                HtmlDocument document = ( HtmlDocument ) sender;
                m_lastClickedDocument = document;
                //only do this when clicked on something else than a textbox or textarea
                HtmlElement element = document.GetElementFromPoint( e.MousePosition );
                // Whether the click was in a text field decides whether Document_SelectStart
                // blocks selection afterwards.
                if ( element.TagName != "INPUT" && element.TagName != "TEXTAREA" )
                {
                    m_lastClickedDocument = document;
                }
                else
                {
                    m_lastClickedDocument = null;
                }
                // A click on an IFRAME element raises nothing here, because the frame's own
                // document has its own MouseDown handler from m_wb_DocumentCompleted.
                FlexInterop.FlexArgList args = new FlexInterop.FlexArgList();
                        //fire the event
                        if ( element.TagName != "IFRAME" )
                        {
                        args.Add( "ElementID", element.Id );
                        args.Add( "ElementType", element.TagName );
                        args.Add( "ElementInnerHTML", element.InnerHtml );
                        args.Add( "ElementValue", element.GetAttribute( "value" ) );
                        args.Add( "ElementName", element.Name );
                        args.Add( "ElementClassName", element.GetAttribute( "className" ) );
                        // SenderId is the name of the window whose document was clicked, which
                        // lets the host tell frames apart.
                        args.Add( "SenderId", document.Window.Name );
                        m_iFlexPlugIn.FlexPlugInEvent( this, "mouseleftdown", args, "Left mouse was clicked" );
                        if ( element.TagName != "INPUT" && element.TagName != "TEXTAREA" )
                        {
                            // Clears any selection the click began, unless it landed in a text
                            // field.
                            document.ExecCommand( "UnSelect", false, document );
                        }
                    }
            }
            catch ( Exception ex )
            {
                m_iFlexPlugIn.FlexPlugInError( this, "Exception error in FlexPlugInWebbrowser at document_mousedown", ex.Message );
            }
        }

        #endregion

#region implementation of abstract properties and methods

        public override string Type()
        {
            return "Webbrowser";
        }

        public override string Version()
        {
            return "0.01";
        }

        public override string Author()
        {
            return "XYZ";
        }

        public override string Description()
        {
            return "Flex plugin - Web Browser";
        }

        /// <summary>
        /// m_b_disposing is set before m_wb is disposed, so handlers and public calls that fire
        /// afterwards return early instead of reaching the disposed control.
        /// </summary>
        public override bool Dispose()
        {
            m_b_disposing = true;
            m_wb.Dispose();
            base.Dispose();
            return true;
        }

#endregion

#region public methods

        /// <summary>
        /// Starts a new page load: loaded goes false and both queues are replaced. Requests still
        /// pending from the previous page are discarded, and new ones wait for this page.
        /// </summary>
        public void Navigate( string url )
        {
            if ( m_b_disposing ) return;
            try
            {
                loaded = false;
                delayedActions = new ArrayList();
                delayedScripts = new ArrayList();
                m_wb.Navigate( url );
                // currentUrl is set after Navigate; DocumentCompleted ignores main page
                // completions while it is empty, so they only count once this value is stored.
                currentUrl = url;
            }
            catch ( Exception ex )
            {
                m_iFlexPlugIn.FlexPlugInError( this, "Exception error in FlexPlugInWebbrowser at Navigate", ex.Message );
            }
        }

        /// <summary>
        /// Public entry point; it is not a replay, so ignoreDeBuffering is false.
        /// </summary>
        public void SetProperty( string id, string property, string value )
        {
            SetProperty( id, property, value, false );
 }

        private void SetProperty( string id, string property, string value, bool ignoreDeBuffering )
        {
            if ( m_b_disposing ) return;
            // Control.Invoke runs InternalSetProperty on the thread that owns m_wb and blocks the
            // caller until it returns.
            m_wb.Invoke( m_SetProperty, new object[] { id, property, value, ignoreDeBuffering } );
        }

        public void InvokeScript( string script, string parameter )
        {
            if ( m_b_disposing ) return;
            // Splits a comma-separated argument list into strings, e.g. "a,b" gives {"a","b"} and
            // "" gives one empty argument.
            string[] parameters = parameter.Split( new char[] { ',' } );
            InvokeScript( script, parameters, false );
        }

        public void InvokeScript( string script, object[] args, bool ignoreDeBuffering )
        {
            if ( m_b_disposing ) return;
            // Marshalled synchronously like SetProperty; ignoreDeBuffering is true only for
            // replays of queued items.
            m_wb.Invoke( m_InvokeScript, new object[] { script, args, ignoreDeBuffering } );
        }

        /// <summary>
        /// Reads immediately without buffering, so it does not wait for loaded. The value reaches
        /// the host as a PropertyRequested event rather than a return value.
        /// </summary>
        public void GetProperty( string id, string property )
        {
            try
            {
                if ( m_b_disposing ) return;
                m_wb.Invoke( m_GetProperty, new object[] { id, property } );
            }
            catch ( Exception ex )
            {
                m_iFlexPlugIn.FlexPlugInError( this, "Exception error at GetProperty\r\n" + ex.StackTrace, "error" );
            }
        }

#endregion
        /// <summary>
        /// Signatures match the Internal methods, so instances can be passed to Control.Invoke with
        /// an object[] of arguments in the same order.
        /// </summary>
        public delegate void del_invokeScript( string script, object[] args, bool ignoreDeBuffering );
        public delegate void del_setProperty( string id, string property, string value, bool ignoreDeBuffering );
        public delegate void del_getProperty( string id, string property );

#region internal methods

        /// <summary>
        /// A script of the form "frame.func" calls func in the named frame's document, e.g.
        /// "menu.showElement" calls showElement in frame "menu". A name with no dot, or with more
        /// than one, is called by its full text on the main document.
        /// </summary>
        private void InternalInvokeScript( string script, object[] args, bool ignoreDeBuffering )
        {
            if ( m_b_disposing ) return;
            // Queued as a script item {script, args} while the page is not loaded, or while a
            // replay is running and this call is not part of it.
            if ( !loaded || ( debuffering && !ignoreDeBuffering ) )
            {
                delayedActions.Add( new BufferedItem( true, new object[] { script, args } ) );
                return;
            }
            string[] objectAndMethod = script.Split( new char[] { '.' } );
            if ( objectAndMethod.Length == 2 )
            {
                //script for specific frame;
                HtmlWindow window = null;
                // A frame lookup that throws ArgumentException leaves window null, and the call is
                // dropped without an error.
                try
                {
                    window = m_wb.Document.Window.Frames[ objectAndMethod[ 0 ] ];
                }
                catch ( ArgumentException )
                {
                }
                if ( window != null )
                {
                    window.Document.InvokeScript( objectAndMethod[ 1 ], args );
                }
            }
            else
            {
                // execute script at main:
                m_wb.Document.InvokeScript( script, args );
            }
            m_wb.ResumeLayout( true );
        }

        /// <summary>
        /// Sets an attribute on an element chosen by id, then lets the page react through its
        /// PropertyChanged script; requests that arrive too early are queued instead.
        /// </summary>
        private void InternalSetProperty( string id, string property, string value, bool ignoreDeBuffering )
        {
            if ( m_b_disposing ) return;
            try
            {
                // Queued as a string[] {id, property, value} item under the same rule as scripts.
                if ( !loaded || ( debuffering && !ignoreDeBuffering ) )
                {
                    delayedActions.Add( new BufferedItem( false, new string[] { id, property, value } ) );
                }
                else
                {
                    HtmlElement element;
                    element = m_wb.Document.Body;
                    // "frame.elementId" looks in the named frame's document, "body" targets the
                    // main body, and anything else is looked up by id in the main document. A
                    // GetElementById that finds nothing leaves element null, so the request is
                    // skipped silently.
                    string[] objectAndElement = id.Split( new char[] { '.' } );
                    if ( objectAndElement.Length == 2 )
                    {
                        HtmlWindow window = m_wb.Document.Window.Frames[ objectAndElement[ 0 ] ];
                        if ( window != null )
                        {
                            element = window.Document.GetElementById( objectAndElement[ 1 ] );
                        }
                    }
                    else if ( objectAndElement[ 0 ] == "body" )
                    {
                        element = m_wb.Document.Body;
                    }
                    else
                    {
                        element = m_wb.Document.GetElementById( id );
                    }

                    if ( element != null )
                    {
                        //set the property:
                        //special properties:
                        if ( property == "style" )//change style of element
                        {
                            // "style" replaces the element's whole inline style text.
                            element.Style = value;
                        }
                        else if ( property.EndsWith( "+" ) )//append the value to the attribute
                        {
                            // A trailing "+" appends to the attribute named without the "+",
                            // unless its value already ends with the text. For example, className
                            // "btn" with "className+" and "-selected" becomes "btn-selected", and
                            // a second identical call changes nothing.
                            string currentValue = element.GetAttribute( property.Substring( 0, property.Length - 1 ) );
                            if ( !currentValue.EndsWith( value ) )
                                element.SetAttribute( property.Substring( 0, property.Length - 1 ), currentValue + value );
                        }
                        else if ( property.EndsWith( "-" ) )//removes the added value from the attribute
                        {
                            // A trailing "-" removes the text only when the attribute ends with
                            // it. Replace drops every occurrence, e.g. "btn-selected" with
                            // "-selected" becomes "btn".
                            string currentValue = element.GetAttribute( property.Substring( 0, property.Length - 1 ) );
                            if ( currentValue.EndsWith( value ) )
                                element.SetAttribute( property.Substring( 0, property.Length - 1 ), currentValue.Replace( value, "" ) );
                        }   
                        else//normal set property
                            element.SetAttribute( property, value );

                        //execute PropertyChanged script when available:
                        if ( objectAndElement.Length == 2 )
                        {
                            // The PropertyChanged script of the same frame, or of the main
                            // document, receives the element id. It goes through the public
                            // InvokeScript, so during a window_Load replay it is queued like any
                            // other request.
                            if ( element.Id != null )
                            {
                                InvokeScript( objectAndElement[ 0 ] + ".PropertyChanged", element.Id );
                            }
                        }
                        else
                        {
                            if ( element.Id != null )
                            {
                                InvokeScript( "PropertyChanged", element.Id );
                            }
                        }
                    }
                }
            }
            catch ( Exception ex )
            {
                // The id is included in the error title so the host can see which element failed.
                m_iFlexPlugIn.FlexPlugInError( this, "Exception error in FlexPlugInWebbrowser at SetProperty (" + id + ")", ex.Message + "\r\n" + ex.StackTrace );
            }

        }

        /// <summary>
        /// Reads one attribute and sends id, property and value to the host. If the frame lookup
        /// gives null, the event is still raised with an empty argument list. An unknown element id
        /// makes GetElementById return null, so reading the attribute throws and FlexPlugInError is
        /// reported instead of the event.
        /// </summary>
        private void InternalGetProperty( string id, string property )
        {
            if ( m_b_disposing ) return;
            try
            {
                FlexInterop.FlexArgList args = new FlexInterop.FlexArgList();
                HtmlElement element;
                element = m_wb.Document.Body;
                string[] objectAndElement = id.Split( new char[] { '.' } );
                if ( objectAndElement.Length == 2 )
                {
                    HtmlWindow window = m_wb.Document.Window.Frames[ objectAndElement[ 0 ] ];
                    if ( window != null )
                    {
                        args.Add( "id", objectAndElement[ 1 ] );
                        args.Add( "property", property );
                        args.Add( "value", window.Document.GetElementById( objectAndElement[ 1 ] ).GetAttribute( property ) );
                    }
                }
                else
                {
                    args.Add( "id", id );
                    args.Add( "property", property );
                    args.Add( "value", m_wb.Document.GetElementById( id ).GetAttribute( property ) );
                }
                m_iFlexPlugIn.FlexPlugInEvent( this, "PropertyRequested", args, "A property was requested" );
            }
            catch ( Exception ex )
            {
                m_iFlexPlugIn.FlexPlugInError( this, "Exception error in FlexPlugInWebbrowser at GetProperty" + ex.StackTrace, ex.Message );
            }
        }

        /// <summary>
        /// Runs on the calling thread, without Invoke and without load buffering. A parentID with
        /// no matching element leaves parent null, so AppendChild throws.
        /// </summary>
        public void addElement( string parentID, string type, string elementID )
        {
            if ( m_b_disposing ) return;
            //Create a new element
            HtmlElement element = m_wb.Document.CreateElement( type );
            //get the parent:
            HtmlElement parent = m_wb.Document.GetElementById( parentID );

            //Give it an id
            element.Id = elementID;

            //Insert it in the parent
            parent.AppendChild( element );
        }

        /// <summary>
        /// Takes a comma-separated list of ids and calls the page's showElement or hideElement
        /// script for each one. For example, "menu.logo,title" with true calls showElement("logo")
        /// in frame "menu" and showElement("title") in the main document. Null or empty ids do
        /// nothing.
        /// </summary>
        public void ActivateImage( string id, bool b_activate )
        {
            if ( m_b_disposing ) return;
            try
            {
                if ( id != null && id != "" )
                {
                    string[] ids = id.Split( new char[] { ',' } );
                    string[] objectAndMethod;
                    for ( int i = 0; i < ids.Length; i++ )
                    {
                        objectAndMethod = ids[ i ].Split( new char[] { '.' } );
                        if ( objectAndMethod.Length == 2 )
                        {
                            if ( b_activate )
                            {
                                InvokeScript( objectAndMethod[ 0 ] + ".showElement", new object[] { objectAndMethod[ 1 ] }, false );
                            }
                            else
                            {
                                InvokeScript( objectAndMethod[ 0 ] + ".hideElement", new object[] { objectAndMethod[ 1 ] }, false );
                            }
                        }
                        else//this id string does not contain a frame:
                        {
                            if ( b_activate )
                            {
                                InvokeScript( "showElement", new object[] { ids[ i ] }, false );
                            }
                            else
                            {
                                InvokeScript( "hideElement", new object[] { ids[ i ] }, false );
                            }
                        }
                    }
                }
            }
            catch ( Exception ex )
            {
                m_iFlexPlugIn.FlexPlugInError( this, "Exception error in FlexPlugInWebbrowser at ActivateImage (" + id + ")", ex.Message + "\r\n" + ex.StackTrace );
            }
        }

        /// <summary>
        /// Toggles a "-selected" suffix on the className of every listed id through the append and
        /// remove forms of SetProperty. Ids may carry a frame prefix, as in "menu.b".
        /// </summary>
        public void CheckImageControl( string id, bool b_checked )
        {
            if ( m_b_disposing ) return;
            string[] ids = id.Split( new char[] { ',' } );
            for ( int i = 0; i < ids.Length; i++ )
            {
                if ( b_checked )
                {
                    SetProperty( ids[ i ], "className+", "-selected", false );
                }
                else
                {
                    SetProperty( ids[ i ], "className-", "-selected", false );
                }
            }
        }

        public void ChangeBackground( string fileBackground )
        {
            if ( m_b_disposing ) return;
            // Uses the "body" id form, so the main document's background attribute is set, with
            // buffering like any other property request.
            SetProperty( "body", "background", fileBackground, false );
        }

#endregion
 #region printing

        /// <summary>
        /// Expects an object[] of {url, printer, WebBrowser, bool}. It holds m_printingMutex while
        /// it sets the printer and starts navigation; the print itself happens later in
        /// printingBrowser_DocumentCompleted, after the mutex has been released.
        /// </summary>
        public void PrintingThread( object parameter )
        {
            try
            {
                MessageBox.Show( "waiting..." );
                m_printingMutex.WaitOne();
                MessageBox.Show( "got in" );
                string url = ( ( object[] ) parameter )[ 0 ].ToString();
                string printer = ( ( object[] ) parameter )[ 1 ].ToString();
                WebBrowser browser = ( WebBrowser ) ( ( object[] ) parameter )[ 2 ];
                bool finished = ( bool ) ( ( object[] ) parameter )[ 3 ];
                if ( printer != null && printer != "" )
                {
                    //default printer for this browser:
                    SetAsDefaultPrinter( printer );
                }

                browser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler( printingBrowser_DocumentCompleted );
                browser.Navigate( url );
                MessageBox.Show( "waiting to be ready..." );

                m_printingMutex.ReleaseMutex();
                MessageBox.Show( "released" );
            }
            catch ( Exception ex )
            {
                m_iFlexPlugIn.FlexPlugInError( this, "Error in FlexPlugInWebBrowser.PrintingThread: " + ex.Message, "" );
            }
        }

        /// <summary>
        /// Calls itself again on the parent control's thread when called from elsewhere, so the
        /// hidden WebBrowser is created on the UI thread. A non-empty printer first becomes the
        /// Windows default printer, for the whole system, since browser.Print uses the default
        /// printer. The hidden browser prints once its top-level document completes.
        /// </summary>
        public void Print( string url, string printer )
        {
            //invoke
            if ( m_parentControl.InvokeRequired )
            {
                m_delPrint del = new m_delPrint( Print );
                m_parentControl.Invoke( del, new object[] { url, printer } );
                return;
            }

            if ( printer != null && printer != "" )
            {
                //default printer for this browser:
                SetAsDefaultPrinter( printer );
            }
            WebBrowser browser = new WebBrowser();
            browser.ScriptErrorsSuppressed = true;
            browser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler( printingBrowser_DocumentCompleted );
            browser.Navigate( url );
        }

        private void printingBrowser_DocumentCompleted( object sender, WebBrowserDocumentCompletedEventArgs e )
        {
            WebBrowser browser = ( WebBrowser ) sender;
            // DocumentCompleted also fires for frames; only the completion whose URL equals the
            // browser's own triggers Print, so the page is not printed once per frame.
            if ( !e.Url.Equals( browser.Url ) ) return;
            browser.Print();
        }

        /// <summary>
        /// Makes a printer the Windows default by calling the WMI method SetDefaultPrinter on the
        /// Win32_Printer object with that DeviceId. It returns the method's ReturnValue, where 0
        /// means success; callers in this class ignore it.
        /// </summary>
        private static int SetAsDefaultPrinter( string printerDevice )
        {
            int ISSUCCESSFUL = 0;
            // Backslashes and single quotes are escaped for the quoted key in the WMI object path,
            // e.g. \\srv\HP becomes \\\\srv\\HP.
            string escapedDevice = printerDevice.Replace( "\\", "\\\\" ).Replace( "'", "\\'" );
            string printerGetQuery = "win32_printer.DeviceId='" + escapedDevice + "'";

            using ( ManagementObject PrinterObj = new ManagementObject( printerGetQuery ) )
            {
                ManagementBaseObject setdefaultprinter = PrinterObj.InvokeMethod( "SetDefaultPrinter", null, null );
                // ReturnValue is a WMI uint32, so the boxed value must be unboxed as uint before
                // converting to int.
                ISSUCCESSFUL = ( int ) ( uint ) setdefaultprinter.Properties[ "ReturnValue" ].Value;
            }
            return ISSUCCESSFUL;
        }

        #endregion
    }

    #region class for monitoring loading

    /*
     * The frames in the html document have to be monitored if they are done loading.
     * The content of the main document will be sent when the main document is loaded and all frames are loaded
     */
    public class WebbrowserFrame
    {
        #region private variables
        /// <summary>
        /// Per-frame lists filled by AddActionToDo and AddScriptToDo; the constructor starts both
        /// empty.
        /// </summary>
        private ArrayList m_actionsToDo;
        private ArrayList m_scriptsToDo;
        private string m_name;
        #endregion

        #region properties
        public ArrayList ActionsToDo { get { return m_actionsToDo; } }
        public ArrayList ScriptsToDo { get { return m_scriptsToDo; } }
        /// <summary>
        /// The frame name that m_wb_Navigating and window_Load match on to keep one entry per frame
        /// in m_busyFrames.
        /// </summary>
        public string Name { get { return m_name; } }

        #endregion

        #region constructor
        public WebbrowserFrame( string name )
        {
            m_name = name;
            m_actionsToDo = new ArrayList();
            m_scriptsToDo = new ArrayList();
        }
        #endregion

        #region public methods
        public void AddActionToDo( object action )
        {
            m_actionsToDo.Add( action );
        }
        public void AddScriptToDo( object script )
        {
            m_scriptsToDo.Add( script );
        }
        #endregion
    }

    //added for buffering actions:
    public class BufferedItem
    {
        /// <summary>
        /// With scriptOrAction true, details is {script name, object[] args}. With false, it is a
        /// string[] {id, property, value} held as object[], which replay casts back to string[].
        /// </summary>
        public BufferedItem( bool scriptOrAction, object[] details )
        {
            m_scriptOrAction = scriptOrAction;
            m_details = details;
        }
        private bool m_scriptOrAction;
        public bool ScriptOrAction { get { return m_scriptOrAction; } }
        private object[] m_details;
        public object[] Details { get { return m_details; } }
    }

    #endregion

    public delegate int HookProc( int nCode, UIntPtr wParam, IntPtr lParam );

    public delegate void UpdateTimerCallback( bool b_enabled );
}
