/*
 * Holds an identifier string and a value string, both set by the constructor and readable and
 * writable afterwards through the ID and Value properties.
 */
namespace FlexControl
{
	public class UserData
	{
		#region Private Attributes
		private string m_id;
		private string m_value;
		#endregion //Private Attributes


		#region Public Properties
		public string ID
		{
			get
			{
				return m_id;
			}
			set
			{
				m_id = value;
			}
		}

		public string Value
		{
			get
			{
				return m_value;
			}
			set
			{
				m_value = value;
			}
		}
		#endregion //Public Properties


		#region Constructors
		public UserData(string id, string val)
			: base()
		{
			m_id = id;
			m_value = val;
		}
		#endregion //Constructors
	} //UserData
}
