/*
 * Shapes an outgoing text message for Json.NET, where members named with "@" are attributes and
 * the rest are child elements. SendText carries the addressing attributes, the body text, markable
 * and text elements of any shape, and extras. Its extras hold all nine attributes of the incoming
 * extras, actionId and interventionId included.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ChatOlxCoId
{
    public class SendText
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
        public SendTextExtras extras { get; set; }
        /// <summary>
        /// Typed as object, like markable; no attributes are declared for the text element, and the
        /// wording itself goes in body.
        /// </summary>
        public object? text { get; set; }
    }

    public class SendTextExtras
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
        [JsonProperty("@actionId")]
        public string actionId { get; set; }
        [JsonProperty("@interventionId")]
        public string interventionId { get; set; }
    }
}
