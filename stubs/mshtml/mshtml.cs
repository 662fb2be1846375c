// Stand-in for the COM interop of the Windows browser's document model (mshtml), which can't be
// had here. Only the members FlexPlugInWebbrowser uses: a window's current event and that event's
// return value. Nothing implements them on this host, so the plug-in's cast of a DOM window to
// IHTMLWindow2 fails there and is reported as its error.
namespace mshtml
{
	public interface IHTMLWindow2
	{
		IHTMLEventObj @event { get; }
	}

	public interface IHTMLEventObj
	{
		object returnValue { get; set; }
	}
}
