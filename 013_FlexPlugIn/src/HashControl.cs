namespace FlexPlugIn
{
	using System;
	using System.Windows.Forms;

	// Small class to hold control information.
	public class HashControl
	{
		private Control m_control;

		public Control Control
		{
			get
			{
                return m_control;
			}
		}

		private string m_tableName;

		public string TableName
		{
			get
			{
                return m_tableName;
			}
		}

		private string m_tableKey;
		
		public string TableKey
		{
			get
			{
                return m_tableKey;
			}
		}

		public HashControl(Control control, string tableName, string tableKey)
		{
			this.m_control = control;
			this.m_tableKey = tableKey;	
			this.m_tableName = tableName;
		}
        
		/// <summary>
		/// Helper function to bind controls to data.
		/// </summary>
		/// <param name="control">The control to be bound to data.</param>
		/// <param name="hashTableName">The hashtable name, null if no hashtable name values.</param>
		/// <param name="hashTableKey">The hashtable key, null if no hashtable key values.</param>
		/// <param name="controlList">The list of controls to bind to, within this table.</param>
		/// <param name="textChanged">The event handler to be notified if the bound control text is changed.</param>
		public static void BindControl(System.Collections.ArrayList controlList, Control control, string hashTableName, string hashTableKey, EventHandler textChanged)
		{
			// If the control already is among the controls, then remove it first.
			foreach(HashControl hashControl in controlList)
			{
				if (control == hashControl.Control)
				{
					HashControl.UnBindControl(controlList, hashControl.Control, textChanged);
					break;
				}
			}
	
			// Then add it to the list.
			controlList.Add(new HashControl(control, hashTableName, hashTableKey));
	
			// And bind it.	
			if (control is TextBox)
			{
				((TextBox) control).TextChanged += textChanged;
			}
			else if (control is ComboBox)
			{
				((ComboBox) control).TextChanged += textChanged;
			}
		}
		
		/// <summary>
		/// Helper function to unbind controls from data.
		/// </summary>
		/// <param name="control">The control to be unbound from data.</param>
		/// <param name="controlList">The list of controls to unbind from, within this table.</param>
		/// <param name="textChanged">The event handler to be to be unbound from the control text-changed event.</param>
		public static void UnBindControl(System.Collections.ArrayList controlList, Control control, EventHandler textChanged)
		{
			// Loop throug the lists of controls to unbind
			foreach(HashControl hashControl in controlList)
			{
				if (control == hashControl.Control)
				{
					// Remove eventhandler and item from list.
					if (hashControl.Control is TextBox)
					{
						((TextBox) hashControl.Control).TextChanged -= textChanged;
					}
					else if (hashControl.Control is ComboBox)
					{
						((ComboBox) hashControl.Control).TextChanged -= textChanged;
					}
					// The loop breaks right after removing, since continuing to enumerate a
					// modified ArrayList would throw.
					controlList.Remove(hashControl);
					break;
				}
			}
		}
		
		/// <summary>
		/// Helper function to unbind all controls from data.
		/// </summary>
		/// <param name="controlList">The list of controls to unbind from, within this table.</param>
		/// <param name="textChanged">The event handler to be to be unbound from the control text-changed event.</param>
		public static void UnBindAllControls(System.Collections.ArrayList controlList, EventHandler textChanged)
		{
			// Loop throug the lists of controls to unbind
			foreach(HashControl hashControl in controlList)
			{
				// Remove eventhandler and item from list.
				if (hashControl.Control is TextBox)
				{
					((TextBox) hashControl.Control).TextChanged -= textChanged;
				}
				else if (hashControl.Control is ComboBox)
				{
					((ComboBox) hashControl.Control).TextChanged -= textChanged;
				}
			}
			// Clear all the items in the list.
			controlList.Clear();
		}
	}
}
