/*
 * Signals one server through a lazily created singleton and maps each outcome to one of four
 * codes; the token is read from Config on every call.
 */
using System;
using System.Net.Http;

namespace NordazaLib
{
    public class NxTalkie
    {
        public const int OK = 0, CONN_ERR = 1, LOGIN_ERR = 2, STATIC_ERR = 3;

        private static NxTalkie instance;
        private HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };

        public static NxTalkie GetInstance()
        {
            return instance ??= new NxTalkie();
        }

        // One GET with the signal and token; the answer is OK, LOGIN (no such token) or STATIC.
        public int Signal(string server, string signal)
        {
            try
            {
                string url = "http://" + server + "/?signal=" + signal + "&token=" + Uri.EscapeDataString(Config.GetInstance().GetToken());
                string answer = client.GetStringAsync(url).Result.Trim();
                // Any other answer, including an empty one, counts as OK.
                return answer == "LOGIN" ? LOGIN_ERR : answer == "STATIC" ? STATIC_ERR : OK;
            }
            catch (Exception)
            {
                // Timeouts past 5 seconds, refused connections and non-success statuses all throw
                // and land here.
                return CONN_ERR;
            }
        }
    }
}
