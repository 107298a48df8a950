/*
 * Helpers over System.Xml for child lookup by tag name, attribute reads that tell an absent
 * attribute from an empty one, and single-node XPath selection. They also load a document from a
 * file or a string with optional DTD validation. The loaders pair XmlReaderSettings with an
 * XMLEntityResolver, so a DTD can come from an alternate file or from supplied text.
 */
using System.IO;
using System.Xml.Schema;
using hi2txt.lang_java;
using System.Collections.Generic;
using System.Xml;

namespace hi2txt.wellano.common.xml
{
	public static class XMLFactory
	{
		/// <summary>
		/// Collects direct element children whose name matches any entry in names, ignoring case. A
		/// name listed twice adds the same child twice, and a null node gives an empty list.
		/// </summary>
		public static List<XmlNode> getChildrenByTagName(XmlNode pNode, params string[] names)
		{
			List<XmlNode> children = new List<XmlNode>();
			if (pNode != null)
			{
				for (XmlNode nd = pNode.FirstChild; nd != null; nd = nd.NextSibling)
				{
					if (nd.NodeType == XmlNodeType.Element)
					{
						for (int i = 0; i < names.Length; i++)
						{
							if (names[i].equalsIgnoreCase(nd.Name))
							{
								children.Add(nd);
							}
						}
					}
				}
			}
			return children;
		}
		/// <summary>
		/// Same as the varargs overload for a single name; only direct children are searched, not
		/// deeper descendants.
		/// </summary>
		public static List<XmlNode> getChildrenByTagName(XmlNode pNode, string name)
		{
			List<XmlNode> children = new List<XmlNode>();
			if (pNode != null)
			{
				for (XmlNode nd = pNode.FirstChild; nd != null; nd = nd.NextSibling)
				{
					if (nd.NodeType == XmlNodeType.Element && name.equalsIgnoreCase(nd.Name))
					{
						children.Add(nd);
					}
				}
			}
			return children;
		}
		/// <summary>
		/// Returns the first direct element child with the given name, ignoring case, or null.
		/// </summary>
		public static XmlNode getChildByTagName(XmlNode pNode, string pNodeName)
		{
			if (pNode != null)
			{
				for (XmlNode nd = pNode.FirstChild; nd != null; nd = nd.NextSibling)
				{
					if (nd.NodeType == XmlNodeType.Element && pNodeName.equalsIgnoreCase(nd.Name))
					{
						return nd;
					}
				}
			}
			return null;
		}
		/// <summary>
		/// Returns null when the node is not an element or lacks the attribute, whereas
		/// GetAttribute alone would return an empty string.
		/// </summary>
		public static string getAttributeN(XmlNode pNode, string pAttributeName)
		{
			string value = null;
			if (pNode != null && pNode is XmlElement)
			{
				XmlElement element = (XmlElement) pNode;
				if (element.HasAttribute(pAttributeName))
				{
					value = element.GetAttribute(pAttributeName);
				}
			}
			return value;
		}
		public static XmlDocument getDocument(FileInfo pFile, bool pValidation, string pAlternateDTDLocation)
		{

            XmlReaderSettings settings = new XmlReaderSettings();

            settings.IgnoreComments = true;

            // Without validation DTD processing is prohibited, so a document containing a DOCTYPE
            // makes the reader throw an XmlException.
            settings.DtdProcessing = ((pValidation) ? DtdProcessing.Parse : DtdProcessing.Prohibit);
            settings.ValidationType = ((pValidation) ? ValidationType.DTD : ValidationType.None);
            
            // The resolver serves pAlternateDTDLocation when the DOCTYPE refers to a file of the
            // same name.
            settings.XmlResolver = new XMLEntityResolver().setDTDLocation(pAlternateDTDLocation);

			// A null file yields null; the using declaration disposes the reader when the method
			// returns.
			if (pFile != null)
			{
				using XmlReader xmlTextReader = XmlReader.Create(pFile.FullName, settings);
				XmlDocument docNew = new XmlDocument();
				docNew.Load(xmlTextReader);
				
				return docNew;
			}
			return null;
		}
		public static XmlDocument getDocument(string pFileContent, bool pValidation, string pDTDContent)
		{
            XmlReaderSettings settings = new XmlReaderSettings();

            settings.IgnoreComments = true;

            settings.DtdProcessing = ((pValidation) ? DtdProcessing.Parse : DtdProcessing.Prohibit);
            settings.ValidationType = ((pValidation) ? ValidationType.DTD : ValidationType.None);
            // Here the resolver returns pDTDContent for any external entity, provided that text is
            // non-empty.
            settings.XmlResolver = new XMLEntityResolver().setDTDContent(pDTDContent);


			// Null or empty content yields null instead of a parse error.
			if (pFileContent != null && pFileContent.length() > 0)
			{
				StringReader strReader = new StringReader(pFileContent);

				XmlReader xmlTextReader = XmlReader.Create(strReader, settings);

                XmlDocument docNew = new XmlDocument();
                docNew.Load(xmlTextReader);
                strReader.Dispose();
				return docNew;
			}
			return null;
		}
		public static XmlNode XPath_getNode(XmlNode pNode, string pExpression)
		{
			// Returns the first node matched by the XPath expression relative to pNode, or null.
			return pNode.SelectSingleNode(pExpression);
		}
	}
}
