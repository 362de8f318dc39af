using System.Net.Http;
using System.Web;

using Websocket.Client;

using Timeouts;

using JabberCall;


using System.Text.Json;
using System.Reactive.Linq;
using System.Linq.Expressions;
using System.Dynamic;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;

namespace ChatOlxCoId
{
    public partial class OlxCoId
    {
    }

    public class OlxCoIdLoginOpen
    {
        /// <summary>
        /// The "@" prefix marks an XML attribute and "#text" marks element text, following the
        /// common XML-to-JSON mapping, so these names must match that mapping exactly.
        /// </summary>
        [JsonProperty("@version")]
        public string version { get; set; }

        [JsonProperty("@lang")]
        public string lang { get; set; }

        [JsonProperty("@to")]
        public string to { get; set; }

        [JsonProperty("@xmlns")]
        public string xmlns { get; set; }
    }

    public class OlxCoIdLogin
    {
        [JsonProperty("@mechanism")]
        public string mechanism { get; set; }

        /// <summary>
        /// Holds the credential payload for the chosen mechanism as element text, not as an
        /// attribute.
        /// </summary>
        [JsonProperty("#text")]
        public string text { get; set; }
    }

    public class OlxCoIdSession
    {
        public string ct { get; set; }
        public string user { get; set; }
    }

    public class OlxCoIdUser
    {
        public string id { get; set; }
        public string name { get; set; }
    }

    public class OlxCoIdLoginEnable
    {
        /// <summary>
        /// Sent as an attribute string, not a bool, so its wire form is kept as received.
        /// </summary>
        [JsonProperty("@resume")]
        public string resume { get; set; }
    }

    public class OlxCoIdJabberResource
    {
        [JsonProperty("@type")]
        public string type { get; set; }

        [JsonProperty("@id")]
        public string id { get; set; }

        /// <summary>
        /// Serialized under the plain element name "bind", with no "@" prefix, so it becomes a
        /// child element.
        /// </summary>
        public OlxCoIdJabberResourceResource bind { get; set; }
    }
    public class OlxCoIdJabberResourceResource
    {
        public string resource { get; set; }
    }
}
