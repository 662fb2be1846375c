/*
 * Turns a packet's body text into a Body of three name/value lists: attributes, elements and
 * parameters. Each Parse clears m_body first and then rebuilds it, so the Body property reflects
 * only the latest call. BodyParserXML reads an XML tree rooted at the header type and, given a
 * Reply, descends into that reply's PacketType child. BodyParserXMLAlike reads text delimited by
 * ':', ';' and '='.
 */
using System;
using System.Xml;
using System.Text;

namespace tccp
	{
	#region Body

	public class Body
		{
		private	TCCPParamList	m_attributes;
		private	TCCPParamList	m_elements;
		private	TCCPParamList	m_parameters;

			// PROPERTIES
		public	TCCPParamList	Attributes	{ get { return m_attributes;	} }
		public	TCCPParamList	Elements	{ get { return m_elements;	} }
		public	TCCPParamList	Parameters	{ get { return m_parameters;	} }

		public				Body(TCCPParamList attributes, TCCPParamList elements, TCCPParamList parameters)
			{
			m_attributes	= attributes;
			m_elements	= elements;
			m_parameters	= parameters;
			}

		/// <summary>
		/// Returns def for an absent name and also for a null list, because a null list's indexer
		/// throws into the catch. The element and parameter getters below work the same way.
		/// </summary>
		public		string	GetAttributeValue(string name, string def)
			{
			try
				{
				return (null != m_attributes[name]) ? m_attributes[name].Value : def;
				}
			catch
				{
				return def;
				}
			}

		public		string	GetElementValue(string name, string def)
			{
			try
				{
				return (null != m_elements[name]) ? m_elements[name].Value : def;
				}
			catch
				{
				return def;
				}
			}

		public		string	GetParameterValue(string name, string def)
			{
			try
				{
				return (null != m_parameters[name]) ? m_parameters[name].Value : def;
				}
			catch
				{
				return def;
				}
			}
		}

	#endregion // Body

	#region BodyParser

	public class BodyParser
		{
		protected	Body	m_body;

			// PROPERTIES
		public		Body	Body	{ get { return m_body; } }

		/// <summary>
		/// Leaves a Body whose three lists are null, so every getter on it returns its default, and
		/// reports false.
		/// </summary>
		public	virtual	bool	Parse(TCCPPacket packet, Reply reply)
			{
			try
				{
				m_body	= null;
				}
			catch (Exception exc)
				{
				throw exc;
				}

			m_body	= new Body(null, null, null);

			return false;
			}
		}

	#endregion // BodyParser

	#region BodyParserXML

	public class BodyParserXML : BodyParser
		{
		/// <summary>
		/// Returns false with m_body null when the expected node is missing. Other failures are
		/// rethrown, wrapped first in the failing step's message and then in a body-parsing
		/// message.
		/// </summary>
		public	override	bool	Parse(TCCPPacket packet, Reply reply)
			{
			XmlNode		nodeRoot	= null;


			m_body	= null;

			

			try
				{
				XmlDocument		xmlDoc		= null;

				TCCPParamList	listAttributes	= new TCCPParamList();
				TCCPParamList	listElements	= new TCCPParamList();
				TCCPParamList	listParameters	= new TCCPParamList();

				try
					{
					xmlDoc	= new XmlDocument();
					xmlDoc.XmlResolver	= null;
					xmlDoc.Load(new System.IO.MemoryStream(UTF8Encoding.UTF8.GetBytes(packet.BodyString)));
					// The header type is evaluated as an XPath from the document, so it must name
					// the root element.
					nodeRoot	= xmlDoc.SelectSingleNode(packet.Header.Type);
					}
				catch (Exception exc)
					{
					throw	new Exception("Error while loading the XML packet payload", exc);
					}

				try
					{
					// Example: body <T><s>OK</s><P n="x"><par nam="a">1</par><v>2</v></P></T>,
					// header type T, reply packet type P. Here s=OK goes to attributes and the
					// root moves to P; below, n=x joins the attributes, v=2 the elements and a=1
					// the parameters.
					if (null != reply)
						{
						foreach (XmlNode node in nodeRoot.SelectNodes("*"))
							{
							if (reply.PacketType != node.Name)
								listAttributes.Add(node.Name, node.InnerText);
							}

						nodeRoot	= xmlDoc.SelectSingleNode(packet.Header.Type + "/" + reply.PacketType);
						}
					}
				catch (Exception exc)
					{
					throw	new Exception("Error while searching for the reply element", exc);
					}

				// Reached only when the reply child is missing or no Reply was given. With a Reply
				// and no root element, the loop above throws instead.
				if (null == nodeRoot)
					return false;

				try
					{
					foreach (XmlNode node in nodeRoot.Attributes)
						listAttributes.Add(node.Name, node.InnerText);
			
					foreach (XmlNode	child in nodeRoot.SelectNodes("*"))
						{
						if ("par" != child.Name)
							listElements.Add(child.Name, child.InnerText);
						}

					// Each par element needs a nam attribute; without one, this step throws.
					foreach (XmlNode parNode in nodeRoot.SelectNodes("par"))
						listParameters.Add(parNode.Attributes["nam"].InnerText, parNode.InnerText);
					}
				catch (Exception exc)
					{
					throw	new Exception("Error while adding attributes, elements, parameters", exc);
					}

				m_body	= new Body(listAttributes, listElements, listParameters);

				return true;
				}
			catch (Exception exc)
				{
				throw	new Exception("Error while parsing the body", exc);
				}
			}
		}

	#endregion // BodyParserXML

	#region BodyParserXMLAlike

	public class BodyParserXMLAlike : BodyParser
		{
		/// <summary>
		/// Example: "x=1;y=2:e=3" gives attributes x=1 and y=2, elements e=3 and a null parameters
		/// list. Text after a third ':' is ignored, and ParsePart turns its own failures into null
		/// lists.
		/// </summary>
		public	override	bool	Parse(TCCPPacket packet, Reply reply)
			{
			TCCPParamList	listAttributes	= null;
			TCCPParamList	listElements	= null;
			TCCPParamList	listParameters	= null;

			char[]			delimiter	= new char[] {':'};

			m_body	= null;
			

			try
				{
				string[]	parts	= packet.BodyString.Split(delimiter);

				if ((null != parts) && (parts.Length >= 1))
					{
					listAttributes	= ParsePart(parts[0]);

					if (parts.Length >= 2)
						{
						listElements	= ParsePart(parts[1]);

						if (parts.Length >= 3)
							listParameters	= ParsePart(parts[2]);
						}
					}

				m_body	= new Body(listAttributes, listElements, listParameters);

				return true;
				}
			catch (Exception exc)
				{
				throw	new Exception("Error while parsing the body", exc);
				}
			}

		/// <summary>
		/// Splits on ';', dropping empty entries, then splits each entry on '=', so "a=b=c" stores
		/// a with value b. An entry without '=' makes pair[1] throw, and the whole part then comes
		/// back null.
		/// </summary>
		private	TCCPParamList	ParsePart(string part)
			{
			TCCPParamList	list;

			char[]			delimiter	= new char[] {';'};
			char[]			delimiter2	= new char[] {'='};
			
			try
				{
				list	= new TCCPParamList();


				string[]	pair, pairs	= part.Split(delimiter, StringSplitOptions.RemoveEmptyEntries);

				if ((null != pairs) && (pairs.Length > 0))
					{
					for (int index = 0;index < pairs.Length;index++)
						{
						pair	= pairs[index].Split(delimiter2);

						if ((null != pair) && (pair.Length > 0))
							list.Add(pair[0], pair[1]);
						}
					}

				return list;
				}
			catch
				{
				}

			return null;
			}
		}

	#endregion // BodyParserXMLAlike
	}
