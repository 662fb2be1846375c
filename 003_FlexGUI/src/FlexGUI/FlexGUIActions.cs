using System;
using FlexControl;

namespace FlexGUI
{
	/// <summary>
	/// The built-in actions of FlexGUI (IFlexControl.Execute).
	/// </summary>
	public partial class FlexGUI
	{
		private InvokeApplicationList m_invokeApplicationList = new InvokeApplicationList();

		private string ExecuteAction(FlexControl.FlexControl flexControl, string name, FlexValueList parameters)
		{
			switch(name)
			{
				case FlexControl.FlexControl.ACTION_QUIT:
					foreach(FlexForm form in m_mainFormList)
					{
						form.Close();
					}
					return null;
			}
			OnError(flexControl, "Unknown action '" + name + "'.");
			return null;
		}

		private void DisposeActions()
		{
			m_invokeApplicationList.KillAll();
		}
	}
}
