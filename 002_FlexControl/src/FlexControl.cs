/*
 * Wraps one WinForms Control or Timer described by an XML element and links it into a tree of
 * parent and child wrappers that share one IFlexControl host. Construction runs Init on the base,
 * names the control, links it to its parent, reads propertydefault, eventdefault, event, include
 * and for nodes, builds child wrappers from their tags, applies looked-up property defaults
 * through SetProperty and finally raises the active event. Properties are set and read by string
 * name through SetProperty and GetProperty, with defaults searched on the control itself, then its
 * ancestors, then the host. The static DeFormat family expands %[...] references, $[...]
 * String.Format calls and #[...] integer arithmetic inside strings, using Calculate,
 * FindClosingTag and a backslash escape pass. Mouse, key and focus handlers forward events to the
 * host with this control's TriggerList and drive a timer that grows and shrinks an optional popup
 * image.
 */
using System;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Drawing;
using System.Xml.XPath;
using System.Windows.Forms;
using System.ComponentModel;

using Microsoft.Win32;

using FlexInterop;

using FlexAnimation;

namespace FlexControl
{
	public class FlexControl : FlexValue, IFlexAnimationEvent
	{
		/// <summary>
		/// Picks which placeholder kind DeFormat scans for. ALL makes it take whichever of %[, $[
		/// and #[ comes first in the remaining text; CALC_EXPRESSION is used for the recursive pass
		/// that evaluates parenthesised arithmetic.
		/// </summary>
		public enum FORMAT_TYPE
		{
			ALL=0,
			REFERENCE=1,
			FORMATTING=2,
			MATH_EXPRESSION=3,
			CALC_EXPRESSION=4,
		};

		/// <summary>
		/// Direction in which PopupTimerTick resizes the popup image on each tick; the mouse and
		/// focus handlers set it and enable the timer, and the tick disables the timer when the
		/// size limit for the state is reached.
		/// </summary>
		private enum POPUPSTATE
		{
			NONE=0,
			ENTERING=1,
			EXITING=2,
			CLICK_DOWN=3,
			CLICK_UP=4
		};

		/// <summary>
		/// Tells C2Other where to stop: C2FORM returns the offset inside the enclosing Form,
		/// C2SCREEN also adds that Form's Left or Top.
		/// </summary>
		private enum COORDINATE_TYPE
		{
			C2FORM=0,
			C2SCREEN=1
		};

		// sizes
		private int m_minW = 48;
		/// <summary>
		/// Popup image size limits and step sizes; these start values hold only until
		/// PopupInitialize recomputes all six from the loaded image.
		/// </summary>
		private int m_minH = 48;
		private int m_maxW = 64;
		private int m_maxH = 64;
		private int m_stepW = 4;
		private int m_stepH = 4;
		private int m_clickDepth = 4;

		// tags
		public const string XPATH_FLEXGUI = "flexgui";
		/// <summary>
		/// Element, attribute and value names of the XML layout. The same strings serve as property
		/// names for SetProperty and GetProperty and as the literal values they compare against, so
		/// a change here changes the accepted input everywhere.
		/// </summary>
		public const string XPATH_GLOBAL = "global";
		public const string XPATH_GUI = "gui";
		public const string XPATH_INCLUDE = "include";
		public const string XPATH_USERCONFIG = "userconfig";
		public const string XPATH_CATEGORY = "category";
		public const string XPATH_NAMEWIDTH = "namewidth";
		public const string XPATH_DATA = "data";
		public const string XPATH_TRACING = "tracing";
		public const string XPATH_FILE = "file";
		public const string XPATH_ERROR = "error";
		public const string XPATH_THIS = "this";
		public const string XPATH_VARIANT = "variant";
		public const string XPATH_CONTROL = "control";
		public const string XPATH_PLUGIN = "plugin";
		public const string XPATH_MAINFORM = "mainform";
		public const string XPATH_VARIABLE = "variable";
		public const string XPATH_FUNCTION = "function";
		public const string XPATH_PROPERTY = "property";
		public const string XPATH_PROPERTYDEFAULT = "propertydefault";
		public const string XPATH_NAME = "name";
		public const string XPATH_VALUE = "value";
		public const string XPATH_TRUE = "true";
		public const string XPATH_FALSE = "false";
		public const string XPATH_DATE = "date";
		public const string XPATH_TIME = "time";
		public const string XPATH_START = "start";
		public const string XPATH_STOP = "stop";
		public const string XPATH_IF = "if";
		public const string XPATH_FOR = "for";
		public const string XPATH_SWITCH = "switch";
		public const string XPATH_CASE = "case";
		public const string XPATH_BREAK = "break";
		public const string XPATH_LEVEL = "level";
		public const string XPATH_INDEX = "index";
		public const string XPATH_STEP = "step";
		public const string XPATH_ACTION = "action";
		public const string XPATH_RETURN = "return";
		public const string XPATH_TYPE = "type";
		public const string XPATH_PARAM = "p";
		public const string XPATH_FORM = "form";
		public const string XPATH_PANEL = "panel";
		public const string XPATH_TABLE = "table";
		public const string XPATH_CELL = "cell";
		public const string XPATH_LABEL = "label";
		public const string XPATH_BUTTON = "button";
		public const string XPATH_RADIOBUTTON = "radiobutton";
		public const string XPATH_CHECKBOX = "checkbox";
		public const string XPATH_TEXTBOX = "textbox";
		public const string XPATH_COMBOBOX = "combobox";
		public const string XPATH_TRACKBAR = "trackbar";
		public const string XPATH_MAINMENU = "mainmenu";
		public const string XPATH_MENU = "menu";
		public const string XPATH_MENU_ITEM = "menuitem";
		public const string XPATH_WEBBROWSER = "webbrowser";
		public const string XPATH_TABCONTROL = "tabcontrol";
		public const string XPATH_DATAGRIDVIEW = "datagridview";
		public const string XPATH_FONT = "font";
		public const string XPATH_TIMER = "timer";
		public const string XPATH_INTERVAL = "interval";
		public const string XPATH_BOLD = "bold";
		public const string XPATH_ITALIC = "italic";
		public const string XPATH_UNDERLINE = "underline";
		public const string XPATH_STRIKEOUT = "strikeout";
		public const string XPATH_FAMILY = "family";
		public const string XPATH_SIZE = "size";
		public const string XPATH_STARTPOSITION = "startposition";
		public const string XPATH_CENTERSCREEN = "centerscreen";
		public const string XPATH_WINDOWSTATE = "windowstate";
		public const string XPATH_NORMAL = "normal";
		public const string XPATH_MINIMIZED = "minimized";
		public const string XPATH_MAXIMIZED = "maximized";
		public const string XPATH_MAXIMIZEBOX = "maximizebox";
		public const string XPATH_MINIMIZEBOX = "minimizebox";
		public const string XPATH_CONTROLBOX = "controlbox";
		public const string XPATH_ENABLED = "enabled";
		public const string XPATH_VISIBLE = "visible";
		public const string XPATH_ZORDER = "zorder";
		public const string XPATH_FRONT = "front";
		public const string XPATH_BACK = "back";
		public const string XPATH_TEXT = "text";
		public const string XPATH_TOOLTIP = "tooltip";
		public const string XPATH_HELP = "help";
		public const string XPATH_COMMENT = "comment";
		public const string XPATH_USERDATA = "userdata";
		public const string XPATH_FORMAT = "format";
		public const string XPATH_HEX = "hex";
		public const string XPATH_X = "x";
		public const string XPATH_X2FORM = "x2form";
		public const string XPATH_X2SCREEN = "x2screen";
		public const string XPATH_Y = "y";
		public const string XPATH_Y2FORM = "y2form";
		public const string XPATH_Y2SCREEN = "y2screen";
		public const string XPATH_DIRECTION = "direction";
		public const string XPATH_WIDTH = "width";
		public const string XPATH_HEIGHT = "height";
		public const string XPATH_DOCK = "dock";
		public const string XPATH_ANCHOR = "anchor";
		public const string XPATH_MULTILINE = "multiline";
		public const string XPATH_SCROLLBARS = "scrollbars";
		public const string XPATH_FILTER = "filter";
		public const string XPATH_AUTOSIZE = "autosize";
		public const string XPATH_MINIMUM = "minimum";
		public const string XPATH_MAXIMUM = "maximum";
		public const string XPATH_ORIENTATION = "orientation";
		public const string XPATH_VERTICAL = "vertical";
		public const string XPATH_HORIZONTAL = "horizontal";
		public const string XPATH_NONE = "none";
		/// <summary>
		/// XPATH_LEFT and XPATH_RIGHT are also the group names Calculate and CheckCondition read
		/// from their regular expressions, whose patterns spell "left" and "right" literally, so
		/// these two values have to stay equal to those group names.
		/// </summary>
		public const string XPATH_LEFT = "left";
		public const string XPATH_RIGHT = "right";
		public const string XPATH_BOTTOM = "bottom";
		public const string XPATH_TOP = "top";
		public const string XPATH_FILL = "fill";
		public const string XPATH_ICON = "Icon";
		public const string XPATH_POPUPIMAGE= "popupimage";
		public const string XPATH_BACKGROUNDIMAGE = "backgroundimage";
		public const string XPATH_BACKGROUNDIMAGEUP = "backgroundimageup";
		public const string XPATH_BACKGROUNDIMAGEDOWN = "backgroundimagedown";
		public const string XPATH_IMAGE = "image";
		public const string XPATH_IMAGEUP = "imageup";
		public const string XPATH_IMAGEDOWN = "imagedown";
		public const string XPATH_BACKCOLOR = "backcolor";
		public const string XPATH_FORECOLOR = "forecolor";
		public const string XPATH_TEXTALIGN = "textalign";
		public const string XPATH_TOPLEFT = "topleft";
		public const string XPATH_TOPCENTER = "topcenter";
		public const string XPATH_TOPRIGHT = "topright";
		public const string XPATH_MIDDLELEFT = "middleleft";
		public const string XPATH_MIDDLECENTER = "middlecenter";
		public const string XPATH_MIDDLERIGHT = "middleright";
		public const string XPATH_BOTTOMLEFT = "bottomleft";
		public const string XPATH_BOTTOMCENTER = "bottomcenter";
		public const string XPATH_BOTTOMRIGHT = "bottomright";
		public const string XPATH_FLATSTYLE = "flatstyle";
		public const string XPATH_FLAT = "flat";
		public const string XPATH_POPUP = "popup";
		public const string XPATH_STANDARD = "standard";
		public const string XPATH_SYSTEM = "system";
		public const string XPATH_ITEM = "item";
		public const string XPATH_ADDITEMLIST = "additemlist";
		public const string XPATH_ADDITEM = "additem";
		public const string XPATH_REMOVEITEM = "removeitem";
		public const string XPATH_CLEAR = "clear";
		public const string XPATH_ITEMLIST = "itemlist";
		public const string XPATH_SHOW = "show";
		public const string XPATH_MODAL = "modal";
		public const string XPATH_MODELESS = "modeless";
		public const string XPATH_CHECKED = "checked";
		public const string XPATH_URL = "url";
		public const string XPATH_REFRESH = "refresh";
		public const string XPATH_TOPMOST = "topmost";
		public const string XPATH_ACCEPTFOCUS = "acceptfocus";
		public const string XPATH_BORDERSTYLE = "borderstyle";
		public const string XPATH_FIXED3D = "fixed3d";
		public const string XPATH_FIXEDSINGLE = "fixedsingle";
		public const string XPATH_FIXEDDIALOG = "fixeddialog";
		public const string XPATH_FIXEDTOOLWINDOW = "fixedtoolwindow";
		public const string XPATH_SIZABLE = "sizable";
		public const string XPATH_SIZABLETOOLWINDOW = "sizabletoolwindow";
		public const string XPATH_FOREGROUNDWINDOW = "foregroundwindow";
		public const string XPATH_OPACITY = "opacity";
		public const string XPATH_MENUPARENT = "menuparent";
		public const string XPATH_SELECTCOLOR = "selectcolor";
		public const string XPATH_MULTISELECT = "multiselect";
		public const string XPATH_ROW = "row";
		public const string XPATH_CURRENTX = "currentx";
		public const string XPATH_CURRENTY = "currenty";
		public const string XPATH_CURRENTCOLUMN = "currentcolumn";
		public const string XPATH_CURRENTROW = "currentrow";
		public const string XPATH_NEXTCOLUMN = "nextcolumn";
		public const string XPATH_NEXTROW = "nextrow";
		public const string XPATH_ADDCONTROL = "addcontrol";
		public const string XPATH_REMOVECONTROL = "removecontrol";
		public const string XPATH_CLEARTABLE = "cleartable";
		public const string XPATH_EVENT = "event";
		public const string XPATH_EVENTDEFAULT = "eventdefault";
		public const string XPATH_CONDITION = "condition";

	  	// events
	  	public const string EVENT_ACTIVATED		= "activated";
	  	/// <summary>
	  	/// Event names handed to IFlexControl.HandleEvent together with TriggerList; the WinForms
	  	/// handlers near the end map mouse, key and focus events onto them, and Initialize and
	  	/// Dispose raise active and inactive.
	  	/// </summary>
	  	public const string EVENT_ACTIVE		= "active";
	  	public const string EVENT_INACTIVE		= "inactive";
    	public const string EVENT_CLICK			= "click";
	  	public const string EVENT_DOUBLECLICK 	= "doubleclick";
	  	public const string EVENT_MOUSELEFTDOWN	= "mouseleftdown";
	  	public const string EVENT_MOUSELEFTUP	= "mouseleftup";
	  	public const string EVENT_MOUSERIGHTDOWN	= "mouserightdown";
	  	public const string EVENT_MOUSERIGHTUP	= "mouserightup";
	  	public const string EVENT_MOUSEMIDDLEDOWN	= "mousemiddledown";
	  	public const string EVENT_MOUSEMIDDLEUP	= "mousemiddleup";
	  	public const string EVENT_MOUSEENTER	= "mouseenter";
	  	public const string EVENT_MOUSELEAVE	= "mouseleave";
	  	public const string EVENT_MOUSEMOVE		= "mousemove";
	  	public const string EVENT_KEYDOWN		= "keydown";
	  	public const string EVENT_KEYUP			= "keyup";
	  	public const string EVENT_KEYPRESS		= "keypress";
	  	public const string EVENT_GOTFOCUS		= "gotfocus";
	  	public const string EVENT_LOSTFOCUS		= "lostfocus";
	  	public const string EVENT_LOAD			= "load";
	  	public const string EVENT_CLOSING		= "closing";
	  	public const string EVENT_PAINT			= "paint";
	  	public const string EVENT_SELECT		= "select";
	  	public const string EVENT_DESELECT		= "deselect";
	  	public const string EVENT_TICK			= "tick";
	  	public const string EVENT_TEXTCHANGED	= "textchanged";
	  	public const string EVENT_SELECTEDINDEXCHANGED	= "selectedindexchanged";
	  	public const string EVENT_ANIMATIONSTART	= "animationstart";
	  	public const string EVENT_ANIMATIONSTOP		= "animationstop";
	  	public const string EVENT_VALUECHANGED		= "valuechanged";

	  	// Action Commands
	  	public const string ACTION_SHUTDOWN				= "shutdown";
	  	public const string ACTION_QUIT					= "quit";
	  	public const string ACTION_REGEXP				= "regexp";
	  	public const string ACTION_SUBSTRING			= "substring";
	  	public const string ACTION_SPLITSTRING			= "splitstring";
	  	public const string ACTION_STRINGLENGTH			= "stringlength";
	  	public const string ACTION_ADD					= "add";
	  	public const string ACTION_SUB					= "sub";
	  	public const string ACTION_MUL					= "mul";
	  	public const string ACTION_DIV					= "div";
	  	public const string ACTION_SIGN					= "sign";
	  	public const string ACTION_MAX					= "max";
	  	public const string ACTION_MIN					= "min";
	  	public const string ACTION_CREATEDIRECTORY		= "createdirectory";
	  	public const string ACTION_INVOKE				= "invoke";
	  	public const string ACTION_INVOKESTATIC			= "invokestatic";
	  	public const string ACTION_INVOKEEMBEDDED		= "invokeembedded";
	  	public const string ACTION_KILL					= "kill";
	  	public const string ACTION_TIMEOUT				= "timeout";
	  	public const string ACTION_MSGBOX				= "msgbox";
	  	public const string ACTION_KEYSIM				= "keysim";
	  	public const string ACTION_MOUSESHOW			= "mouseshow";
	  	public const string ACTION_MOUSEMOVESIM			= "mousemovesim";
	  	public const string ACTION_MOUSECLICKSIM		= "mouseclicksim";
	  	public const string ACTION_MOUSERIGHTCLICKSIM	= "mouserightclicksim";
	  	public const string ACTION_MOVE					= "move";
	  	public const string ACTION_MOVERELATIVE			= "moverelative";
	  	public const string ACTION_STARTANIMATION		= "startanimation";
	  	public const string ACTION_STOPANIMATION		= "stopanimation";
	  	public const string ACTION_TEXTAPPEND			= "textappend";
	  	public const string ACTION_HELP					= "help";
	  	public const string ACTION_LOCK					= "lock";
	  	public const string ACTION_CRC16				= "crc16";
	  	public const string ACTION_CRC32				= "crc32";
	  	public const string ACTION_RANDOMNUMBER			= "randomnumber";
	  	public const string ACTION_PLUGINDUMP			= "plugindump";
	  	public const string ACTION_DRIVESERIAL			= "driveserial";
	  	public const string ACTION_USERCONFIGSHOW		= "userconfigshow";
	  	public const string ACTION_USERCONFIGSAVE		= "userconfigsave";
	  	public const string XPATH_DLGCOLOR				= "dlgcolor";
	  	public const string XPATH_DLGFILEOPEN			= "dlgfileopen";
	  	public const string XPATH_DLGDIRECTORY			= "dlgdirectory";
	  	public const string ACTION_EVENT				= "event";

	  	// internal variables
	  	public const string VARIABLE_MOUSEX			= "_mousex";
	  	/// <summary>
	  	/// Names of variables in IFlexControl.FlexVariableList; OnMouseMove writes the pointer
	  	/// position into _mousex and _mousey, but only when the host already holds entries with
	  	/// those names.
	  	/// </summary>
	  	public const string VARIABLE_MOUSEY			= "_mousey";
	  	public const string VARIABLE_SCREENWIDTH	= "_screenwidth";
	  	public const string VARIABLE_SCREENHEIGHT	= "_screenheight";
	  	public const string VARIABLE_CWD			= "_cwd";
	  	public const string VARIABLE_NAME			= "_name";
		public const string VARIABLE_IP				= "_ip";
		public const string VARIABLE_MAC			= "_mac";
		public const string VARIABLE_CPUID			= "_cpuid";
		public const string VARIABLE_YEAR			= "_year";
		public const string VARIABLE_MONTH			= "_month";
		public const string VARIABLE_DAY			= "_day";
		public const string VARIABLE_HOUR			= "_hour";
		public const string VARIABLE_MINUTE			= "_minute";
		public const string VARIABLE_SECOND			= "_second";
		public const string VARIABLE_TRACING		= "_tracing";
	  	public const string VARIABLE_CONTROL		= "_control";

		/// <summary>
		/// Host shared by every wrapper in the tree; it receives errors and events and provides
		/// tracing, name lookup, fonts, forms, the global property defaults and the control
		/// counter. Assigned in Initialize before the other members read it.
		/// </summary>
		private IFlexControl m_iFlexControl;

		// control
		private Control m_control;
		private bool m_b_disposeControl = false; // whether to dispose or not
		/// <summary>
		/// Guards the handler block in AddChilds. ConfigureFromXML, and with it AddChilds, can run
		/// more than once for one control when include and for nodes feed fragments back, and
		/// without this flag each run would subscribe every handler again so each event would be
		/// raised several times.
		/// </summary>
		private bool m_b_handlersAttached = false;
		/// <summary>
		/// Set by the first ApplyPropertyDefault(bool) pass. Combo box item properties append
		/// rather than replace, so later passes, such as the one each ActivateVariant call makes,
		/// skip them unless a clear default is found.
		/// </summary>
		private bool m_b_itemDefaultsApplied = false;

		// timer
		private Timer m_timer = null;

		// FlexMenu
		private FlexMenu m_flexMenu = null;

		// tree
		protected FlexControl m_parent;
		/// <summary>
		/// Child wrappers in creation order; a child adds itself here from Initialize, and Dispose
		/// and ActivateVariant walk the list recursively.
		/// </summary>
		private System.Collections.ArrayList m_childs;
		/// <summary>
		/// Nearest ancestor whose Control is a FlexForm, fixed when Initialize runs; null when
		/// there is no such ancestor.
		/// </summary>
		private FlexForm m_form;

		// plugIn stuff
		private bool m_b_plugIn;

		// default values
		private FlexValueList m_propertyDefaultList;
		/// <summary>
		/// m_triggerList holds this element's event nodes and is what HandleEvent passes to the
		/// host; m_triggerDefaultList holds eventdefault nodes. Both, like the property default
		/// list, start empty in Initialize and are filled by ConfigureFromXML.
		/// </summary>
		private FlexValueList m_triggerList;
		private FlexValueList m_triggerDefaultList;

		// images
		private Image m_imageDown;
		/// <summary>
		/// Loaded from file paths by SetProperty; OnMouseDown and OnMouseUp swap a FlexButton's
		/// BackgroundImage between the two background images.
		/// </summary>
		private Image m_imageUp;
		private Image m_backgroundImageDown;
		private Image m_backgroundImageUp;

		/// <summary>
		/// Switch for variant lookups, set by the variant property. When a named variant is active
		/// and this is false, GetPropertyDefault finds nothing at any level, because it does not
		/// fall back to the plain lookup.
		/// </summary>
		private bool m_b_variant;
		/// <summary>
		/// Active variant; ActivateVariant replaces it with a copy whose name has been expanded by
		/// DeFormat, and GetPropertyDefault compares entries against that name.
		/// </summary>
		private FlexValue m_variant;
		private string m_help;
		private string m_comment;

		/// <summary>
		/// UserData entries for property names that start with userdata; SetProperty updates the
		/// entry with the same ID or appends one, GetProperty returns its Value.
		/// </summary>
		private System.Collections.ArrayList m_userDataList;

		// animation stuff
		private FlexAnimation.FlexAnimation m_flexAnimation;
		/// <summary>
		/// Last direction computed by FlexAnimation.CalculateDirection from the x and y changes in
		/// FlexAnimationSetBounds; read through the direction property and starts at 0.
		/// </summary>
		private int m_direction;

		// web browser stuff
		private FlexWebBrowser m_flexWebBrowser = null;

		// image popup
		private POPUPSTATE m_popupState;
		/// <summary>
		/// Created once by SetPopupImage with a 30 ms interval and PopupTimerTick as its handler;
		/// the mouse and focus handlers enable it and the tick disables it once the limit for the
		/// current state is reached. m_popupImage is the PictureBox placed inside Control.
		/// </summary>
		private Timer m_popupTimer = null;
		private PictureBox m_popupImage = null;

		/// <summary>
		/// These setters have empty bodies, so assignment is ignored; the fields behind them change
		/// only through Initialize, ConfigureFromXML and the other methods of this class.
		/// </summary>
		public IFlexControl IFlexControl { get {return m_iFlexControl; } set {} }

		public Control Control { get {return m_control; } set {} }
		public Timer Timer { get {return m_timer; } set {} }

		public Image ImageUp { get {return m_imageUp; } set { m_imageUp = value; }}
		public Image ImageDown { get {return m_imageDown; } set { m_imageDown = value; }}
		public Image BackgroundImageUp { get {return m_backgroundImageUp; } set { m_backgroundImageUp = value;}}
		public Image BackgroundImageDown { get {return m_backgroundImageDown; } set { m_backgroundImageDown = value;}}

		public FlexControl Parent { get {return m_parent; } set {} }
		public System.Collections.ArrayList Childs { get {return m_childs; } set {} }
		public FlexForm Form { get {return m_form; } set {} }

		public FlexValueList PropertyDefaultList { get {return m_propertyDefaultList; } set {} }
		public FlexValueList TriggerList { get {return m_triggerList; } set {} }
		public FlexValueList TriggerDefaultList { get {return m_triggerDefaultList; } set {} }
		public string Help { get {return m_help; } set { m_help = value; } }
		public string Comment { get {return m_comment; } set { m_comment = value; } }

		public bool IsPlugInControl { get {return m_b_plugIn; } set { m_b_plugIn = value;} }

		public FlexAnimation.FlexAnimation Animation { get {return m_flexAnimation; } set {} }
		public int Direction { get {return m_direction; } set {} }

		public FlexValue Variant { get {return m_variant; } set {} }

		/// <summary>
		/// The getter returns the AnchorStyles name text, such as "Top, Left", or "None" without a
		/// Control. The setter takes a comma-separated list, resets the anchor to None and ORs in
		/// each recognised token, so "left,top" gives Top|Left; a "none" token stops at once with
		/// None, and tokens are matched exactly, so " top" with a leading space or "Top" is
		/// ignored. SetProperty reaches the setter only when m_control is set.
		/// </summary>
		public string Anchor
		{
			get
			{
				if(Control == null)
					return AnchorStyles.None.ToString();
				return Control.Anchor.ToString();
			}
			set
			{
				char[] splitter = {','};
				string val = (string)value;
				string[] anchorList = val.Split(splitter);
				Control.Anchor = AnchorStyles.None;
				if(anchorList != null)
				{
					foreach(string anchor in anchorList)
					{
						switch(anchor)
						{
							case XPATH_NONE:
								{
									Control.Anchor = AnchorStyles.None;
									return;
								}
							case XPATH_LEFT:
								{
									Control.Anchor |= AnchorStyles.Left;
								break;
								}
							case XPATH_RIGHT:
								{
									Control.Anchor |= AnchorStyles.Right;
								break;
								}
							case XPATH_BOTTOM:
								{
									Control.Anchor |= AnchorStyles.Bottom;
								break;
								}
							case XPATH_TOP:
								{
									Control.Anchor |= AnchorStyles.Top;
								break;
								}
						}
					}
				}
			}
		}

		/// <summary>
		/// Passes only the host's tracing object to the base and sets nothing else; one of the
		/// Initialize overloads has to run before other members, since they read m_iFlexControl and
		/// the lists Initialize creates.
		/// </summary>
		public FlexControl(IFlexControl iFlexControl)
		: base(iFlexControl.FlexTracing)
		{
		}

		/// <summary>
		/// Builds the whole wrapper in one step: Initialize reads the XML, creates the children and
		/// applies defaults before the constructor returns, so by then the child subtree exists and
		/// the active event has been raised.
		/// </summary>
		public FlexControl(System.Xml.XPath.XPathNodeIterator iter, System.Object obj, bool b_disposeControl, FlexControl parent, IFlexControl iFlexControl, bool b_plugIn)
		: base(iFlexControl.FlexTracing)
		{
			m_b_disposeControl = b_disposeControl;
			Initialize(iter, obj, parent, iFlexControl, b_plugIn);
		}

		/// <summary>
		/// Raises inactive on this control first and then disposes children depth first, so a
		/// parent's inactive trigger runs before any of its descendants'. The WinForms control and
		/// timer are not disposed here.
		/// </summary>
		public virtual void Dispose()
		{
			m_iFlexControl.HandleEvent(this, TriggerList, FlexControl.EVENT_INACTIVE, null, "Control is inactive.", true);
			if(m_childs != null)
			{
				foreach(FlexControl flexControl in m_childs)
				{
					flexControl.Dispose();
				}
			}
		}

		/// <summary>
		/// Base setup shared by both overloads. m_iFlexControl is assigned before DeFormat expands
		/// the name, because expansion resolves references through the host, and m_parent is
		/// assigned before GetParentForm, which climbs from it. Errors go to OnError and are not
		/// rethrown, so a failure leaves the wrapper partly set up.
		/// </summary>
		public void Initialize(string name, System.Object obj, FlexControl parent, IFlexControl iFlexControl, bool b_plugIn)
		{
			try
			{
				m_name = name;

				m_iFlexControl = iFlexControl;
				m_userDataList = new System.Collections.ArrayList();

				m_popupState = POPUPSTATE.NONE;
				m_popupTimer = null;
				m_popupImage = null;

				m_control = null;
				m_timer = null;

				m_flexMenu = null;

				// obj may be a Control, a Timer or neither; whether m_control or m_timer ends up
				// set decides which property branches SetProperty and GetProperty can use.
				if(obj is Control)
				{
					m_control = (Control)obj;
				}
				if(obj is Timer)
				{
					m_timer = (Timer)obj;
				}

				m_b_plugIn = b_plugIn;

				// The name may itself contain placeholders, such as a %[...] reference, and is
				// expanded in this control's context before tracing and the duplicate check use
				// it.
				m_name = DeFormat(IFlexControl, this, m_name);
				IFlexControl.FlexTracing.TraceControl(this);

				m_parent = parent;

				m_childs = new System.Collections.ArrayList();
				m_form = GetParentForm();

				// A duplicate name is only reported; the control is still created and linked into
				// the tree.
				FlexControl existingControl = IFlexControl.FindFlexControl(m_name);
				if(existingControl != null)
				{
					IFlexControl.OnError(this, "The control name '" + m_name + "' is used more than once. This will cause conflicts at runtime.");
				}

				if(parent != null)
				{
					parent.Childs.Add(this);
					// Forms are top-level windows and are not placed inside the parent's control;
					// other controls become children of the parent's WinForms control so they are
					// laid out and drawn inside it. A parent without a Control, such as a timer
					// wrapper, only records the child in Childs.
					if(m_control != null && parent.Control != null && !(m_control is Form))
					{
						parent.Control.Controls.Add(m_control);
					}
				}

				// Created empty here and filled by ConfigureFromXML; a control built through this
				// overload alone keeps empty lists.
				m_propertyDefaultList = new FlexValueList();
				m_triggerDefaultList = new FlexValueList();
				m_triggerList = new FlexValueList();

				// Variant lookups are on by default; the variant property can turn them off.
				m_b_variant =  true;
				m_variant = null;
			}
			catch(Exception e)
			{
				if(iFlexControl != null)
					iFlexControl.OnError(this, e);
			}
		}

		/// <summary>
		/// Full setup from an XML node in a fixed order: base Init on the node, naming, tree
		/// linking, XML configuration and child creation, logged default application, animation
		/// setup and finally the active event, so triggers on active see the configured control and
		/// its children.
		/// </summary>
		public void Initialize(System.Xml.XPath.XPathNodeIterator iter, System.Object obj, FlexControl parent, IFlexControl iFlexControl, bool b_plugIn)
		{
			try
			{
				Init(iter);
				// When the element gives no name, a numbered one is generated from the host
				// counter, e.g. counter 7 gives "_ctrl_0007"; the format pads to four digits but
				// does not cut, so 12345 gives "_ctrl_12345".
				if(m_name == null)
				{
					m_name = "_ctrl_" + iFlexControl.NumberOfControls.ToString("0000");
					iFlexControl.NumberOfControls++;
				}

				Initialize(m_name, obj, parent, iFlexControl, b_plugIn);

				// With a null iterator the control gets no defaults lists, children or handlers
				// from XML, but defaults from ancestors and the host still apply below.
				if(iter != null)
				{
					ConfigureFromXML(iter);
				}

				ApplyPropertyDefault(true);

				// This wrapper is passed as the owner and as the IFlexAnimationEvent receiver, so
				// the animation's bounds changes and start, stop and error reports come back to
				// FlexAnimationSetBounds and FlexAnimationEvent.
				m_flexAnimation = new FlexAnimation.FlexAnimation(this, Control, this);
				m_direction = 0;

				m_iFlexControl.HandleEvent(this, TriggerList, FlexControl.EVENT_ACTIVE, null, "Control is active.", true);
			}
			catch(Exception e)
			{
				if(iFlexControl != null)
					iFlexControl.OnError(this, e);
			}
		}

		/// <summary>
		/// Reads the direct child elements of the node. propertydefault, eventdefault and event
		/// nodes go into the three lists; include and for nodes are handed to the host with a
		/// delegate wrapping this method, so fragments it feeds back pass through the same switch,
		/// child creation and plug-in step. Other tags are left to AddChilds.
		/// </summary>
		private void ConfigureFromXML(System.Xml.XPath.XPathNodeIterator iter)
		{
			try
			{
				// Empty FlexValue and FlexTask objects are passed to FlexValueList.Add with each
				// node; event lists get the FlexTask one, property defaults the plain FlexValue.
				FlexValue value = new FlexValue(null, null, null, null, null);
				FlexTask task = new FlexTask(null, null, null, null);

				System.Xml.XPath.XPathNodeIterator newIter = iter.Current.Select("*");
				while(newIter.MoveNext())
				{
					switch(newIter.Current.Name)
					{
						case XPATH_PROPERTYDEFAULT:
							{
								m_propertyDefaultList.Add(value, newIter);
								break;
							}
						case XPATH_EVENTDEFAULT:
							{
								m_triggerDefaultList.Add((FlexValue)task, newIter);
								break;
							}
						case FlexControl.XPATH_EVENT:
							{
								m_triggerList.Add((FlexValue)task, newIter);
								break;
							}
						case FlexControl.XPATH_INCLUDE:
							{
								IFlexControl.ProcessIncludes(newIter, new IncludeDelegate(this.ConfigureFromXML), FlexControl.XPATH_GUI);
								break;
							}
						case FlexControl.XPATH_FOR:
							{
								IFlexControl.ProcessStaticForLoops(newIter, new StaticForLoopDelegate(this.ConfigureFromXML));
 								break;
							}
					}
				}

				// Runs after the switch, so this element's defaults and events are in the lists
				// before its children are built and look up their own defaults through this
				// control.
				AddChilds(iter);

				// The host's plug-in hook gets this control and the node after its children exist.
				m_iFlexControl.PlugInInstantiate(this, iter);
			}
			catch(Exception e)
			{
				m_iFlexControl.OnError(this, e);
			}
		}

		/// <summary>
		/// Builds children in two passes. Form elements are created first and registered in the
		/// host's FlexFormList whether or not this wrapper has a Control; the remaining recognised
		/// tags need a WinForms container and are skipped when m_control is null.
		/// </summary>
		private void AddChilds(System.Xml.XPath.XPathNodeIterator iter)
		{
			try
			{
				System.Xml.XPath.XPathNodeIterator newIter = iter.Current.Select(XPATH_FORM);
				while(newIter.MoveNext())
				{
					FlexForm form = new FlexForm(newIter, this, m_iFlexControl);
					if(form != null)
					{
						IFlexControl.FlexFormList.Add(form);
					}
				}

				if(m_control != null)
				{
					// Each constructor receives this as parent; the new objects are not kept in a
					// variable here, since the tree link comes from Initialize adding a control to
					// its parent's Childs. Unknown tags, form included, fall through the switch.
					newIter = iter.Current.Select("*");
					while(newIter.MoveNext())
					{
						string tag = newIter.Current.Name;
						switch(tag)
						{
							case XPATH_PANEL:
								{
									new FlexPanel(newIter, this, m_iFlexControl);
									break;
								}
							case XPATH_TABLE:
								{
									new FlexTable(newIter, this, m_iFlexControl);
									break;
								}
							case XPATH_LABEL:
								{
									new FlexLabel(newIter, this, m_iFlexControl);
									break;
								}
							case XPATH_BUTTON:
								{
									new FlexButton(newIter, this, m_iFlexControl);
									break;
								}
							case XPATH_RADIOBUTTON:
								{
									new FlexRadioButton(newIter, this, m_iFlexControl);
									break;
								}
							case XPATH_CHECKBOX:
								{
									new FlexCheckBox(newIter, this, m_iFlexControl);
									break;
								}
							case XPATH_TEXTBOX:
								{
									new FlexTextBox(newIter, this, m_iFlexControl);
									break;
								}
							case XPATH_COMBOBOX:
								{
									new FlexComboBox(newIter, this, m_iFlexControl);
									break;
								}
							case XPATH_TRACKBAR:
								{
									new FlexTrackBar(newIter, this, m_iFlexControl);
									break;
								}
							case XPATH_WEBBROWSER:
								{
									new FlexWebBrowser(newIter, this, m_iFlexControl);
									break;
								}
							case XPATH_TABCONTROL:
								{
									new FlexTabControl(newIter, this, m_iFlexControl);
									break;
								}
							case XPATH_DATAGRIDVIEW:
								{
									new FlexDataGridView(newIter, this, m_iFlexControl);
									break;
								}
							case XPATH_MENU:
								{
									// A menu element becomes the context menu of this control and
									// is kept in m_flexMenu; a second menu element replaces the
									// first.
									m_control.ContextMenu = m_flexMenu = new FlexMenu(newIter, this);
									break;
								}
							case XPATH_MAINMENU:
								{
									// A mainmenu is applied only when this wrapper's control is a
									// FlexForm; elsewhere it is ignored.
									if(m_control is FlexForm)
									{
										((FlexForm) m_control).Menu = new FlexMainMenu(newIter, this);
									}
									break;
								}
						}
					}

					// Handlers are attached after the children are created, and only on the first
					// call for this control.
					if(m_b_handlersAttached)
						return;
					m_b_handlersAttached = true;
					m_control.Click += new System.EventHandler(OnClick);
					m_control.DoubleClick += new System.EventHandler(OnDoubleClick);
					m_control.SizeChanged += new System.EventHandler(this.OnSizeChanged);
					m_control.GotFocus += new System.EventHandler(this.OnGotFocus);
					m_control.LostFocus += new System.EventHandler(this.OnLostFocus);
					m_control.MouseEnter += new System.EventHandler(this.OnMouseEnter);
					m_control.MouseLeave += new System.EventHandler(this.OnMouseLeave);
					m_control.MouseDown += new System.Windows.Forms.MouseEventHandler(OnMouseDown);
					m_control.MouseUp += new System.Windows.Forms.MouseEventHandler(OnMouseUp);
					m_control.MouseMove += new System.Windows.Forms.MouseEventHandler(OnMouseMove);
					m_control.KeyDown += new System.Windows.Forms.KeyEventHandler(OnKeyDown);
					m_control.KeyUp += new System.Windows.Forms.KeyEventHandler(OnKeyUp);
					m_control.KeyPress += new System.Windows.Forms.KeyPressEventHandler(OnKeyPress);
				}
			}
			catch(Exception e)
			{
				m_iFlexControl.OnError(this, e);
			}
		}

		/// <summary>
		/// Sets the location in the parent's client coordinates and keeps the current size; without
		/// a Control it does nothing.
		/// </summary>
		public void Move(int x, int y)
	 	{
			try
			{
				if(Control != null)
				{
					Control.SetBounds(x, y, Control.Width, Control.Height);
				}
			}
			catch(Exception e)
			{
				m_iFlexControl.OnError(this, e);
			}
		}

		/// <summary>
		/// Offsets the current location, e.g. a control at (10, 20) moved by (5, -3) ends at (15,
		/// 17); the size stays the same.
		/// </summary>
		public void MoveRelative(int x, int y)
	 	{
			try
			{
				if(Control != null)
				{
					Control.SetBounds(Control.Location.X + x, Control.Location.Y + y, Control.Width, Control.Height);
				}
			}
			catch(Exception e)
			{
				m_iFlexControl.OnError(this, e);
			}
		}

		/// <summary>
		/// Switches this control and all its descendants to a variant and re-applies property
		/// defaults. A named variant is replaced by a new FlexValue whose name is expanded by
		/// DeFormat in this control's context; passing null or an unnamed variant makes lookups use
		/// plain defaults again. Each child gets this control's expanded variant and repeats the
		/// expansion on it.
		/// </summary>
		public void ActivateVariant(FlexValue variant)
		{
			try
			{
				m_variant = variant;
				if(variant != null)
				{
					if(variant.Name != null)
					{
						m_variant = new FlexValue(null, variant.Element, DeFormat(IFlexControl, this, variant.Name), null, this.FlexAttributeList);
					}
				}

				// Defaults are applied again with logging; item properties are skipped unless a
				// clear default exists, as ApplyPropertyDefault(bool) describes.
				ApplyPropertyDefault(true);

				foreach(FlexControl flexControl in Childs)
				{
					flexControl.ActivateVariant(m_variant);
				}
			}
			catch(Exception e)
			{
				m_iFlexControl.OnError(this, e);
			}
		}

		/// <summary>
		/// Climbs the FlexControl tree starting at the parent, not at this wrapper, and returns the
		/// Control of the first ancestor that is a FlexForm; a form's own wrapper therefore gets
		/// the form above it, and a wrapper with no such ancestor gets null.
		/// </summary>
		public FlexForm GetParentForm()
		{
			try
			{
		        FlexControl goUp = this;
		        while(goUp.Parent != null)
		        {
		            goUp = goUp.Parent;
		            if(goUp.Control is FlexForm)
		            {
		                return (FlexForm) goUp.Control;
		            }
		        }
			}
			catch(Exception e)
			{
				m_iFlexControl.OnError(this, e);
			}
	        return null;
		}

		/// <summary>
		/// Searches one defaults list for entries whose Name equals this control's element tag,
		/// e.g. "button" entries for a button, resolves each entry's attributes in this control's
		/// context and returns the first attribute matching type and propertyName. A null or empty
		/// list gives null.
		/// </summary>
		private FlexValue GetPropertyDefault(FlexValueList defaultList, string type, string propertyName)
		{
			try
			{
		        if(defaultList == null || defaultList.Count == 0)
		        {
		            return null;
		        }

				FlexValueList resolvedList;
				FlexValue value;
				foreach(FlexValue value1 in defaultList)
				{
					if(m_element == value1.Name)
					{
						resolvedList = value1.ResolveAttributeList(this);
						value = resolvedList.Find(type, propertyName);
						if(value != null)
						{
							return value;
						}
					}
				}
			}
			catch(Exception e)
			{
				m_iFlexControl.OnError(this, e);
			}
			return null;
		}

		/// <summary>
		/// Finds the default for one property, nearest source first: this control's own attributes,
		/// then the propertydefault lists of each ancestor from the parent upward, then the host's
		/// global list. Without a named variant each level uses the plain lookup; with one, each
		/// level searches only variant entries whose name equals m_variant.Name. Example: a button
		/// with variant "red" inside a panel checks its own "red" variant attributes, then the
		/// panel's button defaults under "red", then the global button defaults under "red".
		/// </summary>
		private FlexValue GetPropertyDefault(string propertyName)
		{
			try
			{
				FlexValue value = null;

				// look in -own/variant- defaultList
				if(m_variant == null || m_variant.Name == null || "" == m_variant.Name)
				{
					// The own attributes are searched with the element tag as the type, so an
					// attribute written on this element wins over every inherited default.
					value = this.FlexAttributeList.Find(m_element, propertyName);
				}
				else if(m_b_variant)
				{
					if(this.FlexAttributeList != null)
					{
						FlexValue value1;

						for(int i=0; value == null && i<this.FlexAttributeList.VariantList.Count; i++)
						{
							value1 = (FlexValue) this.FlexAttributeList.VariantList[i];
							if(value1.Name == m_variant.Name)
							{
								value = value1.FlexAttributeList.Find(XPATH_VARIANT, propertyName);
							}
						}
					}
				}

				if(value != null)
				{
					return value;
				}

				// look in -parent/variant- defaultList(s)
				value = null;
				FlexControl flexControl = m_parent;
				// One pass per ancestor; the first ancestor that yields a value wins, so a panel's
				// default beats the form's default above it.
				while(flexControl != null)
				{
					if(m_variant == null || m_variant.Name == null || "" == m_variant.Name)
					{
		        		value = GetPropertyDefault(flexControl.PropertyDefaultList, XPATH_PROPERTYDEFAULT, propertyName);
					}
					else if(m_b_variant)
	        		{
						int i;
						FlexValue value1;
						FlexValue value2;

						for(i=0; value == null && i<flexControl.PropertyDefaultList.Count; i++)
						{
							value1 = (FlexValue) flexControl.PropertyDefaultList[i];
							if(value1.Name == m_element)
							{
								for(int j=0; value == null && j<value1.FlexAttributeList.VariantList.Count; j++)
								{
									value2 = (FlexValue) value1.FlexAttributeList.VariantList[j];
									if(value2.Name == m_variant.Name)
									{
										value = value2.FlexAttributeList.Find(XPATH_VARIANT, propertyName);
									}
								}
							}
						}
					}

					if(value != null)
					{
						return value;
					}

					flexControl = flexControl.Parent;
				}


				// IFlexControl
				if(m_iFlexControl != null)
				{
					// look in -global- defaultList
					if(m_variant == null || m_variant.Name == null || "" == m_variant.Name)
					{
		        		value = GetPropertyDefault(IFlexControl.FlexPropertyDefaultList, XPATH_PROPERTYDEFAULT, propertyName);
					}
					else if(m_b_variant)
	        		{
						int i;
						FlexValue value1;
						FlexValue value2;

						for(i=0; value == null && i<IFlexControl.FlexPropertyDefaultList.Count; i++)
						{
							value1 = (FlexValue) IFlexControl.FlexPropertyDefaultList[i];
							if(value1.Name == m_element)
							{
								for(int j=0; value == null && j<value1.FlexAttributeList.VariantList.Count; j++)
								{
									value2 = (FlexValue) value1.FlexAttributeList.VariantList[j];
									if(value2.Name == m_variant.Name)
									{
										value = value2.FlexAttributeList.Find(XPATH_VARIANT, propertyName);
									}
								}
							}
						}
					}
				}

				// null when nothing matched at any level; ApplyPropertyDefault then leaves the
				// property unchanged.
				return value;
			}
			catch(Exception e)
			{
				m_iFlexControl.OnError(this, e);
			}
			return null;
		}

		/// <summary>
		/// Maps the nine alignment names, compared exactly and case-sensitively, to
		/// ContentAlignment; any other text gives MiddleCenter. A null argument throws from
		/// CompareTo and the exception is rethrown to the caller.
		/// </summary>
		public static ContentAlignment GetTextAlignment(string textAlign)
		{
			try
			{
				if(textAlign.CompareTo(XPATH_TOPLEFT) == 0) return ContentAlignment.TopLeft;
				if(textAlign.CompareTo(XPATH_TOPCENTER) == 0) return ContentAlignment.TopCenter;
				if(textAlign.CompareTo(XPATH_TOPRIGHT) == 0) return ContentAlignment.TopRight;

				if(textAlign.CompareTo(XPATH_MIDDLELEFT) == 0) return ContentAlignment.MiddleLeft;
				if(textAlign.CompareTo(XPATH_MIDDLECENTER) == 0) return ContentAlignment.MiddleCenter;
				if(textAlign.CompareTo(XPATH_MIDDLERIGHT) == 0) return ContentAlignment.MiddleRight;

				if(textAlign.CompareTo(XPATH_BOTTOMLEFT) == 0) return ContentAlignment.BottomLeft;
				if(textAlign.CompareTo(XPATH_BOTTOMCENTER) == 0) return ContentAlignment.BottomCenter;
				if(textAlign.CompareTo(XPATH_BOTTOMRIGHT) == 0) return ContentAlignment.BottomRight;
			}
			catch(Exception e)
			{
				throw e;
			}

			return ContentAlignment.MiddleCenter;
		}

		/// <summary>
		/// Compares with ==, so null and unknown text both fall back to Flat.
		/// </summary>
		public static System.Windows.Forms.FlatStyle GetFlatStyle(string flatStyle)
		{
			if(XPATH_FLAT == flatStyle) return System.Windows.Forms.FlatStyle.Flat;
			if(XPATH_POPUP == flatStyle) return System.Windows.Forms.FlatStyle.Popup;
			if(XPATH_STANDARD == flatStyle) return System.Windows.Forms.FlatStyle.Standard;
			if(XPATH_SYSTEM == flatStyle) return System.Windows.Forms.FlatStyle.System;

			return System.Windows.Forms.FlatStyle.Flat;
		}

		/// <summary>
		/// fixed3d, fixedsingle and none are recognised for labels, panels and text boxes; anything
		/// else gives FixedSingle.
		/// </summary>
		public static System.Windows.Forms.BorderStyle GetBorderStyle(string borderStyle)
		{
			try
			{
				if(XPATH_FIXED3D == borderStyle) return BorderStyle.Fixed3D;
				if(XPATH_FIXEDSINGLE == borderStyle) return BorderStyle.FixedSingle;
				if(XPATH_NONE == borderStyle) return BorderStyle.None;
			}
			catch(Exception e)
			{
				throw e;
			}

			return BorderStyle.FixedSingle;
		}

		/// <summary>
		/// Form counterpart of GetBorderStyle with the dialog and tool-window styles added; unknown
		/// text also gives FixedSingle.
		/// </summary>
		public static System.Windows.Forms.FormBorderStyle GetFormBorderStyle(string borderStyle)
		{
			try
			{
				if(XPATH_FIXED3D == borderStyle) return FormBorderStyle.Fixed3D;
				if(XPATH_FIXEDSINGLE == borderStyle) return FormBorderStyle.FixedSingle;
				if(XPATH_FIXEDDIALOG == borderStyle) return FormBorderStyle.FixedDialog;
				if(XPATH_FIXEDTOOLWINDOW == borderStyle) return FormBorderStyle.FixedToolWindow;
				if(XPATH_SIZABLE == borderStyle) return FormBorderStyle.Sizable;
				if(XPATH_SIZABLETOOLWINDOW == borderStyle) return FormBorderStyle.SizableToolWindow;
				if(XPATH_NONE == borderStyle) return FormBorderStyle.None;
			}
			catch(Exception e)
			{
				throw e;
			}

			return FormBorderStyle.FixedSingle;
		}

		/// <summary>
		/// Unknown or null text gives DockStyle.None, which undocks the control.
		/// </summary>
		public static System.Windows.Forms.DockStyle GetDockStyle(string dockStyle)
		{
			try
			{
				if(XPATH_NONE == dockStyle) return DockStyle.None;
				if(XPATH_LEFT == dockStyle) return DockStyle.Left;
				if(XPATH_RIGHT == dockStyle) return DockStyle.Right;
				if(XPATH_BOTTOM == dockStyle) return DockStyle.Bottom;
				if(XPATH_TOP == dockStyle) return DockStyle.Top;
				if(XPATH_FILL == dockStyle) return DockStyle.Fill;
			}
			catch(Exception e)
			{
				throw e;
			}

			return DockStyle.None;
		}

		/// <summary>
		/// Only the exact text "vertical" gives Vertical; everything else, null included, gives
		/// Horizontal.
		/// </summary>
		public static System.Windows.Forms.Orientation GetOrientation(string orientation)
		{
			try
			{
				if(XPATH_VERTICAL == orientation) return Orientation.Vertical;
			}
			catch(Exception e)
			{
				throw e;
			}

			return Orientation.Horizontal;
		}

		/// <summary>
		/// Climbs the WinForms Parent chain, not the FlexControl tree, until it reaches a FlexForm
		/// or a control with no parent. A null control gives null; a top control that is not a
		/// FlexForm makes the cast throw InvalidCastException, which is rethrown.
		/// </summary>
		public static FlexForm FlexFormItBelongsTo(Control control)
		{
			try
			{
				while(control != null && !(control is FlexForm) && control.Parent != null)
				{
					control = control.Parent;
				}

				return (FlexForm) control;
			}
			catch(Exception e)
			{
				throw e;
			}
		}

		/// <summary>
		/// Negation for text values: "true" and "false" swap, "0" gives "1", and any other text,
		/// including "1", "5" or "", gives "0". Calculate uses it for the ! operator.
		/// </summary>
		public static string Invert(string val)
		{
			try
			{
				if(val == null) return null;

				if(XPATH_TRUE == val)
					return XPATH_FALSE;

				if(XPATH_FALSE == val)
					return XPATH_TRUE;

				if(val.CompareTo("0") == 0)
					return "1";

				return "0";
			}
			catch(Exception e)
			{
				throw e;
			}
		}

		/// <summary>
		/// Splits a dotted path into its parts, e.g. "form1.button1.text" gives three tokens; empty
		/// parts are kept, so "a..b" gives three tokens with an empty middle one.
		/// </summary>
		public static string[] PropertySplit(string val)
		{

			try
			{
				char[] splitter = {'.'};

				string[] tokenList = val.Split(splitter);

				// SPLIT
				return tokenList;
			}
			catch(Exception e)
			{
				throw e;
			}
		}

		/// <summary>
		/// Splits on every comma with no escaping or trimming, e.g. "{0} {1},a, b" gives "{0} {1}",
		/// "a" and " b"; DeFormat uses the first part as a format string and the rest as arguments.
		/// </summary>
		public static string[] ArgumentListSplit(string val)
		{
			char[] splitter = {','};

			try
			{
				string[] argumentList = val.Split(splitter);

				// SPLIT
				return argumentList;
			}
			catch(Exception e)
			{
				throw e;
			}
		}

		/// <summary>
		/// Expects m_control to be a FlexForm and shows it modally without an owner; the cast
		/// throws for any other control.
		/// </summary>
		public void ShowDialog()
		{
			FlexForm form = (FlexForm) m_control;
			form.ShowDialog(null);
		}

		/// <summary>
		/// Case-sensitive prefix test, so "userdata", "userdata1" and "userdataColor" all count as
		/// user data and "UserData1" does not.
		/// </summary>
		private bool IsUserData(string name)
		{
			if(name.Length >= XPATH_USERDATA.Length)
			{
				if(XPATH_USERDATA == name.Substring(0, XPATH_USERDATA.Length))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Applies one property given by name and text value and returns true when some branch
		/// handled it. The order is fixed: optional tracing, then help, comment and variant, which
		/// work without a control, then userdata names, then the Control branch with general names
		/// followed by type-specific ones, and the timer last. Unknown names and names that do not
		/// fit the control type return false; parse and file errors go to OnError and also give
		/// false.
		/// </summary>
		public virtual bool SetProperty(string name, string val, bool b_log)
		{
			try
			{
				if(b_log)
				{
					this.IFlexControl.FlexTracing.TraceProperty(this, name, val);
				}

				// common properties
				switch(name)
				{
					case XPATH_HELP:
					{
						Help = val;
						return true;
					}
					case XPATH_COMMENT:
					{
						Comment = val;
						return true;
					}
					case XPATH_VARIANT:
					{
						// Only the exact text "true" counts as true here and in the other boolean
						// properties below; "True" or "1" switch the setting off.
						m_b_variant = XPATH_TRUE == val ? true : false;
						return true;
					}
				}

				// user data
				if(IsUserData(name))
				{
					// Updates the entry with the same ID, or appends one when none matches, so
					// repeated sets do not create duplicates.
					bool b_found = false;
					foreach(UserData userdata in m_userDataList)
					{
						if((string) userdata.ID == name)
						{
							userdata.Value = val;
							b_found = true;
							break;
						}
					}

					if(!b_found)
					{
						m_userDataList.Add(new UserData(name, val));
					}
					return true;
				}

				// control properties
				if(m_control != null)
				{
					// specific properties
					switch(name)
					{
						case XPATH_NAME:
						{
							m_control.Name = val;
							return true;
						}
						case XPATH_ENABLED:
						{
							m_control.Enabled = XPATH_TRUE == val ? true : false;
							return true;
						}
						case XPATH_VISIBLE:
						{
							m_control.Visible = XPATH_TRUE == val ? true : false;
							return true;
						}
						case XPATH_TEXT:
						{
							m_control.Text = val;
							return true;
						}
						case XPATH_X:
						{
							// Position and size names go through SetBounds with the other three
							// values unchanged; a non-numeric value makes int.Parse throw, which
							// ends in OnError with a false result.
							m_control.SetBounds(int.Parse(val), m_control.Location.Y, m_control.Width, m_control.Height);
							return true;
						}
						case XPATH_Y:
						{
							m_control.SetBounds(m_control.Location.X, int.Parse(val), m_control.Width, m_control.Height);
							return true;
						}
						// Accepted and ignored, as direction is computed by the animation and only
						// read through GetProperty.
						case XPATH_DIRECTION:
						{
							return true;
						}
						case XPATH_WIDTH:
						{
							m_control.SetBounds(m_control.Location.X, m_control.Location.Y, int.Parse(val), m_control.Height);
							return true;
						}
						case XPATH_HEIGHT:
						{
							m_control.SetBounds(m_control.Location.X, m_control.Location.Y, m_control.Width, int.Parse(val));
							return true;
						}
						case XPATH_DOCK:
						{
							m_control.Dock = GetDockStyle(val);
							return true;
						}
						case XPATH_ANCHOR:
						{
							Anchor = val;
							return true;
						}
						case XPATH_BACKCOLOR:
						{
							// The text is hexadecimal ARGB, so "FFFF0000" is opaque red while
							// "FF0000" parses as 0x00FF0000, red with alpha 0, which is fully
							// transparent.
							m_control.BackColor = Color.FromArgb(int.Parse(val, System.Globalization.NumberStyles.HexNumber));
							return true;
						}
						case XPATH_FORECOLOR:
						{
							m_control.ForeColor = Color.FromArgb(int.Parse(val, System.Globalization.NumberStyles.HexNumber));
							return true;
						}
						case XPATH_ZORDER:
						{
							// Any value other than "front", an empty one included, sends the
							// control to the back.
							if(XPATH_FRONT == val)
							{
								m_control.BringToFront();
							}
							else
							{
								m_control.SendToBack();
							}
							return true;
						}
						case XPATH_POPUPIMAGE:
						{
							SetPopupImage(val);
							return true;
						}
						case XPATH_IMAGEUP:
						{
							// Image.FromFile throws for a missing or unreadable file, which is
							// reported and gives false. Of these four images, the background pair
							// is what OnMouseDown and OnMouseUp swap on a FlexButton.
							ImageUp = Image.FromFile(val);
							return true;
						}
						case XPATH_IMAGEDOWN:
						{
							ImageDown = Image.FromFile(val);
							return true;
						}
						case XPATH_BACKGROUNDIMAGEUP:
						{
							BackgroundImageUp = Image.FromFile(val);
							return true;
						}
						case XPATH_BACKGROUNDIMAGEDOWN:
						{
							BackgroundImageDown = Image.FromFile(val);
							return true;
						}
						case XPATH_TOOLTIP:
						{
							// Tooltips are registered with the ToolTipManager of the form found by
							// GetParentForm; when a popup image exists it gets the same text, so
							// hovering the image shows it too.
							GetParentForm().ToolTipManager.SetToolTip(Control, val);
							if(m_popupImage != null)
							{
								GetParentForm().ToolTipManager.SetToolTip(m_popupImage, val);
							}

							return true;
						}
						case XPATH_FONT:
						{
							// Fonts are looked up by name in the host; an unknown name changes
							// nothing and returns false.
							FlexFont flexFont = IFlexControl.FindFont(val);
							if(flexFont != null)
							{
								m_control.Font = flexFont.Font;
								return true;
							}
							return false;
						}
						case XPATH_BACKGROUNDIMAGE:
						{
							// An empty value removes the background image; a path to a missing
							// file is not reported here and only returns false.
							if(val == null || "" == val)
							{
								m_control.BackgroundImage = null;
								return true;
							}
							else if(System.IO.File.Exists(((string) val)))
							{
								m_control.BackgroundImage = Image.FromFile((string) val);
								return true;
							}
							return false;
						}
						// Accepted without any effect on the control.
						case XPATH_ACCEPTFOCUS:
						{
							return true;
						}
						default:
						{
							// Names not matched above land here; text box names are handled for a
							// FlexTextBox, and everything else breaks out to the type checks that
							// follow.
							if(m_control is FlexTextBox)
							{
								switch(name)
								{
									case XPATH_MULTILINE:
									{
										((FlexTextBox) m_control).Multiline = XPATH_TRUE == val ? true : false;
										return true;
									}
									case XPATH_SCROLLBARS:
									{
										((FlexTextBox) m_control).ScrollBars = XPATH_TRUE == val ? ScrollBars.Both : ScrollBars.None;
										return true;
									}
									case XPATH_FILTER:
									{
										((FlexTextBox) m_control).Filter = val;
										return true;
									}
									case XPATH_AUTOSIZE:
									{
										((FlexTextBox) m_control).AutoSize = XPATH_TRUE == val ? true : false;
										return true;
									}
								}
							}
							break;
						}
					}

					// control specific properties
					if(XPATH_TEXTALIGN == name)
					{
						// textalign, like borderstyle, flatstyle and checked below, applies only
						// to the listed control types and returns false for any other type.
						if(m_control is FlexLabel)
						{
							((FlexLabel) m_control).TextAlign = GetTextAlignment((string) val);
							return true;
						}
						else if(m_control is FlexButton)
						{
							((FlexButton) m_control).TextAlign = GetTextAlignment((string) val);
							return true;
						}
						return false;
					}
					else if(XPATH_BORDERSTYLE == name)
					{
						if(m_control is FlexLabel)
						{
							((FlexLabel) m_control).BorderStyle = GetBorderStyle((string) val);
							return true;
						}
						else if(m_control is FlexPanel)
						{
							((FlexPanel) m_control).BorderStyle = GetBorderStyle((string) val);
							return true;
						}
						else if(m_control is FlexTextBox)
						{
							((FlexTextBox) m_control).BorderStyle = GetBorderStyle((string) val);
							return true;
						}
						else if(m_control is FlexForm)
						{
							((FlexForm) m_control).FormBorderStyle = GetFormBorderStyle((string) val);
							return true;
						}
						return false;
					}
					else if(XPATH_FLATSTYLE == name)
					{
						if(m_control is FlexButton)
						{
							((FlexButton) m_control).FlatStyle = GetFlatStyle((string) val);
							return true;
						}
						return false;
					}
					else if(XPATH_CHECKED == name)
					{
						if(m_control is FlexRadioButton)
						{
							((FlexRadioButton) m_control).Checked = XPATH_TRUE == val ? true : false;
							return true;
						}
						else if(m_control is FlexCheckBox)
						{
							((FlexCheckBox) m_control).Checked = XPATH_TRUE == val ? true : false;
							return true;
						}
						return false;
					}

					if(m_control is FlexForm)
					{
						FlexForm form = (FlexForm) m_control;
						// show: "modal" shows the form as a dialog owned by the first main form
						// when one exists, "modeless" shows it without blocking, and "false"
						// closes a modal form or hides a modeless one. Any other value returns
						// false.
						if(XPATH_SHOW == name)
						{
							switch(val)
							{
								case XPATH_MODAL:
								{
									if(IFlexControl.MainFormList != null && IFlexControl.MainFormList.Count > 0)
									{
										form.ShowDialog((FlexForm) IFlexControl.MainFormList[0]);
									}
									else
									{
										form.ShowDialog();
									}
									return true;
								}
								case XPATH_MODELESS:
								{
									form.Show();
									return true;
								}
								case XPATH_FALSE:
								{
									if(form.Modal)
									{
										form.Close();
									}
									else
									{
										form.Hide();
									}
									return true;
								}
							}

							return false;
						}
						switch(name)
						{
							case XPATH_TOPMOST:
							{
								form.TopMost = XPATH_TRUE == val ? true : false;
								return true;
							}
							case XPATH_STARTPOSITION:
							{
								form.SetStartPosition(val);
								return true;
							}
							case XPATH_WINDOWSTATE:
							{
								form.SetWindowState(val);
								return true;
							}
							case XPATH_MAXIMIZEBOX:
							{
								form.MaximizeBox = XPATH_TRUE == val ? true : false;
								return true;
							}
							case XPATH_MINIMIZEBOX:
							{
								form.MinimizeBox = XPATH_TRUE == val ? true : false;
								return true;
							}
							case XPATH_CONTROLBOX:
							{
								form.ControlBox = XPATH_TRUE == val ? true : false;
								return true;
							}
							case XPATH_OPACITY:
							{
								// Opacity is given in whole percent, e.g. "75" gives 0.75; a
								// decimal such as "75.5" fails int.Parse.
								form.Opacity = ((double) int.Parse(val)) / 100;
								return true;
							}
						}
					}

					// "stop" stops the browser at once; any other value, "refresh" included, is
					// handed to WaitWhileFlexBrowserIsBusy on a BackgroundWorker thread, so
					// SetProperty returns before navigation finishes. m_flexWebBrowser is stored
					// first because that worker reads it.
					if(XPATH_URL == name)
					{
						if(m_control is FlexWebBrowser)
						{
							BackgroundWorker bw = new BackgroundWorker();

					    	m_flexWebBrowser = (FlexWebBrowser) m_control;

					    	if(val == XPATH_STOP)
					    	{
					    		m_flexWebBrowser.Stop();
					    	}
					    	else
					    	{
						    	bw.DoWork +=new DoWorkEventHandler(WaitWhileFlexBrowserIsBusy);
						    	bw.RunWorkerAsync((string) val);
						    	bw.RunWorkerCompleted +=new RunWorkerCompletedEventHandler(WaitWhileFlexBrowserIsBusyDone);
							}
							return true;
						}
						return false;
					}

					// Table cursor and content commands; currentcolumn keeps the current row and
					// currentrow keeps the current column.
					if(m_control is FlexTable)
					{
						FlexTable flexTable = (FlexTable) m_control;
						switch(name)
						{
							case XPATH_CURRENTCOLUMN:
							{
								flexTable.CurrentCell(flexTable.CurrentRow, int.Parse(val));
								return true;
							}
							case XPATH_CURRENTROW:
							{
								flexTable.CurrentCell(int.Parse(val), flexTable.CurrentColumn);
								return true;
							}
							case XPATH_NEXTCOLUMN:
							{
								flexTable.NextColumn(int.Parse(val));
								return true;
							}
							case XPATH_NEXTROW:
							{
								flexTable.NextRow(int.Parse(val));
								return true;
							}
							case XPATH_ADDCONTROL:
							{
								flexTable.AddControl(val);
								return true;
							}
							case XPATH_REMOVECONTROL:
							{
								flexTable.removeControl(val);
								return true;
							}
							case XPATH_CLEARTABLE:
							{
								flexTable.clearTable();
								return true;
							}
							case XPATH_MULTISELECT:
							{
								flexTable.MultiSelect = val;
								return true;
							}
							case XPATH_SELECTCOLOR:
							{
								flexTable.SelectColor = val;
								return true;
							}
						}
					}

					if(m_control is FlexComboBox)
					{
						FlexComboBox flexComboBox = (FlexComboBox) m_control;
						switch(name)
						{
							case XPATH_INDEX:
							{
								flexComboBox.SelectedIndex = int.Parse(val);
								return true;
							}
							// Both names append the comma-separated values without clearing first,
							// so "a,b,c" adds three items and a second call adds them again;
							// ApplyPropertyDefault(bool) avoids repeats by skipping these after
							// its first pass.
							case XPATH_ITEMLIST:
							case XPATH_ADDITEMLIST:
							{
								char[] splitter = {','};
								string[] valueList = val.Split(splitter);
								foreach(string newVal in valueList)
								{
									flexComboBox.Items.Add(newVal);
								}
								return true;
							}
							case XPATH_ADDITEM:
							{
								flexComboBox.Items.Add(val);
								return true;
							}
							case XPATH_REMOVEITEM:
							{
								// Removes the first item equal to the value; a value not in the
								// list changes nothing.
								flexComboBox.Items.Remove(val);
								return true;
							}
							case XPATH_CLEAR:
							{
								flexComboBox.Items.Clear();
								return true;
							}
							case XPATH_FILTER:
							{
								flexComboBox.Filter = val;
								return true;
							}
						}
					}

					// trackbar
					if(m_control is FlexTrackBar)
					{
						// Setting value outside the current minimum and maximum makes the WinForms
						// TrackBar throw, so the range has to be set first;
						// ApplyPropertyDefault(bool) applies maximum and minimum before value.
						FlexTrackBar flexTracBar = (FlexTrackBar) m_control;
						switch(name)
						{
							case XPATH_MINIMUM:
							{
								flexTracBar.Minimum = int.Parse(val);
								return true;
							}
							case XPATH_MAXIMUM:
							{
								flexTracBar.Maximum = int.Parse(val);
								return true;
							}
							case XPATH_VALUE:
							{
								flexTracBar.Value = int.Parse(val);
								return true;
							}
							case XPATH_ORIENTATION:
							{
								flexTracBar.Orientation = GetOrientation(val);
								return true;
							}
						}
					}

					// button
					if(XPATH_IMAGE == name)
					{
						// An empty value removes the button image; a non-empty one has to be a
						// readable file path.
						if(m_control is FlexButton)
						{
							FlexButton flexButton = (FlexButton) m_control;

							if(val == null || "" == val)
							{
								flexButton.Image = null;
							}
							else
							{
								flexButton.Image = Image.FromFile(val);
							}
							return true;
						}
					}
				}

				// timer
				if(m_timer != null)
				{
					// Reached only when the name was not handled above, which for a timer wrapper
					// without a Control is every name. Interval is in milliseconds, and the
					// WinForms Timer rejects values below 1.
					if(XPATH_ENABLED == name)
					{
						m_timer.Enabled = XPATH_TRUE == val ? true : false;
						return true;
					}
					else if(XPATH_INTERVAL == name)
					{
						m_timer.Interval = int.Parse(val);
						return true;
					}
				}
			}
			catch(Exception e)
			{
				m_iFlexControl.OnError(this, e);
			}
			return false;
		}

  	  	/// <summary>
  	  	/// Runs on the worker thread with the requested value as argument. "refresh" waits for the
  	  	/// browser with a limit of 3000 and reloads; another URL is navigated to when it differs
  	  	/// from the current location, otherwise the page is reloaded; then it waits again.
  	  	/// Exceptions are shown in a message box rather than passed to OnError.
  	  	/// </summary>
  	  	private void WaitWhileFlexBrowserIsBusy(Object sender, DoWorkEventArgs e)
	    {
            try
            {
				if((string) e.Argument == XPATH_REFRESH)
				{
					m_flexWebBrowser.WaitWhileBusy(3000);
					m_flexWebBrowser.Refresh();
				}
				else
				{
					if(m_flexWebBrowser.LocationURL != (string) e.Argument)
	        		{
	            		m_flexWebBrowser.Navigate((string) e.Argument);
	        		}
	        		else
	        		{
		        		m_flexWebBrowser.WaitWhileBusy(3000);
						m_flexWebBrowser.Refresh();
					}

					m_flexWebBrowser.WaitWhileBusy(3000);
				}
            }
            catch (Exception ex)
            {
                MessageBox.Show ( ex.Message );
                return;
            }
		}

	    private static void WaitWhileFlexBrowserIsBusyDone(object sender, RunWorkerCompletedEventArgs e)
	    {
	    }

		/// <summary>
		/// Looks up the default for one name, expands its value with DeFormat in this control's
		/// context and hands it to SetProperty; without a default the property is left as it is,
		/// and SetProperty's result is not checked.
		/// </summary>
		private void ApplyPropertyDefault(string name, bool b_log)
		{
			try
			{
				FlexValue value = GetPropertyDefault(name);
				if(value != null)
				{
					SetProperty(name, DeFormat(IFlexControl, this, value.Value), b_log);
				}
			}
			catch(Exception e)
			{
				throw e;
			}
		}

		/// <summary>
		/// A path to an existing file shows it as a popup over the control: the PictureBox and the
		/// 30 ms timer are created once and reused, the image is reloaded on every call, and
		/// PopupInitialize resets its size and position. A null path removes both timer and picture
		/// box. A path to a missing file, an empty one included, changes nothing and keeps any
		/// popup already shown.
		/// </summary>
		private void SetPopupImage(string image)
		{
			try
			{
				if(Control == null)
					return;

				if(image != null)
				{
					if(System.IO.File.Exists(image))
					{
						if(m_popupImage == null)
						{
							m_popupImage = new PictureBox();
			    			// The picture box covers part of the control, so its events are wired
			    			// to the same handlers; entering, leaving and clicking the image then
			    			// behave like doing so on the control itself.
			    			m_popupImage.LostFocus +=new System.EventHandler(this.OnLostFocus);
			    			m_popupImage.MouseEnter +=new System.EventHandler(this.OnMouseEnter);
			    			m_popupImage.MouseLeave +=new System.EventHandler(this.OnMouseLeave);
							m_popupImage.MouseDown += new System.Windows.Forms.MouseEventHandler(OnMouseDown);
							m_popupImage.MouseUp += new System.Windows.Forms.MouseEventHandler(OnMouseUp);
							m_popupImage.Click += new System.EventHandler(OnClick);

							if(Control != null && GetParentForm() != null)
							{
								GetParentForm().ToolTipManager.SetToolTip(m_popupImage, GetParentForm().ToolTipManager.GetToolTip(Control));
 							}
			    			// The picture box becomes a child of Control, so the Location set in
			    			// PopupInitialize is relative to the control.
			    			Control.Controls.Add(m_popupImage);
			    		}

						m_popupImage.Image = Image.FromFile(image);
						m_popupImage.BackColor = Color.Transparent;
						m_popupImage.SizeMode = PictureBoxSizeMode.StretchImage;

						if(m_popupTimer == null)
						{
							m_popupTimer = new Timer();
							m_popupTimer.Interval = 30;
			    			m_popupTimer.Tick +=new System.EventHandler(PopupTimerTick);
						}

						PopupInitialize();
					}
				}
				else
				{
					if(m_popupTimer != null)
					{
						m_popupTimer.Enabled = false;
						m_popupTimer.Dispose();
						m_popupTimer = null;
					}

					if(m_popupImage != null)
					{
						// The picture box is taken off the control first, then its image and the
						// box itself are disposed, and both fields are cleared so a later call
						// starts fresh.
						Control.Controls.Remove(m_popupImage);
						m_popupImage.Image.Dispose();
						m_popupImage.Image = null;
						m_popupImage.Dispose();
						m_popupImage = null;
					}
				}
			}
			catch(Exception e)
			{
				m_iFlexControl.OnError(this, e);
			}
		}

		/// <summary>
		/// Derives the popup geometry from the image: the rest size is 75% of the image, the full
		/// size is the image itself, each tick changes the size by a quarter of the difference, and
		/// a click shrinks by one width step. Example: a 64x48 image gives min 48x36, max 64x48,
		/// steps 4 and 3 and click depth 4, with the image starting centred in the control. Returns
		/// early while there is no image or control.
		/// </summary>
		private void PopupInitialize()
		{
			if(m_popupImage == null || m_popupImage.Image == null || Control == null)
			{
				return;
			}

			m_minW = Convert.ToInt32(m_popupImage.Image.Width * 0.75);
			m_minH = Convert.ToInt32(m_popupImage.Image.Height * 0.75);
			m_maxW = m_popupImage.Image.Width;
			m_maxH = m_popupImage.Image.Height;

			m_popupImage.Width = m_minW;
			m_popupImage.Height = m_minH;
			// Centring uses the current control size; OnSizeChanged calls this method again, so a
			// resized control puts the popup back to its rest size in the new centre.
			int x = Control.Width / 2 - Convert.ToInt32(0.5 * m_popupImage.Width);
			int y = Control.Height / 2 - Convert.ToInt32(0.5 * m_popupImage.Height);
			m_popupImage.Location = new Point(x, y);

			// Integer division: with the 64x48 example, the steps are 16/4 = 4 and 12/4 = 3.
			m_stepW = (m_maxW - m_minW) / 4;
			m_stepH = (m_maxH - m_minH) / 4;
			m_clickDepth = m_stepW;
		}

		/// <summary>
		/// Moves the popup one step per tick in the direction given by m_popupState and switches
		/// the timer off when the bound for that state is reached. Location moves by half a step,
		/// rounded down, so the image grows or shrinks about its centre.
		/// </summary>
		private void PopupTimerTick(System.Object sender, EventArgs e)
		{
			if(m_popupImage == null || m_popupImage.Image == null)
			{
				return;
			}

			switch(m_popupState)
			{
				case POPUPSTATE.ENTERING:
				{
					// Entering with the 64x48 example grows 48x36 to 52x39, 56x42, 60x45 and
					// 64x48, and the next tick stops the timer; both width and height have to be
					// below their maximum for a step.
					if(m_popupImage.Width < m_maxW
					&& m_popupImage.Height < m_maxH)
					{
						m_popupImage.Width += m_stepW;
						m_popupImage.Height += m_stepH;
						m_popupImage.Location = new Point(m_popupImage.Location.X - m_stepW / 2, m_popupImage.Location.Y - m_stepH / 2);
					}
					else
					{
						m_popupTimer.Enabled = false;
					}
					break;
				}
				case POPUPSTATE.EXITING:
				{
					if(m_popupImage.Width > m_minW
					&& m_popupImage.Height > m_minH)
					{
						m_popupImage.Width -= m_stepW;
						m_popupImage.Height -= m_stepH;
						m_popupImage.Location = new Point(m_popupImage.Location.X + m_stepW / 2, m_popupImage.Location.Y + m_stepH / 2);
					}
					else
					{
						m_popupTimer.Enabled = false;
					}
					break;
				}
				case POPUPSTATE.CLICK_DOWN:
				{
					// The click shrinks while the image is still within m_clickDepth of full size.
					// With the 64x48 example and depth 4, 64x48 goes to 60x45, which still passes
					// the tests against 60 and 44, then to 56x42, after which the timer stops; the
					// height test also uses the width-based depth.
					if(m_popupImage.Width >= m_maxW - m_clickDepth
					&& m_popupImage.Height >= m_maxH - m_clickDepth)
					{
						m_popupImage.Width -= m_stepW;
						m_popupImage.Height -= m_stepH;
						m_popupImage.Location = new Point(m_popupImage.Location.X + m_stepW / 2, m_popupImage.Location.Y + m_stepH / 2);
					}
					else
					{
						m_popupTimer.Enabled = false;
					}
					break;
				}
				case POPUPSTATE.CLICK_UP:
				{
					// Release grows the image back to full size in steps, the same as entering.
					if(m_popupImage.Width < m_maxW
					&& m_popupImage.Height < m_maxH)
					{
						m_popupImage.Width += m_stepW;
						m_popupImage.Height += m_stepH;
						m_popupImage.Location = new Point(m_popupImage.Location.X - m_stepW / 2, m_popupImage.Location.Y - m_stepH / 2);
					}
					else
					{
						m_popupTimer.Enabled = false;
					}
					break;
				}
			}
		}

		/// <summary>
		/// Converts a coordinate relative to the parent into form or screen terms by climbing the
		/// FlexControl tree and adding each ancestor control's Left or Top until it meets a Form.
		/// C2FORM returns the sum so far; C2SCREEN also adds the Form's own Left or Top, its outer
		/// window position. Example: x 10 in a panel at 20 on a form at 100 gives "30" for form and
		/// "130" for screen. Returns null when no Form ancestor is found.
		/// </summary>
		private string C2Other(bool b_isX, int c, COORDINATE_TYPE type)
		{
			try
			{
				int val = c;
				FlexControl goUp = Parent;
				while(goUp != null && goUp.Control != null)
				{
					if(goUp.Control is Form)
					{
						if(COORDINATE_TYPE.C2FORM == type)
						{
							return val.ToString();
						}
						else if(COORDINATE_TYPE.C2SCREEN == type)
						{
							return (val + (b_isX ? goUp.Control.Left : goUp.Control.Top)).ToString();
						};
					}

					val += (b_isX ? goUp.Control.Left : goUp.Control.Top);
					goUp = goUp.Parent;
				}
			}
			catch(Exception e)
			{
				throw e;
			}

			return null;
		}

		private void ApplyPropertyDefault(bool b_log)
		{
			try
			{
				// Every name is looked up and applied on each call, except the item names, which
				// are applied again only after a clear. Names that do not fit the
				// control type fall through SetProperty and return false. Position is set after
				// width and height.
				bool b_addItems = !m_b_itemDefaultsApplied || GetPropertyDefault(XPATH_CLEAR) != null;
				m_b_itemDefaultsApplied = true;
				ApplyPropertyDefault(XPATH_ACCEPTFOCUS, b_log);
				if(b_addItems) ApplyPropertyDefault(XPATH_ADDITEM, b_log);
				if(b_addItems) ApplyPropertyDefault(XPATH_ADDITEMLIST, b_log);
				ApplyPropertyDefault(XPATH_ANCHOR, b_log);
				ApplyPropertyDefault(XPATH_AUTOSIZE, b_log);
				ApplyPropertyDefault(XPATH_BACKCOLOR, b_log);
				ApplyPropertyDefault(XPATH_POPUPIMAGE, b_log);
				ApplyPropertyDefault(XPATH_BACKGROUNDIMAGE, b_log);
				ApplyPropertyDefault(XPATH_BACKGROUNDIMAGEDOWN, b_log);
				ApplyPropertyDefault(XPATH_BACKGROUNDIMAGEUP, b_log);
				ApplyPropertyDefault(XPATH_BORDERSTYLE, b_log);
				ApplyPropertyDefault(XPATH_CHECKED, b_log);
				// clear runs after additem and additemlist but before itemlist, so for a control
				// whose defaults include clear, only the itemlist items remain after the pass.
				ApplyPropertyDefault(XPATH_CLEAR, b_log);
				ApplyPropertyDefault(XPATH_COMMENT, b_log);
				ApplyPropertyDefault(XPATH_CONTROLBOX, b_log);
				ApplyPropertyDefault(XPATH_DOCK, b_log);
				ApplyPropertyDefault(XPATH_ENABLED, b_log);
				ApplyPropertyDefault(XPATH_FILTER, b_log);
				ApplyPropertyDefault(XPATH_FLATSTYLE, b_log);
				ApplyPropertyDefault(XPATH_FONT, b_log);
				ApplyPropertyDefault(XPATH_FORECOLOR, b_log);
				ApplyPropertyDefault(XPATH_FORMAT, b_log);
				ApplyPropertyDefault(XPATH_HEIGHT, b_log);
				ApplyPropertyDefault(XPATH_HELP, b_log);
				ApplyPropertyDefault(XPATH_IMAGE, b_log);
				ApplyPropertyDefault(XPATH_IMAGEDOWN, b_log);
				ApplyPropertyDefault(XPATH_IMAGEUP, b_log);
				ApplyPropertyDefault(XPATH_INTERVAL, b_log);
				if(b_addItems) ApplyPropertyDefault(XPATH_ITEMLIST, b_log);
				ApplyPropertyDefault(XPATH_MAXIMIZEBOX, b_log);
				// maximum and minimum come well before value near the end, so a trackbar's range
				// is set before its value.
				ApplyPropertyDefault(XPATH_MAXIMUM, b_log);
				ApplyPropertyDefault(XPATH_MINIMIZEBOX, b_log);
				ApplyPropertyDefault(XPATH_MINIMUM, b_log);
				ApplyPropertyDefault(XPATH_MULTILINE, b_log);
				ApplyPropertyDefault(XPATH_MULTISELECT, b_log);
				ApplyPropertyDefault(XPATH_OPACITY, b_log);
				ApplyPropertyDefault(XPATH_ORIENTATION, b_log);
				ApplyPropertyDefault(XPATH_REMOVEITEM, b_log);
				ApplyPropertyDefault(XPATH_SCROLLBARS, b_log);
				ApplyPropertyDefault(XPATH_SELECTCOLOR, b_log);
				ApplyPropertyDefault(XPATH_STARTPOSITION, b_log);
				ApplyPropertyDefault(XPATH_WINDOWSTATE, b_log);
				ApplyPropertyDefault(XPATH_TEXT, b_log);
				ApplyPropertyDefault(XPATH_TEXTALIGN, b_log);
				ApplyPropertyDefault(XPATH_TOOLTIP, b_log);
				ApplyPropertyDefault(XPATH_TOPMOST, b_log);
				ApplyPropertyDefault(XPATH_USERDATA, b_log);

				// User data names vary, so they are taken from this control's own attributes; the
				// value for each one is then looked up through the full default chain.
				if(this.FlexAttributeList != null)
				{
					foreach(FlexValue value in this.FlexAttributeList)
					{
						if(IsUserData(value.Name))
						{
							ApplyPropertyDefault(value.Name, b_log);
						}
					}
				}

				ApplyPropertyDefault(XPATH_VALUE, b_log);
				// variant is applied near the end of the pass, so a variant default affects
				// lookups from the next pass on, such as the one ActivateVariant makes.
				ApplyPropertyDefault(XPATH_VARIANT, b_log);
				ApplyPropertyDefault(XPATH_VISIBLE, b_log);
				ApplyPropertyDefault(XPATH_WIDTH, b_log);
				ApplyPropertyDefault(XPATH_X, b_log);
				ApplyPropertyDefault(XPATH_X2FORM, b_log);
				ApplyPropertyDefault(XPATH_X2SCREEN, b_log);
				ApplyPropertyDefault(XPATH_Y, b_log);
				ApplyPropertyDefault(XPATH_Y2FORM, b_log);
				ApplyPropertyDefault(XPATH_Y2SCREEN, b_log);
				ApplyPropertyDefault(XPATH_DIRECTION, b_log);
				ApplyPropertyDefault(XPATH_ZORDER, b_log);
			}
			catch(Exception e)
			{
				throw e;
			}
		}

		/// <summary>
		/// Returns the current value of a named property as an object of the matching type, such as
		/// bool for enabled, int for x or Color for backcolor, so callers that need text have to
		/// convert it. Unknown names, names that do not fit the control type and user data names
		/// with no entry give null.
		/// </summary>
		public virtual object GetProperty(string name)
		{
			try
			{
				if(XPATH_COMMENT == name)
				{
					return Comment;
				}
				else if(IsUserData(name))
				{
					foreach(UserData userdata in m_userDataList)
					{
						if(name == (string) userdata.ID)
						{
							return userdata.Value;
						}
					}
				}

				// common properties
				else if(XPATH_HELP == name)
				{
					return Help;
				}
				else if(XPATH_TYPE == name)
				{
					// type returns the element tag the control was created from, such as "button".
					return Element;
				}

				// control
				if(Control != null)
				{
					if(XPATH_NAME == name)
					{
						return Control.Name;
					}
					if(XPATH_ENABLED == name)
					{
						return Control.Enabled;
					}
					if(XPATH_VISIBLE == name)
					{
						return Control.Visible;
					}
					else if(XPATH_TEXT == name)
					{
						return Control.Text;
					}
					else if(XPATH_X == name)
					{
						return Control.Location.X;
					}
					else if(XPATH_X2FORM == name)
					{
						// The x2form, x2screen, y2form and y2screen forms return text from
						// C2Other, while x and y return int.
						return C2Other(true, Control.Location.X, COORDINATE_TYPE.C2FORM);
					}
					else if(XPATH_X2SCREEN == name)
					{
						return C2Other(true, Control.Location.X, COORDINATE_TYPE.C2SCREEN);
					}
					else if(XPATH_Y == name)
					{
						return Control.Location.Y;
					}
					else if(XPATH_Y2FORM == name)
					{
						return C2Other(false, Control.Location.Y, COORDINATE_TYPE.C2FORM);
					}
					else if(XPATH_Y2SCREEN == name)
					{
						return C2Other(false, Control.Location.Y, COORDINATE_TYPE.C2SCREEN);
					}
					else if(XPATH_DIRECTION == name)
					{
						return Direction;
					}
					else if(XPATH_WIDTH == name)
					{
						return Control.Width;
					}
					else if(XPATH_HEIGHT == name)
					{
						return Control.Height;
					}
					else if(XPATH_BACKCOLOR == name)
					{
						return Control.BackColor;
					}
					else if(XPATH_FORECOLOR == name)
					{
						return Control.ForeColor;
					}
					else if(XPATH_TEXTALIGN == name)
					{
						if(Control is FlexLabel)
						{
							return ((FlexLabel) Control).TextAlign;
						}
						else if(Control is FlexButton)
						{
							return ((FlexButton) Control).TextAlign;
						}
					}

					else if(XPATH_CHECKED == name)
					{
						if(Control is FlexRadioButton)
						{
							return ((FlexRadioButton) Control).Checked;
						}
						else if(Control is FlexCheckBox)
						{
							return ((FlexCheckBox) Control).Checked;
						}
					}

					if(Control is FlexTable)
					{
						FlexTable table = (FlexTable) Control;
						if(XPATH_CURRENTX == name)
						{
							return table.CurrentX;
						}
						else if(XPATH_CURRENTY == name)
						{
							return table.CurrentY;
						}
						else if(XPATH_CURRENTCOLUMN == name)
						{
							return table.CurrentColumn;
						}
						else if(XPATH_CURRENTROW == name)
						{
							return table.CurrentRow;
						}
						else if(XPATH_MULTISELECT == name)
						{
							return table.MultiSelect;
						}
						else if(XPATH_SELECTCOLOR == name)
						{
							return table.SelectColor;
						}
					}

					if(Control is FlexMenuItem)
					{
						if(XPATH_MENUPARENT == name)
						{
							// For a menu item, menuparent returns the name of the containing menu.
							return ((FlexMenuItem) Control).MenuParent.Name;
						}
					}

					if(Control is FlexForm)
					{
						FlexForm form = (FlexForm) Control;
						if(XPATH_FOREGROUNDWINDOW == name)
						{
							// foregroundwindow returns the form's PreviousWindow value.
							return form.PreviousWindow;
						}
					}

					if(Control is FlexTrackBar)
					{
						FlexTrackBar flexTrackBar = (FlexTrackBar) Control;
						if(XPATH_MINIMUM == name)
						{
							return flexTrackBar.Minimum;
						}
						else if(XPATH_MAXIMUM == name)
						{
							return flexTrackBar.Maximum;
						}
						else if(XPATH_VALUE == name)
						{
							return flexTrackBar.Value;
						}
					}

					if(Control is FlexComboBox)
					{
						FlexComboBox flexComboBox = (FlexComboBox) Control;

						if(XPATH_INDEX == name)
						{
							return flexComboBox.SelectedIndex;
						}
					}
				}
			}
			catch(Exception e)
			{
				throw e;
			}
			return null;
		}

		////
		// Calculate expression
		public static string Calculate(FlexControl flexControl, string expression)
		{
			// Evaluates one binary integer operation, or a ! negation, from text. Sign pairs are
			// collapsed first, "--" and "++" to "+", "-+" and "+-" to "-", so "5--3" becomes "5+3"
			// and gives "8". The greedy left group makes the last operator the one applied, so
			// "2+3*4" splits into "2+3" and "4" and the left side fails to parse; DeFormat
			// evaluates nested parentheses first, so "2+(3*4)" arrives here as "2+12" and gives
			// "14". Division truncates, "7/2" gives "3".
			try
			{
				if(expression == null)
				{
					return "";
				}

				string val = expression;
				// "-" is swapped for a one-character marker before matching so it can sit inside
				// the character class without forming a range; the marker is turned back into "-"
				// before either side is parsed.
				string minus = "" + (char) 0x01;
				val = val.Replace("--", "+");
				val = val.Replace("-+", "-");
				val = val.Replace("+-", "-");
				val = val.Replace("++", "+");
				val = val.Replace("-", minus);

				Match match = Regex.Match(val, @"(?<left>.*)((?<op>[" + minus + "|+|*|/|!]))(?<right>.*)");
				if(!match.Success)
				{
					return (expression);
				}

				string OP = match.Groups["op"].Value;
				Group LEFT = match.Groups[XPATH_LEFT];
				Group RIGHT = match.Groups[XPATH_RIGHT];

				int left;
				int right;
				int sum;

				// With "!" only the right side is used, e.g. "!true" gives "false" and "!5" gives
				// "0".
				if(OP == "!")
				{
					return Invert(RIGHT.Value);
				}

				left = 0;
				right = 0;

				// After the marker is turned back into "-", each side is parsed as an int, the
				// right one with "+" signs stripped. An empty side counts as 0, so "-4" gives
				// 0 - 4 = -4, and a left side that still holds an operator is reported.
				if(LEFT.Value != null)
				{
					string negate = LEFT.Value.Replace(minus, "-");
					left = "" != negate ? int.Parse(negate) : 0;
				}
				if(RIGHT.Value != null)
				{
					string negate = RIGHT.Value.Replace(minus, "-");
					negate = negate.Replace("+", "");
					right = "" != negate ? int.Parse(negate) : 0;
				}

				if("+" == OP)
					sum = left + right;
				else if(minus == OP)
					sum = left - right;
				else if("*" == OP)
					sum = left * right;
				else if("/" == OP)
					sum = left / right;
				else
				{
					// A null return marks an unknown operator, unlike the exception path below,
					// which returns the original expression.
					flexControl.IFlexControl.OnError(flexControl, "Error in matchematical expression '" + expression + "'. Unknown op '" + OP + "'");
					return null;
				}

				return (sum.ToString());
			}
			catch(Exception e)
			{
				flexControl.IFlexControl.OnError(flexControl, "Exception error in mathematical expression '" + expression + "'. [" + e.ToString() + "]");
			}

			return expression;
		}
		////

		////
		// Check condition
		public static string CheckCondition(FlexControl flexControl, string condition)
		{
			// Evaluates one condition to "true" or "false". The text is split at its last
			// operator; && and || hand each side to FlexTask.CheckCondition, == and != compare the
			// two sides as exact strings, so "01==1" is false, and <, >, <= and >= compare them as
			// integers. The literals true and false pass through, null gives "", and text without
			// any operator, such as "abc", is returned unchanged. Parse failures are reported and
			// give "false".
			try
			{
				if(condition == null)
				{
					return "";
				}
				if(XPATH_TRUE == condition)
				{
					return XPATH_TRUE;
				}
				if(XPATH_FALSE == condition)
				{
					return XPATH_FALSE;
				}

				string val = condition;
				string andMarker = "" + (char) 0x01;
				string orMarker = "" + (char) 0x02;
				// && and || become one-character markers first so the character class can match
				// each as a single operator.
				val = val.Replace("&&", andMarker);
				val = val.Replace("||", orMarker);

				// The two-character operators are tried before the single ones at the same
				// position, so "3<=4" splits into "3", "<=" and "4" rather than taking "<" with
				// "=4" on the right.
				Match match = Regex.Match(val, @"(?<left>.*)((?<op>[!|<|>|=]=)|(?<op>[<|>|" + andMarker + "|" + orMarker + @"]))(?<right>.*)");
				if(!match.Success)
				{
					return condition;
				}

				string OP = match.Groups["op"].Value;
				Group LEFT = match.Groups[XPATH_LEFT];
				Group RIGHT = match.Groups[XPATH_RIGHT];

				int left;
				int right;
				bool sum;

				if(OP == andMarker)
				{
					sum = FlexTask.CheckCondition(null, LEFT.Value) && FlexTask.CheckCondition(null, RIGHT.Value);
					return (sum ? XPATH_TRUE : XPATH_FALSE);
				}
				else if(OP == orMarker)
				{
					sum = FlexTask.CheckCondition(null, LEFT.Value) || FlexTask.CheckCondition(null, RIGHT.Value);
					return (sum ? XPATH_TRUE : XPATH_FALSE);
				}
				else if("==" == OP)
				{
					return (LEFT.Value == RIGHT.Value ? XPATH_TRUE : XPATH_FALSE);
				}
				else if("!=" == OP)
				{
					return (LEFT.Value != RIGHT.Value ? XPATH_TRUE : XPATH_FALSE);
				}

				// Only the ordering operators reach this point; both sides have to be plain
				// integers, e.g. "3<10" is true as numbers although "3" sorts after "10" as text.
				left = int.Parse(LEFT.Value);
				right = int.Parse(RIGHT.Value);

				switch(OP)
				{
					case "<=": return (left <= right? XPATH_TRUE : XPATH_FALSE);
					case ">=": return (left >= right? XPATH_TRUE : XPATH_FALSE);
					case "<": return (left < right? XPATH_TRUE : XPATH_FALSE);
					case ">": return (left > right? XPATH_TRUE : XPATH_FALSE);
				}
			}
			catch(Exception e)
			{
				flexControl.IFlexControl.OnError(flexControl, "Error in conditional expression '" + condition + "'. [" + e.ToString() + "]");
			}

			return (XPATH_FALSE);
		}
		////

		////
		// find closing tag
		//
		// closeChar<-- is only allowed before openChar
		// openChar<--- is only allowed after closeChar so there has to be at least one openChar
		private static int FindClosingTag(FlexControl flexControl, string val, char open, char close)
		{
			// Returns the index of the close character that balances the opener already cut off,
			// or -1 after reporting when closes run out. Each round pairs one more close with the
			// next open and stops when no open lies before the current close. Example for
			// "a[b]c]d": the close at 3 has an open at 1 before it, so the close at 5 is taken
			// next, no open follows, and 5 is returned.
			int lastCloseTag = -1;
			int lastOpenTag = -1;
			do
			{
				// search from last open until close
				// lastOpenTag are all open, only after that follows the close. That is the start for lastCloseTag.
				lastCloseTag = val.IndexOf(close, lastCloseTag+1);
				if(-1 == lastCloseTag)
				{
					flexControl.IFlexControl.OnError(flexControl, "Missing closing tag '" + close + "' in '" + val + "'.");
					return -1;
				}

				lastOpenTag = val.IndexOf(open, lastOpenTag+1);
			}
			while(-1 != lastOpenTag && lastOpenTag < lastCloseTag);

			return lastCloseTag;
		}
		////

		private static string PrepareDeFormat(string val)
		{
			// Hides escaped characters from DeFormat: \\, \%, \$ and \# become two-character
			// marker pairs so they cannot start a placeholder, and UnPrepareDeFormat later turns
			// them into \, %, $ and #. Double backslashes are replaced first, so "\\%[x]" keeps
			// one literal backslash and still expands %[x], while "\%[x]" stays as the text
			// "%[x]".
			if(val == null || "" == val)
			{
				return "";
			}

			string unique1 = "" + (char) 0x01 + (char) 0x01;
			string unique2 = "" + (char) 0x02 + (char) 0x02;
			string unique3 = "" + (char) 0x03 + (char) 0x03;
			string unique4 = "" + (char) 0x04 + (char) 0x04;

			string val2 = val.Replace("\\\\", unique1);
			val2 = val2.Replace("\\%", unique2);
			val2 = val2.Replace("\\$", unique3);
			val2 = val2.Replace("\\#", unique4);

			return val2;
		}

		/// <summary>
		/// Inverse of PrepareDeFormat, run after expansion so escaped characters reappear as plain
		/// text.
		/// </summary>
		private static string UnPrepareDeFormat(string val)
		{
			if(val == null || "" == val)
			{
				return "";
			}

			string unique1 = "" + (char) 0x01 + (char) 0x01;
			string unique2 = "" + (char) 0x02 + (char) 0x02;
			string unique3 = "" + (char) 0x03 + (char) 0x03;
			string unique4 = "" + (char) 0x04 + (char) 0x04;

			string val2 = val.Replace(unique1, "\\");
			val2 = val2.Replace(unique2, "%");
			val2 = val2.Replace(unique3, "$");
			val2 = val2.Replace(unique4, "#");

			return val2;
		}

		/// <summary>
		/// Expands placeholders left to right. In ALL mode each round takes whichever of %[, $[ and
		/// #[ comes first, copies the text before it, cuts the opener, finds the balancing ] with
		/// FindClosingTag and expands the inner text first, so nested placeholders resolve inside
		/// out. % resolves the inner text through the host's GetReferenceValue, $ calls
		/// String.Format, and # evaluates arithmetic through the CALC_EXPRESSION mode. Example:
		/// with %[n] resolving to "3", "#[%[n]*2]" becomes "3*2" and then "6".
		/// </summary>
		private static string DeFormat(IFlexControl iFlexControl, FlexControl flexControl, string val, FORMAT_TYPE type2LookFor)
		{
			///
			// variables
			//
			string result = null;
			string s;
			string param;
			int pos = 0;
			int clp;
			char o = '[';
			char c = ']';
			bool b_done = false;
			FORMAT_TYPE type;
			string search;
			///

			try
			{
				if(val == null || "" == val)
				{
					return "";
				}

				result = null;

				s = val;
				while(!b_done)
				{
					search = null;
					o = '[';
					c = ']';

					type = type2LookFor;
					if(FORMAT_TYPE.ALL == type2LookFor)
					{
						int pos0 = s.IndexOf("%" + o);
						// A missing opener counts as Int32.MaxValue so the comparisons below pick
						// the earliest one present.
						pos0 = -1 == pos0 ? Int32.MaxValue : pos0;
						int pos1 = s.IndexOf("$" + o);
						pos1 = -1 == pos1 ? Int32.MaxValue : pos1;
						int pos2 = s.IndexOf("#" + o);
						pos2 = -1 == pos2 ? Int32.MaxValue : pos2;
						if(pos0 == Int32.MaxValue && pos1 == Int32.MaxValue && pos2 == Int32.MaxValue)
						{
							b_done = true;
						}
						else if(pos0 < pos2)
						{
							if(pos0 < pos1)
							{
								type = FORMAT_TYPE.REFERENCE;
							}
							else
							{
								type = FORMAT_TYPE.FORMATTING;
							}
						}
						else if(pos2 < pos1)
						{
							type = FORMAT_TYPE.MATH_EXPRESSION;
						}
						else
						{
							type = FORMAT_TYPE.FORMATTING;
						}
					}

					if(!b_done)
					{
						switch(type)
						{
							case FORMAT_TYPE.REFERENCE:
							{
								search = "%";
								break;
							}
							case FORMAT_TYPE.FORMATTING:
							{
								search = "$";
								break;
							}
							case FORMAT_TYPE.MATH_EXPRESSION:
							{
								search = "#";
								break;
							}
							case FORMAT_TYPE.CALC_EXPRESSION:
							{
								o = '(';
								c = ')';
								break;
							}
						}

						// In CALC_EXPRESSION mode search stays null, so the text searched for is
						// just "(".
						pos = s.IndexOf(search + o);
						if(-1 == pos)
						{
							b_done = true;
						}
						else
						{
							///
							// move up to $[
							result += s.Substring(0, pos).Replace("\\", "");
							if(search != null)
							{
								// The opener is two characters, such as "%[", or one, "(".
								s = s.Substring(pos + 2); // cut $[
							}
							else
							{
								s = s.Substring(pos + 1); // cut [
							}
							///

							///
							// find closing ]
							clp = FindClosingTag(flexControl, s, o, c);
							if(-1 == clp)
							{
								iFlexControl.OnError(flexControl, "Error in expression - missing closing tag " + c + "' in '" + val + "'");
							}
							param = s.Substring(0, clp);
							s = s.Substring(clp + 1); // cut ]
							///

							///
							// recursive call
							if(FORMAT_TYPE.CALC_EXPRESSION == type)
							{
								// Parenthesised groups are expanded only as further groups, so in
								// "(2+(3*4))" the inner "(3*4)" becomes "12" before Calculate sees
								// "2+12".
								param = DeFormat(iFlexControl, flexControl, param, FORMAT_TYPE.CALC_EXPRESSION);
							}
							else
							{
								param = DeFormat(iFlexControl, flexControl, param, FORMAT_TYPE.ALL);
							}
							//
							///

							///
							// act on the type
							///
							switch(type)
							{
								case FORMAT_TYPE.REFERENCE:
								{
									string val2 = iFlexControl.GetReferenceValue(flexControl, param);
									result += val2;
									break;
								}
								case FORMAT_TYPE.FORMATTING:
								{
									object[] valueList = null;
									// The first comma-separated part is the format string and the
									// rest are string arguments, e.g. "{1}-{0},a,b" gives "b-a";
									// an argument index past the given values makes String.Format
									// throw, which is reported and returns this call's input.
									string[] argumentList = ArgumentListSplit(param);
									if(argumentList != null && argumentList.Length > 0)
									{
										if(1 < argumentList.Length)
										{
											valueList = new object[argumentList.Length - 1];
											for(int i = 1; i < argumentList.Length; i++)
											{
												valueList[i-1] = argumentList[i];
											}
										}
									}
									result += String.Format(argumentList[0], valueList);
									break;
								}
								case FORMAT_TYPE.MATH_EXPRESSION:
								{
									// The inner text is wrapped in parentheses so the
									// CALC_EXPRESSION pass treats it as one group and evaluates
									// any nested groups first.
									result += DeFormat(iFlexControl, flexControl, "(" + param + ")", FORMAT_TYPE.CALC_EXPRESSION);
									break;
								}
								case FORMAT_TYPE.CALC_EXPRESSION:
								{
									result += Calculate(flexControl, param);
									break;
								}
							}

						///

						}
					}
				}

				// The text after the last placeholder is appended as it is, backslashes included.
				result += s;
				return result;
			}
			catch(Exception e)
			{
				iFlexControl.OnError(flexControl, e);
			}

			// On an exception the unexpanded input of this call is returned.
			return val;
		}

		/// <summary>
		/// Public entry point: null gives null, other text is escaped, expanded and unescaped in
		/// that order, so \%, \$, \# and \\ come out as literal characters.
		/// </summary>
		public static string DeFormat(IFlexControl iFlexControl, FlexControl flexControl, string val)
		{
			if(val == null)
			{
				return null;
			}

			val = PrepareDeFormat(val);
			val = DeFormat(iFlexControl, flexControl, val, FORMAT_TYPE.ALL);
			val = UnPrepareDeFormat(val);

			return val;
		}

		/// <summary>
		/// Expands the text and parses the result as an integer, returning defaultValue for null
		/// input or any failure, e.g. text that expands to "abc"; errors raised during expansion
		/// are still reported through OnError first.
		/// </summary>
		public static int DeFormat(IFlexControl iFlexControl, FlexControl flexControl, string val, int defaultValue)
		{
			try
			{
				if(val != null)
				{
					string result = DeFormat(iFlexControl, flexControl, val);
					if(result != null)
						return int.Parse(result);
				}
			}
			catch
			{
			}

			return defaultValue;
		}

		private static void SetBackgroundImage(FlexControl flexControl)
		{
		}

		/// <summary>
		/// Forwards a WinForms click to the host as click with this control's TriggerList; the
		/// popup picture box is wired to this handler too.
		/// </summary>
		private void OnClick(object sender, System.EventArgs e)
		{
			try
			{
				HandleEvent(e, EVENT_CLICK, null, "Left mouse-button has been clicked.", true);
		  	}
			catch(Exception ex)
			{
				throw ex;
			}
		}

		private void OnDoubleClick(object sender, System.EventArgs e)
		{
			try
			{
				HandleEvent(e, EVENT_DOUBLECLICK, null, "Left mouse-button has been double-clicked.", true);
		  	}
			catch(Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Names the event for the pressed button and records this control as the host's last
		/// control for that button on both press and release; other buttons give null and record
		/// nothing.
		/// </summary>
		private string MouseButtonType(MouseEventArgs e, bool b_down)
		{
        	switch(e.Button)
			{
        		case MouseButtons.Left:
				{
					IFlexControl.LastMouseLeft = this;
					return (b_down ? EVENT_MOUSELEFTDOWN : EVENT_MOUSELEFTUP);
				}
        		case MouseButtons.Right:
				{
					IFlexControl.LastMouseRight = this;
					return (b_down ? EVENT_MOUSERIGHTDOWN : EVENT_MOUSERIGHTUP);
				}
        		case MouseButtons.Middle:
				{
					IFlexControl.LastMouseMiddle = this;
					return (b_down ? EVENT_MOUSEMIDDLEDOWN : EVENT_MOUSEMIDDLEUP);
				}
			}

			return null;
		}

		/// <summary>
		/// Starts the click-down shrink of the popup image, shows the down background on a
		/// FlexButton that has one, then raises the button-specific down event.
		/// </summary>
		private void OnMouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			try
			{
				m_popupState = POPUPSTATE.CLICK_DOWN;
				if(m_popupTimer != null)
				{
					m_popupTimer.Enabled = true;
				}

				if(Control is FlexButton)
				{
					FlexButton button = (FlexButton) Control;
					if(button.FlexControl.BackgroundImageDown != null)
					{
						button.BackgroundImage = button.FlexControl.BackgroundImageDown;

					}
				}

				HandleEvent(e, MouseButtonType(e, true), null, "Left mouse-button has been pushed down.", true);
		  	}
			catch(Exception ex)
			{
				throw ex;
			}
		}

		private void OnMouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			try
			{
				// The grow-back happens only after a recorded press; if the pointer left in
				// between, the state is already exiting and stays so.
				if(POPUPSTATE.CLICK_DOWN == m_popupState)
				{
					m_popupState = POPUPSTATE.CLICK_UP;
					if(m_popupTimer != null)
					{
						m_popupTimer.Enabled = true;
					}
				}

				if(sender is FlexButton)
				{
					FlexButton button = (FlexButton) sender;
					if(button.FlexControl.BackgroundImageDown != null)
					{
						// The up background is restored only when a down background was set, the
						// case in which OnMouseDown replaced it.
						button.BackgroundImage = button.FlexControl.BackgroundImageUp;
					}
				}

				HandleEvent(e, MouseButtonType(e, false), null, "Left mouse-button has been released.", true);
		  	}
			catch(Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Stores the pointer position, relative to the control's client area, in the host
		/// variables before raising mousemove, so triggers can read it.
		/// </summary>
		private void OnMouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
		  	try
			{
		  		FlexValue x = IFlexControl.FlexVariableList.Find(VARIABLE_MOUSEX, null);
		  		if(x != null)
		  		{
		  			x.Value = e.X.ToString();
		  		}
		  		FlexValue y = IFlexControl.FlexVariableList.Find(VARIABLE_MOUSEY, null);
		  		if(y != null)
		  		{
		  			y.Value = e.Y.ToString();
		  		}

				HandleEvent(e, EVENT_MOUSEMOVE, null, "Mouse has been moved.", true);
		  	}
			catch(Exception ex)
			{
				throw ex;
			}
		}

		private void OnGotFocus(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Shrinks the popup back, resets the hand cursor and raises lostfocus; the popup picture
		/// box is wired here too.
		/// </summary>
		private void OnLostFocus(object sender, System.EventArgs e)
		{
			m_popupState = POPUPSTATE.EXITING;
			Control.Cursor = Cursors.Default;
			if(m_popupTimer != null)
			{
				m_popupTimer.Enabled = true;
			}
			HandleEvent(e, EVENT_LOSTFOCUS, null, "This control has lost the focus.", true);
		}

		/// <summary>
		/// The state changes even without a popup image, but the hand cursor and the timer are used
		/// only when one exists.
		/// </summary>
		private void OnMouseEnter(object sender, System.EventArgs e)
		{
			m_popupState = POPUPSTATE.ENTERING;
			if(m_popupImage != null)
			{
				Control.Cursor = Cursors.Hand;
				if(m_popupTimer != null)
				{
					m_popupTimer.Enabled = true;
				}
			}

			HandleEvent(e, EVENT_MOUSEENTER, null, "Mouse has entered this control.", true);
		}

		/// <summary>
		/// Starts the shrink of the popup and restores the default cursor before raising
		/// mouseleave.
		/// </summary>
		private void OnMouseLeave(object sender, System.EventArgs e)
		{
			m_popupState = POPUPSTATE.EXITING;
			Control.Cursor = Cursors.Default;
			if(m_popupTimer != null)
			{
				m_popupTimer.Enabled = true;
			}

			HandleEvent(e, EVENT_MOUSELEAVE, null, "Mouse has left this control.", true);
		}

		private void OnKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
		  	try
			{
				HandleEvent(e, EVENT_KEYDOWN, null, "Key is pushed down.", true);
		  	}
			catch(Exception ex)
			{
				throw ex;
			}
		}

		private void OnKeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
		  	try
			{
				HandleEvent(e, EVENT_KEYUP, null, "Key is released.", true);
		  	}
			catch(Exception ex)
			{
				throw ex;
			}
		}

		private void OnKeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
		  	try
			{
				HandleEvent(e, EVENT_KEYPRESS, null, "Key is pressed.", true);
		  	}
			catch(Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Puts the popup back to its rest size, centred in the new control size.
		/// </summary>
		private void OnSizeChanged(object sender, EventArgs e)
		{
			PopupInitialize();
		}

		/// <summary>
		/// The handlers route through here; the host receives this control, its TriggerList and the
		/// event name.
		/// </summary>
		public void HandleEvent(EventArgs e, string type, FlexArgList eventArgs, string info, bool b_log)
		{
		  	try
		  	{
		  		if(this.IFlexControl.HandleEvent(this, TriggerList, type, eventArgs, info, b_log))
		  		{
					return;
				}
		  	}
			catch(Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Animation callback: change holds x and y first and, when at least four entries exist,
		/// width and height, which are applied with SetBounds; with fewer the current size is kept.
		/// The direction is then recomputed from the x and y changes for the direction property.
		/// </summary>
		public void FlexAnimationSetBounds(FlexAnimation.FlexAnimation flexAnimation, System.Object userData, FlexAnimation.AnimationChange[] change)
		{
			FlexControl flexControl = (FlexControl) userData;
			try
			{
		  		if(flexControl.Control != null)
		  		{
		  			if(change.Length >= 4)
					{
		  				Control.SetBounds(change[0].Current, change[1].Current, change[2].Current, change[3].Current);
		 			}
					else
					{
		  				Control.SetBounds(change[0].Current, change[1].Current, flexControl.Control.Width, flexControl.Control.Height);
		 			}
		 			m_direction = FlexAnimation.FlexAnimation.CalculateDirection(change[0], change[1], false);
		  		}
		  	}
			catch(Exception e)
			{
				throw e;
			}
  		}

		/// <summary>
		/// Turns animation start and stop into the animationstart and animationstop events on this
		/// control and reports an error signal through OnError.
		/// </summary>
		public void FlexAnimationEvent(FlexAnimation.FlexAnimation flexAnimation, System.Object userData, FlexAnimation.ANIMATION_EVENT_TYPE type, string info)
		{
			FlexControl flexControl = (FlexControl) userData;
			try
			{
				switch(type)
				{
					case FlexAnimation.ANIMATION_EVENT_TYPE.START:
						HandleEvent(null, EVENT_ANIMATIONSTART, null, "Animation has started.", true);
						break;
					case FlexAnimation.ANIMATION_EVENT_TYPE.STOP:
						HandleEvent(null, EVENT_ANIMATIONSTOP, null, "Animation has stopped.", true);
						break;
					case FlexAnimation.ANIMATION_EVENT_TYPE.ERROR:
						IFlexControl.OnError(this, "Animation error.");
						break;
				}
		  	}
			catch(Exception e)
			{
				throw e;
			}
  		}
	}
}
