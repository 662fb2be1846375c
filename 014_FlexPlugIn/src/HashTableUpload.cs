/*
 * Holds one immutable upload setting: an id, a hash matrix, a table name and an interval, set once
 * by the constructor and read back through get-only properties.
 */
using FlexInterop;

namespace FlexPlugIn
{
	/// <summary>
	/// Summary description for HashTableUpload.
	/// </summary>
	public class HashTableUpload
	{
		private string m_id;
		private FlexPlugInHashMatrix m_hashMatrix;
		private string m_hashTableName;
		private int m_interval;
		public string ID{get{return m_id;}}
		public FlexPlugInHashMatrix HashMatrix{get{return m_hashMatrix;}}
		public string HashTableName{get{return m_hashTableName;}}
		public int Interval{get{return m_interval;}}

		/// <summary>
		/// Nothing is checked here, so null references and zero or negative intervals are stored as
		/// given.
		/// </summary>
		public HashTableUpload(string id, FlexPlugInHashMatrix hashMatrix, string hashTableName, int interval)
		{
			m_id = id;
			m_hashMatrix = hashMatrix;
			m_hashTableName = hashTableName;
			m_interval = interval;
		}
	}
}
