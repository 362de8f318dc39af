/*
 * Maps an incoming message stanza whose actual message sits two levels down, inside a sent element
 * and then a forwarded element, onto plain classes for Newtonsoft.Json. Members named with "@"
 * follow Json.NET's convention for XML attributes when XML is converted to JSON. Unmarked members
 * are child elements, or element text in the case of body. Reading goes from RecieveFromMe to
 * sent, then forwarded, then message, whose optional children show what the message holds.
 */
using Newtonsoft.Json;

namespace ChatOlxCoId
{
    public class RecieveFromMe
    {
        [JsonProperty("@xmlns")]
        public string? xmlns { get; set; }
        [JsonProperty("@to")]
        public string? to { get; set; }
        [JsonProperty("@from")]
        public string? from { get; set; }
        [JsonProperty("@type")]
        public string? type { get; set; }
        /// <summary>
        /// The message is reached only through sent.forwarded.message. Json.NET leaves a member
        /// null when its element is absent, so each step of that path needs a null check.
        /// </summary>
        public RecieveFromMeSent sent { get; set; }
    }

    public class RecieveFromMeSent
    {
        [JsonProperty("@xmlns")]
        public string? xmlns { get; set; }
        public RecieveFromMeForwarded forwarded { get; set; }
    }

    public class RecieveFromMeForwarded
    {
        [JsonProperty("@xmlns")]
        public string? xmlns { get; set; }
        public ReceiveFromMeMessage? message { get; set; }
    }

    public class ReceiveFromMeMessage
    {
        /// <summary>
        /// The colon stays in the JSON name because the attribute is written with its xml prefix.
        /// </summary>
        [JsonProperty("@xml:lang")]
        public string? xmllang { get; set; }
        [JsonProperty("@to")]
        public string? to { get; set; }
        [JsonProperty("@from")]
        public string? from { get; set; }
        [JsonProperty("@type")]
        public string? type { get; set; }
        [JsonProperty("@id")]
        public string? id { get; set; }
        [JsonProperty("@xmlns")]
        public string? xmlns { get; set; }
        /// <summary>
        /// Only the children whose elements appear are set; the rest stay null. So whichever of
        /// text, voice, image or location is non-null tells the kind of message.
        /// </summary>
        public RecieveFromMeMarkable? markable { get; set; }
        public RecieveFromMeExtras extras { get; set; }
        public RecieveFromMeText text { get; set; }
        public ReceiveFromMeVoice voice { get; set; }
        public ReceiveFromMeImage image { get; set; }
        public ReceiveFromMeLocation location { get; set; }
        /// <summary>
        /// Element text rather than an attribute, hence no "@" name.
        /// </summary>
        public string? body { get; set; }
    }

    public class ReceiveFromMeVoice
    {
        [JsonProperty("@xmlns")]
        public string? xmlns { get; set; }
        [JsonProperty("@url")]
        public string? url { get; set; }
        /// <summary>
        /// Kept as the attribute's text; callers parse it themselves.
        /// </summary>
        [JsonProperty("@duration")]
        public string? duration { get; set; }
    }

    public class ReceiveFromMeImage
    {
        [JsonProperty("@xmlns")]
        public string? xmlns { get; set; }
        [JsonProperty("@url")]
        public string? url { get; set; }
        [JsonProperty("@thumb")]
        public string? thumb { get; set; }
    }

    public class ReceiveFromMeLocation
    {
        [JsonProperty("@xmlns")]
        public string? xmlns { get; set; }
        /// <summary>
        /// Coordinates arrive as strings, exactly as in the attribute, with no numeric parsing
        /// here.
        /// </summary>
        [JsonProperty("@lat")]
        public string? lat { get; set; }
        [JsonProperty("@lon")]
        public string? lon { get; set; }
    }

    public class RecieveFromMeMarkable
    {
        [JsonProperty("@xmlns")]
        public string? xmlns { get; set; }
    }

    /// <summary>
    /// The attributes of SendTextExtras under the same JSON names, so incoming extras can be sent
    /// back as they came.
    /// </summary>
    public class RecieveFromMeExtras
    {
        [JsonProperty("@itemId")]
        public string? itemId { get; set; }
        [JsonProperty("@categoryId")]
        public string? categoryId { get; set; }
        [JsonProperty("@countryId")]
        public string? countryId { get; set; }
        [JsonProperty("@senderType")]
        public string? senderType { get; set; }
        [JsonProperty("@sellerId")]
        public string? sellerId { get; set; }
        [JsonProperty("@creation_source")]
        public string? creation_source { get; set; }
        [JsonProperty("@app_key")]
        public string? app_key { get; set; }
        [JsonProperty("@actionId")]
        public string? actionId { get; set; }
        [JsonProperty("@interventionId")]
        public string? interventionId { get; set; }
    }

    public class RecieveFromMeText
    {
        [JsonProperty("@xmlns")]
        public string? xmlns { get; set; }
    }
}
