// Stand-in for the ActiveX wrapper of the Windows web browser (AxSHDocVw.AxWebBrowser), which can't
// be had here. It is the framework's WebBrowser with the members FlexWebBrowser and FlexControl call
// that WebBrowser lacks.
namespace AxSHDocVw
{
	public class AxWebBrowser : System.Windows.Forms.WebBrowser
	{
		public bool Busy => IsBusy;

		public string LocationURL => Url?.ToString() ?? "";
	}
}
