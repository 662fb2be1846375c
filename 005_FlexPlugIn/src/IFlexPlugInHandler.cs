/*
 * Host-side callbacks for a FlexPlugInHandler: receiving forwarded events and errors, converting
 * strings to typed values (ResolvePluginType), and converting values back to strings
 * (EnsolvePluginType) for reflective calls.
 */
using System;

namespace FlexPlugIn
{
  public interface IFlexPlugInHandler
  {
    bool    FlexPlugInHandlerEvent(FlexPlugInHandler flexPlugInHandler, string pluginEvent, FlexInterop.FlexArgList eventArgs, string info);
    bool FlexPlugInHandlerError(FlexPlugInHandler flexPlugInHandler, string pluginError, string info);
    object  ResolvePluginType(FlexPlugInHandler flexPlugInHandler, string name, Type type);
    string EnsolvePluginType(FlexPlugInHandler flexPlugInHandler, object value, Type type);
  }
}
