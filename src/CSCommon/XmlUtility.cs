using System.Xml;

namespace CSCommon
{
    /// <summary>
    /// Lookups of elements and attributes in an XML tree.
    /// </summary>
    public static class XmlUtility
    {
        /// <summary>
        /// Gets the first descendant element of that name, in document order, or null.
        /// </summary>
        public static XmlNode FindFirstNodeNamed(XmlNode node, string name)
        {
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.Element && child.Name == name)
                {
                    return child;
                }

                XmlNode found = FindFirstNodeNamed(child, name);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the node's own attribute of that name, or the default.
        /// </summary>
        public static string Attribute(XmlNode node, string name, string defaultValue)
        {
            XmlAttribute attribute = (node.Attributes == null) ? null : node.Attributes[name];
            return (attribute == null) ? defaultValue : attribute.Value;
        }

        /// <summary>
        /// Gets the node's own attribute of that name, else that of the first descendant element
        /// that has it, else the default.
        /// </summary>
        public static string FirstAttribute(XmlNode node, string name, string defaultValue)
        {
            if (node.Attributes != null && node.Attributes[name] != null)
            {
                return node.Attributes[name].Value;
            }

            foreach (XmlNode child in node.ChildNodes)
            {
                string value = FirstAttribute(child, name, null);
                if (value != null)
                {
                    return value;
                }
            }

            return defaultValue;
        }

        /// <summary>
        /// Gets the inner text of the first descendant element of that name, or the default.
        /// </summary>
        public static string FirstNodeText(XmlNode node, string name, string defaultValue)
        {
            XmlNode found = FindFirstNodeNamed(node, name);
            return (found == null) ? defaultValue : found.InnerText;
        }
    }
}
