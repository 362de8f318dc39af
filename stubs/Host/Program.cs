// Stand-in for the host chat-manager program: it does the host's part and nothing more. It reads
// "COMMAND JSON" lines (start, stop, delete, updatebot, send), registers accounts, calls the plug-in
// and prints what ChatM.OnMessage gets.
using ChatManagerShared;
using ChatOlxCoId;
using Newtonsoft.Json;

namespace Host
{
    public static class Program
    {
        public static async Task Main()
        {
            ChatM.OnMessage = (account, json, fromMe) => Console.WriteLine($"{account.Name} {(fromMe ? "sent" : "got")}: {json}");
            string? line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] command = line.Split(' ', 2);
                string json = command.Length > 1 ? command[1] : "{}";
                try
                {
                    if (command[0] == "start")
                    {
                        Account account = JsonConvert.DeserializeObject<ChatSessions>(json)!.account;
                        ChatM.Accounts.RemoveAll(a => a.Id == account.Id);
                        ChatM.Accounts.Add(account);
                        ChatPlugin plugin = new(account);
                        Console.WriteLine(plugin.Name());
                        plugin.Start(json);
                    }
                    else if (command[0] == "send")
                    {
                        dynamic s = JsonConvert.DeserializeObject(json)!;
                        await ChatPlugin.lstOlx[(string)s.accountId].SendMessage((string)s.accountId, (string)s.to, (string)s.media, (string)s.caption, (string)s.tipe, (long)s.campaignId, (long)s.campaignResultId);
                    }
                    else
                    {
                        Account account = JsonConvert.DeserializeObject<Account>(json)!;
                        ChatPlugin plugin = new(account);
                        if (command[0] == "updatebot")
                        {
                            ChatM.Accounts.Where(a => a.Id == account.Id).ToList().ForEach(a => a.Bot = account.Bot);
                            plugin.UpdateBot(json);
                        }
                        else if (command[0] == "stop") plugin.Stop(json);
                        else if (command[0] == "delete") plugin.Delete(json);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            }
        }
    }
}
