/*
 * Callbacks through which a plug-in reports errors and events to its host, which FlexPlugInHandler
 * implements.
 */
namespace FlexPlugIn
{
  public interface IFlexPlugIn
  {
    bool    FlexPlugInError(FlexPlugInBase flexPlugIn, string pluginError, string info);
    bool    FlexPlugInEvent(FlexPlugInBase flexPlugIn, string pluginEvent, FlexInterop.FlexArgList eventArgs, string info);
  }
}
