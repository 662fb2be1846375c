/*
 * Callback the plug-in manager uses to report errors with detail text.
 */
namespace FlexPlugInManager
{
	public interface IFlexPlugInManager
	{
		bool FlexPlugInManagerError(string pluginError, string info);
	}
}
