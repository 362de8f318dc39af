/*
 * Shapes an outgoing location message for Json.NET. Members named with "@" become attributes and
 * the others child elements. SendLocation holds the addressing attributes, body text, a markable
 * of any shape, the extras and a location element with lat and lon.
 */
using System.Linq;
using Newtonsoft.Json;

namespace ChatOlxCoId
{
    public class SendLocation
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
        /// <summary>
        /// Declared as object, so any assigned value is serialized as it stands; no attributes are
        /// defined for it here.
        /// </summary>
        public object? markable { get; set; }
        public SendLocationExtras extras { get; set; }
        public SendLocationLocation location { get; set; }
    }

    public class SendLocationExtras
    {
        [JsonProperty("@itemId")]
        public string itemId { get; set; }
        [JsonProperty("@categoryId")]
        public string categoryId { get; set; }
        [JsonProperty("@countryId")]
        public string countryId { get; set; }
        [JsonProperty("@senderType")]
        public string senderType { get; set;}
        [JsonProperty("@sellerId")]
        public string sellerId { get;set; }
        [JsonProperty("@creation_source")]
        public string creation_source { get;set; }
        [JsonProperty("@app_key")]
        public string app_key { get;set; }
    }

    public class SendLocationLocation
    {
        /// <summary>
        /// Latitude and longitude go out as strings, so the caller formats the numbers. Under a
        /// culture with a decimal comma, double.ToString gives 1,5 rather than 1.5.
        /// </summary>
        [JsonProperty("@lat")]
        public string lat { get; set; }
        [JsonProperty("@lon")]
        public string lon { get; set; }
    }
}
