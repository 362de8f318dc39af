// Stand-in for the host program's contract assembly (ChatManagerShared): only what the plug-in calls.
using System;
using System.Collections.Generic;

namespace ChatManagerShared
{
    public interface IPlugin
    {
        string Name();
        void Start(string olxSession);
        void Stop(string akun);
        void Delete(string akun);
        void UpdateBot(string akun);
    }

    public class Account
    {
        public long Id { get; set; }
        public string Name { get; set; } = "";
        /// <summary>
        /// The bot's reply text; empty or null turns the bot off.
        /// </summary>
        public string? Bot { get; set; }
    }

    public class ChatSessions
    {
        public Account account { get; set; } = new();
    }

    public static class ChatM
    {
        /// <summary>
        /// The host's registered accounts.
        /// </summary>
        public static List<Account> Accounts = new();
        /// <summary>
        /// The host's inbox: the receiving account, the message as JSON, and whether it is a copy
        /// of the account's own message.
        /// </summary>
        public static Action<Account, string, bool>? OnMessage;
    }
}
