/*
 * Talks to the matching server's account scripts for one shared Account instance. Each request
 * builds a plaintext from Core: a random base64 nonce, the base64 serial hash and a
 * length-prefixed nick. It encrypts that with Core's RSA public key and posts the base64 result
 * with Basic credentials. authAccount and getAccountInfo run the post on a worker thread, wait at
 * most 4 seconds, and then record the outcome in Core's server state. getAccountInfo also copies
 * type, rate and game counts from the reply into this object's properties.
 */
using System;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Security.Cryptography;

namespace NetMatchingClient
{
    public class Account
    {
        private const string baseUrl = "http://matching-server.example/netmatching/boushuen/scripts/";
        /// <summary>
        /// 245 bytes is the PKCS#1 v1.5 plaintext limit for a 2048-bit RSA key (256 - 11).
        /// authAccount caps the extra info at 240 bytes, so with its three-digit prefix it fits one
        /// block (240 + 3 = 243).
        /// </summary>
        private const int MAX_DATA_LENGTH = 245;

        private Core core = Core.Instance;

        public static readonly Account instance;
        static Account()
        {
            instance = new Account();
        }

        private Account()
        {
            username = "anonymous";
            password = string.Empty;
            rate = 1000.0;
            type = 0;
            numOfGame = 0;
            numOfAutoGame = 0;
            // A null default proxy makes WebClient requests go out directly, without the system
            // proxy.
            System.Net.WebRequest.DefaultWebProxy = null;
        }
        public static Account Instance
        {
            get
            {
                return instance;
            }
        }

        private static Encoding utf8Encoding = Encoding.UTF8;
        /// <summary>
        /// Sent as Basic credentials on every request; no code in this class changes it, so it
        /// stays "anonymous" with an empty password.
        /// </summary>
        private string username { get; set; }
        private string password { get; set; }
        public double rate { get; set; }
        public int type { get; set; }
        public int numOfAutoGame { get; set; }
        public int numOfGame { get; set; }

        /// <summary>
        /// Prefixes the UTF-8 byte count, not the character count, as two digits, after cutting to
        /// bytes bytes when bytes is positive: "abc" gives "03abc", and a single three-byte
        /// character gives "03" plus that character.
        /// </summary>
        private string packString_D2(string str, int bytes = -1)
        {
            byte[] utf8Bytes = utf8Encoding.GetBytes(str);
            int len = (bytes > 0 && utf8Bytes.Length > bytes ? bytes : utf8Bytes.Length);

            return len.ToString("D2") + utf8Encoding.GetString(utf8Bytes, 0, len);
        }
        /// <summary>
        /// Same layout with a three-digit prefix; authAccount uses it for info capped at 240 bytes.
        /// </summary>
        private string packString_D3(string str, int bytes = -1)
        {
            byte[] utf8Bytes = utf8Encoding.GetBytes(str);
            int len = (bytes > 0 && utf8Bytes.Length > bytes ? bytes : utf8Bytes.Length);

            return len.ToString("D3") + utf8Encoding.GetString(utf8Bytes, 0, len);
        }

        #region account
        /// <summary>
        /// Stores the nick in Core before building the payload, because the payload reads it back
        /// through getNick. Returns the server's reply, an error line when the serial is not 19
        /// characters long, or an empty string when the post fails.
        /// </summary>
        public string setNick(string str)
        {
            string url = baseUrl + "regist_account.php";

            // Only the length of the XXXX-XXXX-XXXX-XXXX form is checked here, not its characters.
            if (core.getSerial().Length != 19)
            {// シリアルが無効な場合.
                return ("ERROR: invalid serial.\n");
            }

            core.setNick(str);

            string rand_b64 = core.GetRand_b64(32);//256/8 bit.

            // The plaintext is 44 base64 characters of nonce, 44 of SHA-256 hash and at most 34
            // bytes of prefixed nick, so at most 122 bytes, within the 245-byte limit.
            string pstr = rand_b64;
            pstr += core.getHash_b64();
            pstr += this.packString_D2(core.getNick(), 32);
            
            // Crypto.
            byte[] raw = null;
            string crypt_b64 = string.Empty;
            // If encryption throws, crypt_b64 stays empty and an empty body is still posted.
            try
            {
                raw = System.Text.Encoding.UTF8.GetBytes(pstr);
                crypt_b64 = core.RsaEncrypt_b64(raw);
            }
            catch
            {
            }

            // Post data.
            System.Net.WebClient wc = new System.Net.WebClient();
            string resTxt = string.Empty;
            try
            {
                System.Net.CredentialCache credCache = new System.Net.CredentialCache();
                credCache.Add(new Uri(url), "Basic", new System.Net.NetworkCredential(username, password));
                wc.Credentials = credCache;

                wc.Headers.Add("user-agent", "BoushuenMyUseragent/registAccount");
                byte[] resData = wc.UploadData(url, System.Text.Encoding.UTF8.GetBytes(crypt_b64));
                resTxt = System.Text.Encoding.UTF8.GetString(resData);
            }
            catch
            {
            }
            finally
            {
                wc.Dispose();
            }
            return resTxt;
        }
        /// <summary>
        /// Returns false when there is no serial or when the reply lacks "success"/"Success". It
        /// also returns true on a timeout, a network error or an encryption error, so callers must
        /// read Core.state or IsConnectSuccessed to tell real success apart.
        /// </summary>
        public bool authAccount(string append_info = null)
        {
            bool flag = false;
            string url = baseUrl + "auth_account.php";

            // Starts from NotAuthed, so an old Authed state does not survive an attempt that stops
            // early.
            Core.Instance.ChangeToNotAuthedState();
            
            // Web Client.
            System.Net.WebClient wc = new System.Net.WebClient();

            // Check serial.
            if (!core.hasSerial())
            {// シリアルが不正.
                Core.Instance.ChangeToAuthFailedState();
                return (false);
            }
            
            // Rand.
            string rand_b64 = core.GetRand_b64(32);

            string pstr = rand_b64;
            pstr += core.getHash_b64();
            pstr += this.packString_D2(core.getNick(), 32);
            
            // Crypto.
            string crypt = string.Empty;
            try
            {
                byte[] raw = System.Text.Encoding.UTF8.GetBytes(pstr);
                crypt = core.RsaEncrypt_b64(raw);

                // append info.
                if (append_info != null)
                {
                    byte[] raw_append_info = System.Text.Encoding.UTF8.GetBytes(packString_D3(append_info, MAX_DATA_LENGTH - 5));
                    crypt = crypt + "|" + core.RsaEncrypt_b64(raw_append_info);
                }
            }
            catch
            {
                // On an encryption failure nothing is sent and the state stays NotAuthed.
                return (true);
            }

            // Post data.
            string resTxt = string.Empty;
            try
            {
                bool timeout = false;

                // start request thread.
                Action requestAction = () =>
                {
                    try
                    {
                        System.Net.CredentialCache credCache = new System.Net.CredentialCache();
                        credCache.Add(new Uri(url), "Basic", new System.Net.NetworkCredential(username, password));
                        wc.Credentials = credCache;

                        wc.Headers.Add("user-agent", "BoushuenMyUseragent/authAccount");

                        byte[] resData = wc.UploadData(url, System.Text.Encoding.UTF8.GetBytes(crypt));
                        resTxt = System.Text.Encoding.UTF8.GetString(resData);
                        flag = Regex.Match(resTxt, "(S|s)uccess").Success;
                    }
                    catch
                    {
                        timeout = true;
                    }
                };
                Thread thread = new Thread(new ThreadStart(requestAction));
                thread.Start();

                // wait until ok or 4s.
                DateTime before = DateTime.Now;
                // Polls about once a millisecond. The loop ends when the worker finishes, when
                // 4000 ms pass, or when the worker reports an error; in the last two cases the
                // worker is aborted.
                while (thread.IsAlive ||
                       timeout == true)
                {
                    Thread.Sleep(1);

                    DateTime after = DateTime.Now;
                    TimeSpan ts = after.Subtract( before );
                    
                    if (ts.TotalMilliseconds > 4000 ||
                        timeout == true)
                    {
                        timeout = true;
                        thread.Abort();
                        break;
                    }
                }

                // The state is set from flag first. A timeout then throws, so the catch below
                // replaces it with ConnectFailed and reports true.
                if (flag)
                {
                    Core.Instance.ChangeToAuthedState();
                }
                else
                {
                    Core.Instance.ChangeToAuthFailedState();
                }
                if (timeout)
                {
                    throw new Exception("Timeout");
                }
            }
            catch
            {
                Core.Instance.ChangeToConnectFailureState();
                flag = true;
            }
            finally
            {
                wc.Dispose();
            }
            return flag;
        }
        public string getAccountInfo()
        {
            string url = baseUrl + "get_account_info.php";

            if (!core.hasSerial())
            {// シリアルが不正.
                Core.Instance.ChangeToAuthFailedState();
                return ("ERROR: invalid serial.\n");
            }
            
            string rand_b64 = core.GetRand_b64(32);

            // Here the nick comes before the hash, the reverse of setNick and authAccount, so the
            // layouts are not interchangeable.
            string pstr = rand_b64;
            pstr += this.packString_D2(core.getNick(), 32);
            pstr += core.getHash_b64();
            
            // Crypto.
            string crypt = string.Empty;
            try
            {
                byte[] raw = System.Text.Encoding.UTF8.GetBytes(pstr);
                crypt = core.RsaEncrypt_b64(raw);
            }
            catch
            {
            }

            // Post data.
            System.Net.WebClient wc = new System.Net.WebClient();
            string resTxt = string.Empty;
            // Starts true, so a timed-out request first sets Authed, and the catch below then
            // replaces it with ConnectFailed.
            bool isAuthed = true;
            try
            {
                bool timeout = false;

                // start request thread.
                Action requestAction = () =>
                {
                    try
                    {
                        System.Net.CredentialCache credCache = new System.Net.CredentialCache();
                        credCache.Add(new Uri(url), "Basic", new System.Net.NetworkCredential(username, password));
                        wc.Credentials = credCache;

                        wc.Headers.Add("user-agent", "BoushuenMyUseragent/getAccountInfo");

                        byte[] resData = wc.UploadData(url, System.Text.Encoding.UTF8.GetBytes(crypt));
                        resTxt = System.Text.Encoding.UTF8.GetString(resData);

                        string[] itemStrArray = resTxt.Split('\n');
                        if (itemStrArray.Length < 1)
                        {
                            isAuthed = false;
                        }
                        else
                        {
                            isAuthed = true;

                            // A field is taken only when its line is all digits (digits and dots
                            // for rate) and another element follows it; otherwise the field keeps
                            // its old value. "2\n1520.5\n10\n3\n" splits into five elements and
                            // sets all four fields. Without the final newline there are four
                            // elements, and numOfAutoGame is not set.
                            if (itemStrArray.Length > 1 && Regex.Match(itemStrArray[0], "^[0-9]+$").Success)
                            {
                                type = int.Parse(Regex.Replace(itemStrArray[0], "[0-9]+", "$&"));
                            }
                            if (itemStrArray.Length > 2 && Regex.Match(itemStrArray[1], "^[0-9\\.]+$").Success)
                            {
                                rate = double.Parse(Regex.Replace(itemStrArray[1], "[0-9\\.]+", "$&"));
                            }
                            if (itemStrArray.Length > 3 && Regex.Match(itemStrArray[2], "^[0-9]+$").Success)
                            {
                                numOfGame = int.Parse(Regex.Replace(itemStrArray[2], "[0-9]+", "$&"));
                            }
                            if (itemStrArray.Length > 4 && Regex.Match(itemStrArray[3], "^[0-9]+$").Success)
                            {
                                numOfAutoGame = int.Parse(Regex.Replace(itemStrArray[3], "[0-9]+", "$&"));
                            }
                        }
                    }
                    catch (Exception exp)
                    {
                        // A parse or network exception sets timeout, so the wait loop handles it
                        // like a timeout.
                        resTxt += (exp.Message + ";\n" +
                                   exp.Source + ";\n" +
                                   exp.StackTrace + ";\n" +
                                   exp.TargetSite + ";\n" +
                                   exp.ToString());
                        timeout = true;
                    }
                };
                Thread thread = new Thread(new ThreadStart(requestAction));
                thread.Start();

                // wait until ok or 4s.
                DateTime before = DateTime.Now;
                while (thread.IsAlive ||
                       timeout == true)
                {
                    Thread.Sleep(1);

                    DateTime after = DateTime.Now;
                    TimeSpan ts = after.Subtract(before);

                    if (ts.TotalMilliseconds > 4000 ||
                        timeout == true)
                    {
                        timeout = true;
                        // This is also reached when the worker failed, so any text the worker
                        // appended is replaced here. The catch below then appends the details of
                        // the Timeout exception.
                        resTxt = ("ERROR : TimeOut\n");
                        thread.Abort();
                        break;
                    }
                }

                if (isAuthed)
                {
                    Core.Instance.ChangeToAuthedState();
                }
                else
                {
                    Core.Instance.ChangeToAuthFailedState();
                }
                if (timeout)
                {
                    throw new Exception("Timeout");
                }
            }
            catch (Exception exp)
            {
                Core.Instance.ChangeToConnectFailureState();
                resTxt += (exp.Message + ";\n" +
                           exp.Source + ";\n" +
                           exp.StackTrace + ";\n" +
                           exp.TargetSite + ";\n" +
                           exp.ToString());
            }
            finally
            {
                wc.Dispose();
            }
            return resTxt;
        }
        #endregion account
    }
}
