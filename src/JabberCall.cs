using System.Xml;
using Newtonsoft.Json;

namespace JabberCall
{
    /// <summary>
    /// Writes the stanza classes as XML and reads stanzas back as JSON, by Newtonsoft's XML
    /// conversion ("@" names are attributes, "#text" is element text).
    /// </summary>
    public static class Jabber
    {
        public static string ToXml(object stanza, string name)
        {
            string json = JsonConvert.SerializeObject(stanza, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            return JsonConvert.DeserializeXmlNode(json, name)!.OuterXml;
        }

        /// <summary>
        /// The stanza as JSON with its root element left out; name is the root's local name.
        /// </summary>
        public static string ToJson(string xml, out string name)
        {
            XmlDocument doc = new();
            doc.LoadXml(xml);
            name = doc.DocumentElement!.LocalName;
            return JsonConvert.SerializeXmlNode(doc.DocumentElement, Newtonsoft.Json.Formatting.None, true);
        }
    }
}
