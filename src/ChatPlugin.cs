/*
 * Starts, stops, deletes and updates one chat handler per account, all held in a dictionary shared
 * by every instance. Start reads session JSON, creates a handler, stores it under the account Id
 * as text, then starts it. Stop, Delete and UpdateBot read account JSON and look the Id up in
 * ChatM.Accounts and then in the dictionary. Only when both lookups hit do they pass the
 * ChatM.Accounts entry on; otherwise they do nothing.
 */
using static ChatManagerShared.ChatM;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using ChatManagerShared;

namespace ChatOlxCoId
{
    public class ChatPlugin : IPlugin
    {
        public readonly Account Account;
        /// <summary>
        /// Holds the handler reached by the latest Stop, Delete or UpdateBot call, replaced on each
        /// call.
        /// </summary>
        public OlxCoId _OlxCoId;

        public ChatPlugin(Account account)
        {
            Account = account;
        }
        public string Name()
        {
            return Account.Name;
        }

        /// <summary>
        /// Keys are the account Id's ToString form, so an Id of 7 is stored as "7".
        /// </summary>
        public static Dictionary<string, OlxCoId> lstOlx = new Dictionary<string, OlxCoId>();
        public void Start(string olxSession)
        {
            OlxCoId olx = new();
            ChatSessions akun = JsonConvert.DeserializeObject<ChatSessions>(olxSession);
            // The handler started last for an Id is the one stored, so Stop, Delete and UpdateBot
            // reach the running one after a restart.
            lstOlx[akun.account.Id.ToString()] = olx;
            // The handler is registered before its Start runs, so it stays in the dictionary even
            // if Start throws.
            olx.Start(akun.account, olxSession);
        }

        public void Stop(string akun)
        {
            Account akunFix = JsonConvert.DeserializeObject<Account>(akun);
            if (akunFix != null)
            {
                // The matching entry from ChatM.Accounts, not the deserialized copy, is what the
                // handler receives.
                Account? accFix = ChatM.Accounts.Where(x => x.Id == akunFix.Id).FirstOrDefault();
                if (accFix != null)
                {
                    if (lstOlx.ContainsKey(akunFix.Id.ToString()))
                    {
                        _OlxCoId = lstOlx[akunFix.Id.ToString()];
                        _OlxCoId.Stop(accFix);
                    }
                }
            }
        }
        public void Delete(string akun)
        {
            Account akunFix = JsonConvert.DeserializeObject<Account>(akun);
            if (akunFix != null)
            {
                Account? accFix = ChatM.Accounts.Where(x => x.Id == akunFix.Id).FirstOrDefault();
                if (accFix != null)
                {
                    if (lstOlx.ContainsKey(akunFix.Id.ToString()))
                    {
                        _OlxCoId = lstOlx[akunFix.Id.ToString()];
                        _OlxCoId.Delete(accFix);
                    }
                }
            }
        }
        public void UpdateBot(string akun)
        {
            Account akunFix = JsonConvert.DeserializeObject<Account>(akun);
            if (akunFix != null)
            {
                Account? accFix = ChatM.Accounts.Where(x => x.Id == akunFix.Id).FirstOrDefault();
                if (accFix != null)
                {
                    if (lstOlx.ContainsKey(akunFix.Id.ToString()))
                    {
                        _OlxCoId = lstOlx[akunFix.Id.ToString()];
                        _OlxCoId.UpdateBot(accFix);
                    }
                }
            }
        }
    }
}
