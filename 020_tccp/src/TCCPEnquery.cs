using System;
using System.Collections;
using System.Xml;

namespace tccp
	{
	public class TCCPEnquery
		{
		private	string	m_type;
		private	string	m_name;
		private	TCCPParamList	m_paramList;

		/// <summary>
		/// Get/Set the enquery's type
		/// </summary>
		public	string	Type { get { return m_type; } set { m_type = value; } }
		/// <summary>
		/// Get/Set the enquery's name
		/// </summary>
		public	string	Name { get { return m_name; } set { m_name = value; } }
		/// <summary>
		/// Get the enquery's parameter list
		/// </summary>
		public	TCCPParamList	ParamList { get { return m_paramList; } }

		public	override string	ToString()	{ return Name;	}
	
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="node">Parent node</param>
		public			TCCPEnquery(XmlNode node)
			{
			try
				{
				m_type = node.Name;
				// The enquery name comes from the "nam" attribute and falls back to "UNKNOWN" when
				// the attribute is absent.
				m_name = (null != node.Attributes["nam"]) ? node.Attributes["nam"].InnerXml : "UNKNOWN";
				m_paramList	= new TCCPParamList();

				// Only direct "par" children are read, and each one must carry a "nam" attribute,
				// or reading its Attributes indexer result throws and the whole enquery fails.
				XmlNodeList	nodeList	= node.SelectNodes("par");
			
				if (null != nodeList)
					{
					foreach (XmlNode parNode in nodeList)
						m_paramList.Add(parNode.Attributes["nam"].InnerXml, parNode.InnerXml);
					}
				}
			catch (Exception exc)
				{
				throw exc;
				}
			}
		}

	/// <summary>
	/// Each element child of the given node becomes one TCCPEnquery, kept in document order.
	/// </summary>
	public class TCCPEnqueryList : System.Collections.ArrayList
		{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="root">Node root</param>
		public		TCCPEnqueryList(XmlNode root)
			{
			try
				{
				InitializeFromNode(root);
				}
			catch (Exception exc)
				{
				throw exc;
				}
			}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="fileName">XML file containg the list</param>
		/// <param name="path">Node path from XML root</param>
		public		TCCPEnqueryList(string fileName, string path)
			{
			try
				{
				XmlDocument		doc		= new XmlDocument();

				// With the resolver cleared, the loaded file cannot pull in external entities or
				// DTDs.
				doc.XmlResolver	= null;

				doc.Load(fileName);
				// If the path matches no node, SelectSingleNode returns null and the list stays
				// empty instead of throwing.
				InitializeFromNode(doc.SelectSingleNode(path));
				}
			catch (Exception exc)
				{
				throw exc;
				}
			}

		/// <summary>
		/// Initializes the list from a node
		/// </summary>
		/// <param name="node">Parent node</param>
		private	void	InitializeFromNode(XmlNode node)
			{
			try
				{
				if ((null == node) || (null == node.ChildNodes))
					return;

				// Text, comment and whitespace children are skipped, so only elements become
				// enqueries.
				foreach (XmlNode child in node.ChildNodes)
					{
					if (child.NodeType == XmlNodeType.Element)
						{
						Add(new TCCPEnquery(child));
						}
					}
				}
			catch (Exception exc)
				{
				throw exc;
				}
			}
		}
	}
