/*
 * Drives automatic matching for one shared instance through counters that advance once per call.
 * After setupAutoMatching, submitMatch waits out a delay before it submits, and keepaliveHost
 * sends a keepalive after every KEEPALIVE_INTERVAL calls. fetchHost hands out hosts one at a time
 * from the last fetched list. Once the list is used up and a delay has run out, it fetches a new
 * list from the server. reset marks the list as empty and clears the flags.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Security.Cryptography;

namespace NetMatchingClient
{
    public class AutoMatching
    {
        private const string baseUrl = "http://matching-server.example/netmatching/boushuen/scripts/";
        private const int KEEPALIVE_INTERVAL = 1800; // 30min

        private Core core = Core.Instance;

        public static readonly AutoMatching instance;
        static AutoMatching()
        {
            instance = new AutoMatching();
        }

        private AutoMatching()
        {
            username = "anonymous";
            password = "";
            hosts = new string[32];
            // At -1, try_host (0) is already past the list, so the first fetchHost call goes to
            // the server.
            hosts_num = -1;
            try_host = 0;
            fetchDelayCount = 0;
            keepaliveCount = KEEPALIVE_INTERVAL;
            isAutoMatching = false;
            isSubmitted = false;
            isHostable = false;
            onFirstFetch = true;
            hosts[0] = "";
            System.Net.WebRequest.DefaultWebProxy = null;
        }
        public static AutoMatching Instance
        {
            get
            {
                return instance;
            }
        }
        private static Encoding utf8Encoding = Encoding.UTF8;

        public string username { get; set; }
        public string password { get; set; }
        public string[] hosts { get; set; }
        public int hosts_num { get; set; }
        public int try_host { get; set; }
        public bool isAutoMatching { get; set; }
        public bool isSubmitted { get; set; }
        public bool isHostable { get; set; }
        public bool onFirstFetch { get; set; }
        private int submitDelayCount { get; set; }
        private int fetchDelayCount { get; set; }
        private int keepaliveCount { get; set; }

        /// <summary>
        /// Like Account's packer, but always capped, and it steps the cut back past UTF-8
        /// continuation bytes (top bits 10) so no character is split. Eleven three-byte characters
        /// make 33 bytes; a cut at 32 lands on a continuation byte, steps back to 30, and gives
        /// "30" plus ten characters.
        /// </summary>
        internal static string packString_D2(string str, int bytes)
        {
            byte[] utf8Bytes = utf8Encoding.GetBytes(str);
            int len = (utf8Bytes.Length > bytes ? bytes : utf8Bytes.Length);
            while (len > 0 && len < utf8Bytes.Length && (utf8Bytes[len] & 0xC0) == 0x80) len--;
            return len.ToString("D2") + utf8Encoding.GetString(utf8Bytes, 0, len);
        }
        #region AutoMatching
        public void setupAutoMatching()
        {
            isAutoMatching = true;
            isSubmitted = false;
            isHostable = false;
            onFirstFetch = true;
            // Thirty submitMatch calls pass before the first submission.
            submitDelayCount = 30;
            keepaliveCount = KEEPALIVE_INTERVAL;
        }
        public void reset()
        {
            hosts_num = -1;
            try_host = 0;
            fetchDelayCount = 0;
            keepaliveCount = KEEPALIVE_INTERVAL;

            isAutoMatching = false;
            isSubmitted = false;
            isHostable = false;
            onFirstFetch = true;
        }
        /// <summary>
        /// True when the next fetchHost call will contact the server: every fetched host has been
        /// handed out and the delay has run out.
        /// </summary>
        public bool willFetchNext()
        {
            return (try_host >= hosts_num && fetchDelayCount == 0);
        }
        /// <summary>
        /// Returns the next untried host, or an empty string when there is none this call. In that
        /// case it either counts the delay down or fetches a new list, whose hosts come out on the
        /// following calls.
        /// </summary>
        public string fetchHost()
        {
            // ホスト接続試行.
            if (try_host < hosts_num)
            {
                return hosts[try_host++];
            }

            // DelayCount.
            if (fetchDelayCount > 0)
            {
                fetchDelayCount--;
            }
            else
            {
                // fetch submitted.
                fetchSubmitted();
            }

            return "";
        }
        public void keepaliveHost()
        {
            if (keepaliveCount > 0)
            {
                keepaliveCount--;
            }
            else
            {
                keepaliveCount = KEEPALIVE_INTERVAL;

                // send keepalive ping.
                Match.Instance.keepAliveMatch();
            }
        }
        public void submitMatch()
        {
            // submitDelayCount starts at zero and reset does not restore it, so without
            // setupAutoMatching the first call submits at once. After the delay, each further call
            // submits again.
            if (submitDelayCount > 0)
            {
                submitDelayCount--;
            }
            else
            {
                isSubmitted = true;
                Match.Instance.submitMatch();
            }
        }
        public string fetchSubmitted()
        {
            int port = 0;
            // The wait port is sent only on the first fetch while hostable; otherwise 0 is sent.
            if (onFirstFetch && isHostable)
            {
                port = Match.Instance.wait_port;
            }

            string url = baseUrl + "fetch_submitted.php";

            // 33 bytes give 44 base64 characters with no padding.
            string rand_b64 = core.GetRand_b64(33/* 264/8 bit */);

            string pstr = rand_b64;
            pstr += packString_D2(core.getNick(), 32);
            pstr += core.getHash_b64();
            // D5 pads the port to five digits, enough for 65535.
            pstr += port.ToString("D5");
            pstr += packString_D2(core.version, 32);
            pstr += ((int)Match.Instance.gameType).ToString("x1"); // 1文字16進数.

            // Crypto.
            byte[] raw = null;
            string crypt_b64 = string.Empty;
            try
            {
                raw = System.Text.Encoding.UTF8.GetBytes(pstr);
                crypt_b64 = core.RsaEncrypt_b64(raw);
            }
            catch
            {
            }

            // Post data.
            System.Net.WebClient webC = new System.Net.WebClient();
            string resTxt = string.Empty;
            try
            {
                System.Net.CredentialCache credCache = new System.Net.CredentialCache();
                credCache.Add(new Uri(url), "Basic", new System.Net.NetworkCredential(username, password));
                webC.Credentials = credCache;

                webC.Headers.Add("user-agent", "BoushuenMyUseragent/fetchSubmitted");
                byte[] resData = webC.UploadData(url, System.Text.Encoding.UTF8.GetBytes(crypt_b64));
                resTxt = System.Text.Encoding.UTF8.GetString(resData);

                // At most 31 pieces, and the piece after the last newline is not counted, so
                // "a\nb\n" gives two hosts and at most 30 hosts are tried.
                hosts = resTxt.Split(new char[] { '\n' }, 31);
                hosts_num = hosts.Length - 1;
                try_host = 0;

                // After a successful fetch, 30 more fetchHost calls past the end of the list pass
                // before the next fetch. A failed fetch leaves the delay, the list and
                // onFirstFetch unchanged, so the port is sent again on the retry.
                fetchDelayCount = 30;
                if (onFirstFetch)
                {
                    onFirstFetch = false;
                }
            }
            catch
            {
                resTxt = string.Empty;
            }
            finally
            {
                webC.Dispose();
            }

            return resTxt;
        }
        #endregion AutoMatching
    }
}
