/*
 * An ArrayList of FlexValue entries keyed by element and name, with lookup, bulk value copy,
 * cloning and sorting by position in the parent. FlexAttributeList fills such a list from the
 * attributes of one XML element and collects that element's variant children into a separate list.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Xml.XPath;
using Microsoft.Win32;

using FlexInterop;
using FlexXML;

namespace FlexControl
{
	public class FlexValueList : ArrayList
	{
		public FlexValueList()
		{
		}

		/// <summary>
		/// Returns the index the value landed at, which is the count minus one after appending.
		/// </summary>
		public int Add(FlexValue flexValue)
		{
			try
			{
				base.Add(flexValue);

				return base.Count-1;
			}
			catch( Exception exc ){ throw exc; }
		}

		/// <summary>
		/// Returns the index of the first appended entry, which is the count before the loop; an
		/// empty argument adds nothing and still returns that count.
		/// </summary>
		public int Add(FlexValueList list)
		{
			try
			{
				int index = base.Count;

				foreach( FlexValue flexValue in list )
					Add(flexValue);

				return index;
			}
			catch( Exception exc ){ throw exc; }
		}

		/// <summary>
		/// The dummy acts as a prototype: its New creates a fresh value with the same tracing,
		/// which then reads itself from the node.
		/// </summary>
		public void Add(FlexValue flexValueDummy, XPathNodeIterator iter)
		{
			try
			{
				FlexValue flexValue = flexValueDummy.New(flexValueDummy.FlexTracing);
				flexValue.Init(iter);
				Add(flexValue);
			}
			catch( Exception exc ){ throw exc; }
		}

		/// <summary>
		/// Element and name must both match by string equality, so a null name matches only entries
		/// with a null name; the first match wins.
		/// </summary>
		public virtual FlexValue Find(string element, string name)
		{
			try
			{
				if( Count == 0 )
					return null;

				foreach( FlexValue flexValue in this )
				{
					if( element == flexValue.Element && name == flexValue.Name )
						return flexValue;
				}
			}
			catch( Exception exc ){ throw exc; }

			return null;
		}

		public string this[string element, string name]  
		{   
			get { try{ FlexValue flexValue = Find(element, name);  if( flexValue == null ) return null; else return flexValue.Value; } catch( Exception exc ){ throw exc; } }  
			// Setting an element/name pair that is not in the list is ignored.
			set { try{ FlexValue flexValue = Find(element, name);  if( flexValue == null ) return; else flexValue.Value = value; } catch( Exception exc ){ throw exc; } }  
		}

		/// <summary>
		/// Copies values only onto entries already present; entries of the argument with no match
		/// here are skipped.
		/// </summary>
		public virtual void SetValues(FlexValueList flexValueList)
		{
			foreach( FlexValue flexValue in flexValueList )
			{
				FlexValue found;

				if( (found = Find(flexValue.Element, flexValue.Name)) != null )
					found.Value = flexValue.Value;
			}
		}

		public FlexValueList Clone()
		{
			try
			{
				FlexValueList flexValueList = new FlexValueList();
				
				foreach( FlexValue flexValue in this )
					flexValueList.Add(new FlexValue(flexValue.FlexTracing, 
						flexValue.Element, flexValue.Name, flexValue.Value, flexValue.FlexAttributeList));

				return flexValueList;
			}
			catch( Exception exc ){ throw exc; }
		}

		/// <summary>
		/// Exchange sort ascending by IndexInParent: each position i is compared with every later j
		/// and swapped when j is smaller. Equal indices may change order, e.g. A(2), B(2), C(1) end
		/// as C, B, A.
		/// </summary>
		public void OrderByIndex()
		{
			try
			{
				FlexValue flexValue, flexValue2;
					
				for( int i = 0; i < Count; i++ )
				{
					for( int j = i+1; j < Count; j++ )
					{
						flexValue  = (FlexValue) this[i];
						flexValue2 = (FlexValue) this[j];
					
						if( flexValue2.IndexInParent < flexValue.IndexInParent )
						{
							this[i] = flexValue2;
							this[j] = flexValue;
						}
					}
				}
			}
			catch( Exception exc ){ throw exc; }
		}
	}

	public class FlexAttributeList : FlexValueList
	{
		private FlexValueList	m_variantList;
		public	FlexValueList	VariantList				{ get { return m_variantList; } set {} }

		public FlexAttributeList(XPathNodeIterator iter)
		{
			try
			{
				m_variantList = new FlexValueList();

				// A null node yields an empty list with an empty variant list.
				if( iter == null )
					return;

				// A plain FlexValue serves as the prototype for each variant child.
				FlexValue flexValue = new FlexValue(null);
				XPathNodeIterator iter3 = iter.Current.Select("variant");

				while( iter3.MoveNext() )
					m_variantList.Add(flexValue, iter3);

				// Works on a clone of the iterator so moving its navigator to the attributes
				// leaves the caller's position alone.
				XPathNodeIterator iter2  = iter.Clone();
				string        elementName = iter2.Current.Name;
				XPathNavigator navigator  = iter2.Current;

				if( navigator.MoveToFirstAttribute() )
				{
					// Each attribute becomes an entry whose element is the element's name and
					// whose name and value are the attribute's.
					Add(new FlexValue(null, elementName, navigator.Name, navigator.Value, null));

					while( navigator.MoveToNextAttribute() )
						Add(new FlexValue(null, elementName, navigator.Name, navigator.Value, null));
				}
			}
			catch( Exception exc ){ throw exc; }

		}

	}
}
