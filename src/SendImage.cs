/*
 * Shapes an outgoing image message for Json.NET. Members named with "@" follow the XML-attribute
 * convention, and the other members become child elements. SendImage holds the addressing
 * attributes, the body text, the extras and an image element carrying url and thumb.
 */
using System.Linq;
using Newtonsoft.Json;

namespace ChatOlxCoId
{
    public class SendImage
    {
        [JsonProperty("@to")]
        public string to { get; set; }
        [JsonProperty("@from")]
        public string from { get; set; }
        [JsonProperty("@type")]
        public string type { get; set; }
        [JsonProperty("@id")]
        public string id { get; set; }
        public string body { get; set; }
        public object? markable { get; set; }
        public SendImageExtras extras { get; set; }
        public SendImageImage image { get; set; }
    }

    /// <summary>
    /// Holds seven of the nine attributes that the incoming extras have, without actionId or
    /// interventionId. Filling it from incoming extras therefore drops those two values.
    /// </summary>
    public class SendImageExtras
    {
        [JsonProperty("@itemId")]
        public string itemId { get; set; }
        [JsonProperty("@categoryId")]
        public string categoryId { get; set; }
        [JsonProperty("@countryId")]
        public string countryId { get; set; }
        [JsonProperty("@senderType")]
        public string senderType { get; set; }
        [JsonProperty("@sellerId")]
        public string sellerId { get; set; }
        [JsonProperty("@creation_source")]
        public string creation_source { get; set; }
        [JsonProperty("@app_key")]
        public string app_key { get; set; }
    }

    public class SendImageImage
    {
        [JsonProperty("@url")]
        public string url { get; set; }
        [JsonProperty("@thumb")]
        public string thumb { get; set; }
    }
}
