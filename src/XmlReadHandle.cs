using System;
using System.Security;
using System.Xml;

/// <summary>
/// Reads small XML documents into SecurityElement trees (elements and attributes).
/// </summary>
public static class XmlReadHandle
{
    /// <summary>
    /// The root element, or null when the text is empty or not well-formed XML.
    /// </summary>
    public static SecurityElement ReadString(string xml)
    {
        if (string.IsNullOrEmpty(xml))
        {
            return null;
        }
        try
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            return ToElement(doc.DocumentElement);
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// The attribute's value, or null when the element or the attribute is missing.
    /// </summary>
    public static string GetAttribute(SecurityElement element, string name)
    {
        return element == null ? null : element.Attribute(name);
    }

    /// <summary>
    /// The first direct child with the tag, or null.
    /// </summary>
    public static SecurityElement FindChildByName(SecurityElement element, string tag)
    {
        return element == null ? null : element.SearchForChildByTag(tag);
    }

    private static SecurityElement ToElement(XmlElement node)
    {
        SecurityElement element = new SecurityElement(node.Name);
        foreach (XmlAttribute attr in node.Attributes)
        {
            element.AddAttribute(attr.Name, SecurityElement.Escape(attr.Value));
        }
        foreach (XmlNode child in node.ChildNodes)
        {
            if (child is XmlElement)
            {
                element.AddChild(ToElement((XmlElement)child));
            }
        }
        return element;
    }
}
