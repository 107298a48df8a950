using System.Xml;

namespace hi2txt.org.w3c.dom {

    /// <summary>
    /// The XML document XMLFactory loads.
    /// </summary>
    public class Document : XmlDocument {
    }

    public static class XmlNodeExtensions {

        public static string getNodeName (XmlNode node) {
            return node.Name;
        }
    }
}
