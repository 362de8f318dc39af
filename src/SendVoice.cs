/*
 * Shapes an outgoing voice message for Json.NET. Members named with "@" become attributes and the
 * rest child elements. SendVoice holds the addressing attributes, body text, a markable of any
 * shape, the extras and a voice element.
 */
using Newtonsoft.Json;

namespace ChatOlxCoId
{
    public class SendVoice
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
        public SendVoiceExtras extras { get; set; }
        public SendVoiceVoice voice { get; set; }
    }

    /// <summary>
    /// Like the image and location extras, it lacks actionId and interventionId.
    /// </summary>
    public class SendVoiceExtras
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


    /// <summary>
    /// Only url goes out; the duration that the incoming voice type reads is not sent.
    /// </summary>
    public class SendVoiceVoice
    {
        [JsonProperty("@url")]
        public string url { get; set; }
    }
}
