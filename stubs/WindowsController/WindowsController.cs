// Stand-in for Org.Mentalis.Utilities.WindowsController (Mentalis.org utilities), which logs off,
// shuts down, reboots, suspends or hibernates Windows and can't be had here. It never acts on the
// machine: it only reports that the request was not carried out. The restart option comes as the
// int value of RestartOptions, since that enum lives in FlexGUI (003), which refers to this
// assembly and so can't be referred to from it.
namespace Org.Mentalis.Utilities
{
	public static class WindowsController
	{
		/// <summary>
		/// Returns whether the request was carried out: always false here.
		/// </summary>
		public static bool ExitWindows(int how, bool force)
		{
			return false;
		}
	}
}
