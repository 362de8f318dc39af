/*
 * Runs the plug-in end to end against one in-process chat server on localhost. Each test registers
 * accounts in the host's static list, starts sessions, sends through the static handler table and
 * polls a queue that the host callback fills. xUnit builds a new instance per test, so the
 * constructor points the static ChatM.OnMessage at that instance's queue. The server,
 * ChatM.Accounts and ChatPlugin.lstOlx stay shared, so every test uses its own account ids.
 */
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Text;
using ChatManagerShared;
using ChatOlxCoId;
using Newtonsoft.Json;
using OlxChatServer;
using Xunit;

namespace ChatOlxCoId.Tests
{
    public class JobTests
    {
        static readonly ChatServer server = new();
        readonly ConcurrentQueue<(Account account, ReceiveFromMeMessage message, bool fromMe)> inbox = new();

        public JobTests()
        {
            ChatM.OnMessage = (account, json, fromMe) => inbox.Enqueue((account, JsonConvert.DeserializeObject<ReceiveFromMeMessage>(json)!, fromMe));
        }

        /// <summary>
        /// Replaces any registered account with the same id, then starts a session with JSON
        /// holding the account, the token ct and the user, which is first serialized to a JSON
        /// string of its own. It waits for a bound connection, except when ct is empty, because
        /// that sign-in is expected to fail. A second Start for an id that is already online
        /// returns at once.
        /// </summary>
        static ChatPlugin Start(long id, string ct = "token", string? bot = null)
        {
            Account account = new() { Id = id, Name = "Akun" + id, Bot = bot };
            ChatM.Accounts.RemoveAll(a => a.Id == id);
            ChatM.Accounts.Add(account);
            ChatPlugin plugin = new(account);
            string user = JsonConvert.SerializeObject(new OlxCoIdUser { id = id.ToString(), name = account.Name });
            plugin.Start(JsonConvert.SerializeObject(new { account, ct, user }));
            Until(() => ct == "" || server.Online(id + "@olx.co.id") > 0);
            return plugin;
        }

        /// <summary>
        /// Polls up to 100 times at 50 ms and then checks once more, so it returns false after
        /// about five seconds. A false assertion on it shows that something never happened, and
        /// each one costs that wait.
        /// </summary>
        static bool Until(Func<bool> done)
        {
            for (int i = 0; i < 100 && !done(); i++) Thread.Sleep(50);
            return done();
        }

        static Task Send(long from, long to, string media, string tipe = "text", string caption = "")
        {
            // The sender's id is both the handler key and the account argument; campaignId and
            // campaignResultId are fixed at 1.
            return ChatPlugin.lstOlx[from.ToString()].SendMessage(from.ToString(), to + "@olx.co.id", media, caption, tipe, 1, 1);
        }

        List<ReceiveFromMeMessage> Got(long id, bool fromMe = false)
        {
            return inbox.Where(m => m.account.Id == id && m.fromMe == fromMe).Select(m => m.message).ToList();
        }

        [Fact]
        public void StartSignsInAndAnEmptyTokenIsRefused()
        {
            Start(20);
            Assert.True(server.Online("20@olx.co.id") > 0);
            Assert.True(ChatPlugin.lstOlx.ContainsKey("20"));
            Start(21, ct: "");
            Assert.False(Until(() => server.Online("21@olx.co.id") > 0));
        }

        [Fact]
        public async Task ReceiveHandsTheMessageToTheHost()
        {
            Start(30);
            Start(31);
            await Send(31, 30, "Halo");
            Assert.True(Until(() => Got(30).Count == 1));
            Assert.StartsWith("31@olx.co.id/", Got(30)[0].from);
            Assert.Equal("30@olx.co.id", Got(30)[0].to);
            Assert.Equal("Halo", Got(30)[0].body);
        }

        [Fact]
        public async Task ReceiveFromMeIsMarkedAndNotAnswered()
        {
            Start(40, bot: "Bot");
            // The second start for id 40 returns as soon as the first connection is seen, so the
            // next line waits for both.
            Start(40, bot: "Bot");
            Assert.True(Until(() => server.Online("40@olx.co.id") == 2));
            Start(41);
            // The server forwards a carbon of this message to 40's other connection, which should
            // reach the host marked as its own, with no bot reply after it.
            await Send(40, 41, "Dari saya");
            Assert.True(Until(() => Got(40, fromMe: true).Count == 1));
            Assert.Equal("Dari saya", Got(40, fromMe: true)[0].body);
            Assert.False(Until(() => inbox.Any(m => m.message.body == "Bot")));
        }

        [Fact]
        public async Task BotAnswersTheSenderWithItsExtras()
        {
            Start(50, bot: "Terima kasih");
            Start(51);
            ClientWebSocket buyer = new();
            buyer.Options.AddSubProtocol("xmpp");
            await buyer.ConnectAsync(new Uri("ws://localhost:5280/ws"), default);
            // The server splits this PLAIN payload on NUL into an empty authorization id, user 51
            // and password token.
            string auth = Convert.ToBase64String(Encoding.UTF8.GetBytes("\051\0token"));
            // Replies are not read; the server handles one connection's frames in order. The bot
            // answers 51's bare JID, so the plug-in's own session for 51 hands the answer to the
            // host.
            foreach (string stanza in new[] { "<open/>", $"<auth mechanism=\"PLAIN\">{auth}</auth>", "<iq type=\"set\" id=\"bind\"><bind><resource>app</resource></bind></iq>",
                "<message to=\"50@olx.co.id\" type=\"chat\"><body>Masih ada?</body><extras itemId=\"77\" actionId=\"9\"/></message>" })
            {
                await buyer.SendAsync(Encoding.UTF8.GetBytes(stanza), WebSocketMessageType.Text, true, default);
            }
            Assert.True(Until(() => Got(51).Count == 1));
            Assert.Equal("Terima kasih", Got(51)[0].body);
            Assert.Equal("77", Got(51)[0].extras.itemId);
            Assert.Equal("9", Got(51)[0].extras.actionId);
        }

        [Fact]
        public async Task UpdateBotChangesAndTurnsOffTheAnswer()
        {
            ChatPlugin plugin = Start(60, bot: "Lama");
            Start(61);
            // UpdateBot gets only the id, so the new text has to come from the changed entry in
            // ChatM.Accounts.
            ChatM.Accounts.Single(a => a.Id == 60).Bot = "Baru";
            plugin.UpdateBot("{\"Id\":60}");
            await Send(61, 60, "Satu");
            Assert.True(Until(() => Got(61).Count == 1));
            Assert.Equal("Baru", Got(61)[0].body);
            ChatM.Accounts.Single(a => a.Id == 60).Bot = "";
            plugin.UpdateBot("{\"Id\":60}");
            await Send(61, 60, "Dua");
            // With the bot text empty, 60 still receives the second message, but 61 gets no second
            // answer.
            Assert.True(Until(() => Got(60).Count == 2));
            Assert.False(Until(() => Got(61).Count > 1));
        }

        [Fact]
        public async Task CampaignTextIsDeliveredAndOtherTipesOrBadIdsAreNot()
        {
            Start(70);
            Start(71);
            await Send(70, 71, "Promo");
            await Send(70, 71, "Promo");
            await Send(70, 71, "Video", tipe: "video");
            // A non-numeric account id is expected to throw FormatException; the counts below show
            // that nothing from it or from the video arrives.
            await Assert.ThrowsAsync<FormatException>(() => ChatPlugin.lstOlx["70"].SendMessage("tujuh", "71@olx.co.id", "Salah", "", "text", 1, 1));
            Assert.True(Until(() => Got(71).Count == 2));
            Assert.False(Until(() => Got(71).Count > 2));
            Assert.All(Got(71), m => Assert.Equal("Promo", m.body));
            Assert.NotEqual(Got(71)[0].id, Got(71)[1].id);
        }

        [Fact]
        public async Task CampaignImageIsUploadedAndSent()
        {
            Start(80);
            Start(81);
            string file = Path.GetTempFileName();
            File.WriteAllBytes(file, new byte[] { 1, 2, 3 });
            await Send(80, 81, file, tipe: "image", caption: "Foto");
            Assert.True(Until(() => Got(81).Count == 1));
            ReceiveFromMeMessage m = Got(81)[0];
            Assert.Equal("Foto", m.body);
            Assert.NotNull(m.image.thumb);
            // The server serves the upload by its list index in the last path segment, so the
            // thumb URL, which differs only by its query, gives the same bytes.
            Assert.Equal(new byte[] { 1, 2, 3 }, await new HttpClient().GetByteArrayAsync(m.image.url));
        }

        [Fact]
        public async Task StopSignsOutOnlyARegisteredAccount()
        {
            ChatPlugin plugin = Start(90);
            Start(91);
            plugin.Stop("{\"Id\":90}");
            Assert.True(Until(() => server.Online("90@olx.co.id") == 0));
            await Send(91, 90, "Halo");
            Assert.False(Until(() => Got(90).Count > 0));
            ChatPlugin other = Start(92);
            // Removing 92 from the host's list before Stop checks that an account the host does
            // not know stays signed in.
            ChatM.Accounts.RemoveAll(a => a.Id == 92);
            other.Stop("{\"Id\":92}");
            Assert.False(Until(() => server.Online("92@olx.co.id") == 0));
            Start(90);
            // Stop through the first plugin object also ends the session that a later object
            // started for the same id.
            plugin.Stop("{\"Id\":90}");
            Assert.True(Until(() => server.Online("90@olx.co.id") == 0));
        }

        [Fact]
        public void DeleteSignsOutAndForgetsTheHandler()
        {
            ChatPlugin plugin = Start(100);
            OlxCoId first = ChatPlugin.lstOlx["100"];
            plugin.Delete("{\"Id\":100}");
            Assert.True(Until(() => server.Online("100@olx.co.id") == 0));
            Assert.False(ChatPlugin.lstOlx.ContainsKey("100"));
            // Stop and UpdateBot for a deleted id must not throw, because an exception would fail
            // the test.
            plugin.Stop("{\"Id\":100}");
            plugin.UpdateBot("{\"Id\":100}");
            Start(100);
            Assert.NotSame(first, ChatPlugin.lstOlx["100"]);
            Assert.True(server.Online("100@olx.co.id") > 0);
        }
    }
}
