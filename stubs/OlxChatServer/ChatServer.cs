// Stand-in for the marketplace's chat service: XMPP over WebSocket (sign-in, bind, stream management,
// message routing with carbons) and image upload, on localhost. Sign-in only checks that user and token
// are not empty.
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Xml.Linq;

namespace OlxChatServer
{
    public class ChatServer
    {
        class Connection
        {
            public WebSocket Socket = null!;
            public string? Jid, FullJid;
            public int Handled;
        }

        readonly HttpListener listener = new();
        readonly List<Connection> online = new();
        readonly List<byte[]> images = new();
        readonly string url;

        public ChatServer(string url = "http://localhost:5280/")
        {
            this.url = url;
            listener.Prefixes.Add(url);
            listener.Start();
            _ = Listen();
        }

        public static void Main(string[] args)
        {
            new ChatServer(args.Length > 0 ? args[0] : "http://localhost:5280/");
            Console.WriteLine("chat service stand-in listening");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// How many connections are bound under the bare JID.
        /// </summary>
        public int Online(string jid)
        {
            lock (online) return online.Count(c => c.Jid == jid);
        }

        async Task Listen()
        {
            while (true)
            {
                HttpListenerContext ctx = await listener.GetContextAsync();
                _ = ctx.Request.IsWebSocketRequest ? Serve(ctx) : Http(ctx);
            }
        }

        async Task Http(HttpListenerContext ctx)
        {
            byte[] answer;
            if (ctx.Request.HttpMethod == "POST")
            {
                MemoryStream body = new();
                await ctx.Request.InputStream.CopyToAsync(body);
                int n;
                lock (images) { images.Add(body.ToArray()); n = images.Count - 1; }
                answer = Encoding.UTF8.GetBytes($"{{\"url\":\"{url}images/{n}\",\"thumb\":\"{url}images/{n}?thumb\"}}");
            }
            else
            {
                lock (images) answer = images[int.Parse(ctx.Request.Url!.Segments.Last())];
            }
            await ctx.Response.OutputStream.WriteAsync(answer);
            ctx.Response.Close();
        }

        async Task Serve(HttpListenerContext ctx)
        {
            Connection c = new() { Socket = (await ctx.AcceptWebSocketAsync("xmpp")).WebSocket };
            byte[] buffer = new byte[65536];
            try
            {
                while (c.Socket.State == WebSocketState.Open)
                {
                    MemoryStream frame = new();
                    WebSocketReceiveResult r;
                    do
                    {
                        r = await c.Socket.ReceiveAsync(buffer, default);
                        frame.Write(buffer, 0, r.Count);
                    } while (!r.EndOfMessage);
                    if (r.MessageType == WebSocketMessageType.Close)
                    {
                        await c.Socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", default);
                        break;
                    }
                    Handle(c, XElement.Parse(Encoding.UTF8.GetString(frame.ToArray())));
                }
            }
            catch (WebSocketException) { }
            lock (online) online.Remove(c);
        }

        void Handle(Connection c, XElement x)
        {
            // Every element received is counted, including open, auth and the stream management
            // requests themselves. XEP-0198 counts only handled stanzas (message, presence, iq),
            // so the h reported for r runs higher than a standard server's.
            c.Handled++;
            switch (x.Name.LocalName)
            {
                case "open":
                    Send(c, "<open xmlns=\"urn:ietf:params:xml:ns:xmpp-framing\" from=\"olx.co.id\" version=\"1.0\"/>");
                    Send(c, "<stream:features xmlns:stream=\"http://etherx.jabber.org/streams\">" + (c.Jid == null
                        ? "<mechanisms xmlns=\"urn:ietf:params:xml:ns:xmpp-sasl\"><mechanism>PLAIN</mechanism></mechanisms>"
                        : "<bind xmlns=\"urn:ietf:params:xml:ns:xmpp-bind\"/><sm xmlns=\"urn:xmpp:sm:3\"/>") + "</stream:features>");
                    break;
                case "auth":
                    string[] plain = Encoding.UTF8.GetString(Convert.FromBase64String(x.Value)).Split('\0');
                    bool ok = plain.Length == 3 && plain[1] != "" && plain[2] != "";
                    if (ok) c.Jid = plain[1] + "@olx.co.id";
                    Send(c, ok ? "<success xmlns=\"urn:ietf:params:xml:ns:xmpp-sasl\"/>"
                        : "<failure xmlns=\"urn:ietf:params:xml:ns:xmpp-sasl\"><not-authorized/></failure>");
                    break;
                // Any iq is taken as a resource bind and answered with a result, while an XMPP
                // server routes an iq by its child element.
                case "iq":
                    c.FullJid = c.Jid + "/" + x.Descendants().First(e => e.Name.LocalName == "resource").Value;
                    lock (online) online.Add(c);
                    Send(c, $"<iq type=\"result\" id=\"{x.Attribute("id")?.Value}\"><bind xmlns=\"urn:ietf:params:xml:ns:xmpp-bind\"><jid>{c.FullJid}</jid></bind></iq>");
                    break;
                case "enable":
                    Send(c, "<enabled xmlns=\"urn:xmpp:sm:3\" resume=\"true\"/>");
                    break;
                case "r":
                    Send(c, $"<a xmlns=\"urn:xmpp:sm:3\" h=\"{c.Handled}\"/>");
                    break;
                case "close":
                    Send(c, "<close xmlns=\"urn:ietf:params:xml:ns:xmpp-framing\"/>");
                    c.Socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "", default);
                    break;
                case "message":
                    string to = x.Attribute("to")!.Value.Split('/')[0];
                    x.SetAttributeValue("from", c.FullJid);
                    string message = x.ToString(SaveOptions.DisableFormatting);
                    List<Connection> all;
                    lock (online) all = online.ToList();
                    Console.WriteLine($"{c.FullJid} -> {to} ({all.Count(o => o.Jid == to)} online): {message}");
                    foreach (Connection o in all.Where(o => o.Jid == to))
                    {
                        Send(o, message);
                    }
                    // Carbons go to every other connection of the sender without an enable
                    // request, while XEP-0280 sends them only to clients that enabled carbons.
                    foreach (Connection o in all.Where(o => o.Jid == c.Jid && o != c))
                    {
                        Send(o, $"<message to=\"{o.FullJid}\"><sent xmlns=\"urn:xmpp:carbons:2\"><forwarded xmlns=\"urn:xmpp:forward:0\">{message}</forwarded></sent></message>");
                    }
                    break;
            }
        }

        static void Send(Connection c, string stanza)
        {
            lock (c)
            {
                try
                {
                    c.Socket.SendAsync(Encoding.UTF8.GetBytes(stanza), WebSocketMessageType.Text, true, default).Wait();
                }
                catch (AggregateException) { }
            }
        }
    }
}
