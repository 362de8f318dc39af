/*
 * Connects an account to an XMPP chat server over a websocket, runs the login handshake from
 * incoming frames, relays received messages and sends text and image messages. Start parses the
 * session, builds the client, routes every reconnection to Open and every frame to Frame. Frame
 * turns each stanza into JSON and acts on its element name: offered mechanisms trigger PLAIN auth,
 * success restarts the stream, an offered bind requests a resource, and the bind reply enables
 * resumption and starts a keepalive. Stop closes the stream, then the socket.
 */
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
using System.Net.WebSockets;
using System.Text;
using ChatManagerShared;

namespace ChatOlxCoId
{
    public partial class OlxCoId
    {
        Account account = new();
        OlxCoIdSession session = new();
        OlxCoIdUser user = new();
        WebsocketClient? client;
        IDisposable? keepalive;
        string uploadUrl = "";

        string Jid => user.id + "@olx.co.id";

        public void Start(Account account, string olxSession)
        {
            this.account = account;
            // session.user holds a nested JSON string, so the user is deserialized from it in a
            // second step.
            session = JsonConvert.DeserializeObject<OlxCoIdSession>(olxSession)!;
            user = JsonConvert.DeserializeObject<OlxCoIdUser>(session.user)!;
            uploadUrl = Environment.GetEnvironmentVariable("OLX_UPLOAD_URL") ?? "http://localhost:5280/upload";
            Uri url = new(Environment.GetEnvironmentVariable("OLX_CHAT_URL") ?? "ws://localhost:5280/ws");
            // The factory asks for the xmpp subprotocol on each socket it creates, including those
            // made on reconnection.
            client = new WebsocketClient(url, () =>
            {
                ClientWebSocket ws = new();
                ws.Options.AddSubProtocol("xmpp");
                return ws;
            });
            // Websocket.Client raises this on the first connection too, so every connect or
            // reconnect restarts the handshake by opening a new stream.
            client.ReconnectionHappened.Subscribe(_ => Open());
            client.MessageReceived.Subscribe(m => Frame(m.Text!));
            client.Start();
        }

        void Send(object stanza, string name)
        {
            client!.Send(Jabber.ToXml(stanza, name));
        }

        void Open()
        {
            Send(new OlxCoIdLoginOpen { to = "olx.co.id", version = "1.0", lang = "en", xmlns = "urn:ietf:params:xml:ns:xmpp-framing" }, "open");
        }

        /// <summary>
        /// Branch order matters: features arrives twice, first carrying mechanisms before auth and
        /// then carrying bind after the restarted stream, so mechanisms is tested first.
        /// </summary>
        void Frame(string xml)
        {
            string json = Jabber.ToJson(xml, out string name);
            dynamic? d = JsonConvert.DeserializeObject(json);
            if (name == "features" && d?.mechanisms != null)
            {
                // PLAIN credentials are an empty authorization id, the user id and the token,
                // joined by NUL characters; id "42" with ct "abc" gives "\042\0abc" before base64.
                string plain = "\0" + user.id + "\0" + session.ct;
                Send(new OlxCoIdLogin { mechanism = "PLAIN", text = Convert.ToBase64String(Encoding.UTF8.GetBytes(plain)) }, "auth");
            }
            else if (name == "success")
            {
                // After a successful auth the stream is opened again, which makes the server send
                // a second features stanza.
                Open();
            }
            else if (name == "features" && d?.bind != null)
            {
                Send(new OlxCoIdJabberResource { type = "set", id = "bind", bind = new() { resource = Guid.NewGuid().ToString() } }, "iq");
            }
            else if (name == "iq" && (string?)d?["@id"] == "bind")
            {
                Send(new OlxCoIdLoginEnable { resume = "true" }, "enable");
                keepalive?.Dispose();
                // Any earlier timer is disposed first so reconnections do not stack keepalives;
                // every 30000 ms a stream-management request is sent.
                keepalive = Timers.SetInterval(() => client!.Send("<r xmlns=\"urn:xmpp:sm:3\"/>"), 30000);
            }
            else if (name == "failure")
            {
                client!.Stop(WebSocketCloseStatus.NormalClosure, "failure");
            }
            else if (name == "message")
            {
                Receive(json);
            }
        }

        void Receive(string json)
        {
            // Copies of messages this account sent elsewhere arrive wrapped in
            // sent/forwarded/message; finding that path marks the message as fromMe.
            ReceiveFromMeMessage? message = JsonConvert.DeserializeObject<RecieveFromMe>(json)?.sent?.forwarded?.message;
            bool fromMe = message != null;
            // Otherwise the whole stanza is read as the message itself.
            message ??= JsonConvert.DeserializeObject<ReceiveFromMeMessage>(json)!;
            ChatM.OnMessage?.Invoke(account, JsonConvert.SerializeObject(message), fromMe);
            // Auto-replies go only to messages from others and only while a bot text is set, so
            // the account never answers its own copies.
            if (!fromMe && !string.IsNullOrEmpty(account.Bot))
            {
                // Extras are round-tripped through JSON to recast them as SendTextExtras, so they
                // are echoed back on the reply.
                SendTextExtras? extras = JsonConvert.DeserializeObject<SendTextExtras>(JsonConvert.SerializeObject(message.extras));
                Send(new SendText { to = message.from!, from = Jid, type = "chat", id = Guid.NewGuid().ToString(), body = account.Bot, markable = new { }, extras = extras!, text = new { } }, "message");
            }
        }

        public async Task SendMessageText(string to, string media, long campaignId, long campaignResultId, long accountId, string trackId)
        {
            // trackId becomes the stanza id, so later server echoes can be matched to it.
            Send(new SendText { to = to, from = Jid, type = "chat", id = trackId, body = media, markable = new { }, text = new { } }, "message");
        }

        public async Task SendMessageImage(HttpResponseMessage response, HttpClientHandler handler, string to, string media, string caption, long campaignId, long campaignResultId, long accountId, string trackId)
        {
            using HttpClient http = new(handler);
            // The file's raw bytes are posted; the JSON reply must carry url and thumb, which fill
            // the image stanza.
            response = await http.PostAsync(uploadUrl, new ByteArrayContent(File.ReadAllBytes(media)));
            dynamic upload = JsonConvert.DeserializeObject(await response.Content.ReadAsStringAsync())!;
            Send(new SendImage { to = to, from = Jid, type = "chat", id = trackId, body = caption, markable = new { }, image = new SendImageImage { url = upload.url, thumb = upload.thumb } }, "message");
        }

        public void Stop(Account account)
        {
            keepalive?.Dispose();
            // Reconnection is turned off first so closing the socket does not start a new
            // handshake.
            client!.IsReconnectionEnabled = false;
            client.SendInstant("<close xmlns=\"urn:ietf:params:xml:ns:xmpp-framing\"/>").Wait();
            client.Stop(WebSocketCloseStatus.NormalClosure, "").Wait();
        }

        public void Delete(Account account)
        {
            Stop(account);
            // The plugin list is keyed by the account id as a string.
            ChatPlugin.lstOlx.Remove(account.Id.ToString());
        }

        public void UpdateBot(Account account)
        {
            // Receive reads account.Bot on each message, so replacing the account changes the
            // auto-reply text from the next message on.
            this.account = account;
        }
    }

    /// <summary>
    /// Properties named with "@" map to attributes of the stream open element.
    /// </summary>
    public class OlxCoIdLoginOpen
    {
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

        [JsonProperty("#text")]
        public string text { get; set; }
    }

    /// <summary>
    /// ct is the token sent as the PLAIN password; user is a nested JSON string.
    /// </summary>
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
        [JsonProperty("@resume")]
        public string resume { get; set; }
    }

    public class OlxCoIdJabberResource
    {
        [JsonProperty("@type")]
        public string type { get; set; }

        [JsonProperty("@id")]
        public string id { get; set; }

        public OlxCoIdJabberResourceResource bind { get; set; }
    }
    public class OlxCoIdJabberResourceResource
    {
        public string resource { get; set; }
    }
}
