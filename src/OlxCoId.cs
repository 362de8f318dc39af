/*
 * Routes an outgoing campaign message to the text or image sender based on tipe, and tags each
 * send with a fresh GUID track id.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace ChatOlxCoId;

public partial class OlxCoId
{
    public async Task SendMessage(string accountId, string to, dynamic media, string caption, string tipe, long campaignId, long campaignResultId)
    {
        string trackId = Guid.NewGuid().ToString();
        // Any tipe other than "text" or "image" sends nothing and completes without error; a
        // non-numeric accountId makes Convert.ToInt64 throw.
        if (tipe == "text")
        {
            await SendMessageText(to, media, campaignId, campaignResultId, Convert.ToInt64(accountId), trackId);
        }
        else if (tipe == "image")
        {
            await SendMessageImage(new HttpResponseMessage(), new HttpClientHandler(), to, media, caption, campaignId, campaignResultId, Convert.ToInt64(accountId), trackId);
        }
    }
}
