/*
 * Holds one named value read from an XML element: its element name, its position among siblings,
 * its name and value attributes, its attribute list and an optional userconfig child. Each
 * assignment to Value is reported to the tracing object when one is set. ResolveAttributeList
 * gives a copy of the attributes with each value passed through FlexControl.DeFormat. Lock and
 * UnLock use a ManualResetEvent as a gate with a five-second wait, so callers can hold the value
 * exclusively.
 */
using System;
using System.Threading;
using System.Xml.XPath;
using FlexXML;

namespace FlexControl
{
	public class FlexValue
	{
		#region Private Attributes
		private FlexTracing m_flexTracing;
		protected string m_element;
		protected int m_index;
		protected string m_name;
		private string m_value;
		private FlexAttributeList m_flexAttributeList;
		protected FlexValueConfig m_config;
		private ManualResetEvent m_lock;
		#endregion //Private Attributes


		#region Public Properties
		public string Element
		{
			get
			{
				return m_element;
			}
			set
			{
			}
		}

		public int IndexInParent
		{
			get
			{
				return m_index;
			}
			set
			{
			}
		}

		public  FlexAttributeList FlexAttributeList
		{
			get
			{
				return m_flexAttributeList;
			}
			set
			{
			}
		}

		public  FlexTracing FlexTracing
		{
			get
			{
				return m_flexTracing;
			}
			set
			{
				m_flexTracing = value;
			}
		}

		public  FlexValueConfig FlexValueConfig
		{
			get
			{
				return m_config;
			}
			set
			{
				m_config = value;
			}
		}

		public string Name
		{
			get
			{
				return m_name;
			}
			set
			{
				m_name = value;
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

				// The trace reads back Name and Value after the assignment, so it reports the new
				// value.
				if (m_flexTracing != null)
					m_flexTracing.TraceVariable(null, Name, Value);
			}
		}
		#endregion //Public Properties


		#region Constructors
		public FlexValue(FlexTracing flexTracing)
		{
			try
			{
				m_flexTracing = flexTracing;
				m_element = null;
				m_index = 0;
				m_name = null;
				m_value = null;
				m_flexAttributeList = null;
				m_config = null;
				// The event starts signalled, so the first Lock succeeds at once.
				m_lock = new ManualResetEvent(true);
				m_lock.Set();
			}
			catch (Exception exp)
			{
				throw exp;
			}
		}
		
		public FlexValue(FlexTracing flexTracing, string element, string name, string val, FlexAttributeList flexAttributeList)
		{
			try
			{
				m_flexTracing = flexTracing;
				m_element = element;
				m_index = 0;
				m_name = name;
				m_value = val;
				m_flexAttributeList = flexAttributeList;
				m_config = null;
				m_lock = new ManualResetEvent(true);
				m_lock.Set();
			}
			catch (Exception exp)
			{
				throw exp;
			}
		}
		#endregion //Constructors


		#region Public Methods
		public virtual void Init(XPathNodeIterator iter)
		{
			try
			{
				// The attribute list is built before the null check, so it is replaced even when
				// iter is null.
				m_flexAttributeList = new FlexAttributeList(iter);
				if (iter != null)
				{
					m_element = iter.Current.Name;
					m_index = FlexXML.FlexXML.IndexInParent(iter.Current);
					// A missing name or value attribute leaves the field null.
					m_name = FlexXML.FlexXML.GetAttributeString(iter, "name", null);
					m_value = FlexXML.FlexXML.GetAttributeString(iter, "value", null);
					XPathNodeIterator iterConfig = iter.Current.Select("userconfig");
					// Only the first userconfig child is used; with none, the previous config,
					// null after construction, is kept.
					if (iterConfig.MoveNext())
					{
						m_config = new FlexValueConfig(iterConfig, this);
					}
				}
			}
			catch (Exception exp)
			{
				throw exp;
			}
		}

		/// <summary>
		/// Derived types can override this to return a fresh instance of their own type, which Init
		/// can then fill.
		/// </summary>
		public virtual FlexValue New(FlexTracing flexTracing)
		{
			return new FlexValue(flexTracing);
		}

		public FlexValueList ResolveAttributeList(FlexControl flexControl)
		{
			try
			{
				// Each entry keeps the source element and name, takes the deformatted value and
				// the tracing object of flexControl, and has no attribute list of its own.
				FlexValueList flag = new FlexValueList();
				foreach (FlexValue k in this.FlexAttributeList)
				{
					string str = FlexControl.DeFormat(
							flexControl.IFlexControl, flexControl, k.Value);
					
					flag.Add(new FlexValue(
							flexControl.FlexTracing, k.Element, k.Name, str, null));
				}
				
				return flag;
			}
			catch (Exception exp)
			{
				throw exp;
			}
		}

		public bool Lock()
		{
			// Waits up to five seconds for the lock; false means it was not acquired. WaitOne and
			// Reset run together under a monitor, so only one thread can pass before the reset.
			lock (m_lock)
			{
				if (false == m_lock.WaitOne(5000, true))
				{
					return false;
				}
				m_lock.Reset();
				return true;
			}
		}

		/// <summary>
		/// Signals the event so that one Lock caller, waiting or later, can pass; Lock then resets
		/// it again.
		/// </summary>
		public void UnLock()
		{
			m_lock.Set();
		}
		#endregion //Public Methods
	} //FlexValue
}
