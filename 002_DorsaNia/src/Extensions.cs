/*
 * Extension helpers that read values out of XML nodes and return fallbacks instead of failing. The
 * single-node readers return text only when the node holds exactly one text child, and parse
 * numbers with the format settings in Setting.NFI. The named overloads look up a child element and
 * pass it to those readers. GetElements collects the matching child elements. TryGet reports
 * whether the child element exists at all.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Globalization;
using System.Security.Cryptography;

using DorsaNia;

public static class XmlDocumentExtensions
{
    public static string GetText(this XmlNode xmlnode)
    {
        // Mixed content, child elements or a CDATA child all give an empty string: "<a>x</a>"
        // yields "x", while "<a>x<b/></a>" yields "".
        if (xmlnode.ChildNodes.Count == 1 && xmlnode.ChildNodes[0] is XmlText)
            return xmlnode.ChildNodes[0].Value;
        return string.Empty;
    }

    public static int GetTextAsInt(this XmlNode xmlnode)
    {
        // TryParse sets o to 0 on failure, so "<n>12</n>" gives 12, while "<n>abc</n>" or an empty
        // element gives 0.
        int o = 0;
        if (xmlnode.ChildNodes.Count == 1 && xmlnode.ChildNodes[0] is XmlText)
            int.TryParse(xmlnode.ChildNodes[0].Value, NumberStyles.Integer, Setting.NFI, out o);
        return o;
    }

    public static float GetTextAsFloat(this XmlNode xmlnode)
    {
        float o = 0.0f;
        if (xmlnode.ChildNodes.Count == 1 && xmlnode.ChildNodes[0] is XmlText)
            float.TryParse(xmlnode.ChildNodes[0].Value, NumberStyles.Float, Setting.NFI, out o);
        return o;
    }

    public static string GetText(this XmlNode xmlnode, string localname)
    {
        // The indexer returns the first child element whose qualified Name matches, so a prefixed
        // element is found only by its prefixed name.
        var thisxml = xmlnode[localname];
        if (thisxml == null) return string.Empty;
        return GetText(thisxml);
    }

    public static int GetTextAsInt(this XmlNode xmlnode, string localname)
    {
        var thisxml = xmlnode[localname];
        if (thisxml == null) return 0;
        return GetTextAsInt(thisxml);
    }

    public static float GetTextAsFloat(this XmlNode xmlnode, string localname)
    {
        var thisxml = xmlnode[localname];
        if (thisxml == null) return 0.0f;
        return GetTextAsFloat(thisxml);
    }

    public static XmlElement[] GetElements(this XmlNode xmlnode, string localname)
    {
        List<XmlElement> list = new List<XmlElement>();

        for (int i = 0; i < xmlnode.ChildNodes.Count; i++)
        {
            // Unlike the indexer lookups, this compares LocalName, so prefixed elements match by
            // their unprefixed name; the result keeps document order and is empty when nothing
            // matches.
            if (xmlnode.ChildNodes[i].LocalName == localname && xmlnode.ChildNodes[i] is XmlElement)
                list.Add((XmlElement)xmlnode.ChildNodes[i]);
        }

        return list.ToArray();
    }

    public static bool TryGet(this XmlNode xmlnode, string localname, ref string ret)
    {
        var thisxml = xmlnode[localname];
        // ret is left untouched only when the element is missing; a present element with
        // unparseable or mixed content still returns true and writes "" or 0.
        if (thisxml == null) return false;
        ret = GetText(thisxml);
        return true;
    }

    public static bool TryGet(this XmlNode xmlnode, string localname, ref int ret)
    {
        var thisxml = xmlnode[localname];
        if (thisxml == null) return false;
        ret = GetTextAsInt(thisxml);
        return true;
    }

    public static bool TryGet(this XmlNode xmlnode, string localname, ref float ret)
    {
        var thisxml = xmlnode[localname];
        if (thisxml == null) return false;
        ret = GetTextAsFloat(thisxml);
        return true;
    }
}
