/*
 * Keeps the state of one networked match in a single shared instance and reports it to a matching
 * server over HTTP. Each server call builds a fixed-width text record, encrypts it through Core,
 * posts it with Basic credentials, and returns the server's reply text. submitMatch and startMatch
 * can update match_id from a purely numeric reply, and removeMatch, keepAliveMatch and reportMatch
 * send that id back. Player uids and scores are parallel lists filled by addPlayer and setScore
 * and consumed by reportMatch.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace NetMatchingClient
{
    public class Match
    {

        #region const
        /// <summary>
        /// Every endpoint URL is built by appending a script name to this prefix.
        /// </summary>
        const string baseUrl = "http://matchserver.example/netmatching/boushuen/scripts/";
        #endregion

        #region members
        /// <summary>
        /// Created in the static constructor, so it exists before any caller can read Instance.
        /// </summary>
        public static readonly Match instance;
        /// <summary>
        /// Captured once when the singleton is built and used for the connection check, random
        /// data, hashes and RSA encryption in every request.
        /// </summary>
        private Core core = Core.Instance;
        /// <summary>
        /// Kept the same length as scores by addPlayer, so an index refers to the same player in
        /// both lists; an empty string marks a slot with no player.
        /// </summary>
        List<string> playerUids = new List<string>(8);
        List<int> scores = new List<int>(8);

        static Encoding utf8Encoding;
        #endregion

        #region properties
        /// <summary>
        /// Zero until a request that parses an id from the reply sets it; later requests send it as
        /// eight hex digits.
        /// </summary>
        public int match_id { get; set; }
        /// <summary>
        /// Sent as five zero-padded decimal digits, so the default 37564 goes out as "37564" and 80
        /// would go out as "00080".
        /// </summary>
        public int wait_port { get; set; }
        public int winner_team { get; set; }
        public string username { get; set; }
        public string password { get; set; }
        public string civName { get; set; }
        public int team_id { get; set; }
        public int playerNum { get; set; }
        public int mapType { get; set; }
        public int mapSize { get; set; }
        public int cpuLevel { get; set; }
        public int gameSpeed { get; set; }
        public int rule { get; set; }
        public int timeLimit { get; set; }
        public bool useCheat { get; set; }
        public GameType gameType { get; set; }
        #endregion

        #region enum
        /// <summary>
        /// The highest value, 15, still fits the single hex digit submitMatch sends, giving "f";
        /// AUTOMATCH_2V2 sends "3".
        /// </summary>
        public enum GameType {
            IP_CONNECT = 0
            ,AUTOMATCH_TEAM
            ,AUTOMATCH_1V1
            ,AUTOMATCH_2V2
            ,AUTOMATCH_3V3
            ,AUTOMATCH_4V4
            ,OnlineLounge
            , AUTOMATCH_TEST = 15
        }
        #endregion

        #region singleton
        Match()
        {
            match_id = 0;
            wait_port = 37564;

            username = "anonymous";
            password = string.Empty;

            playerNum = 2;
            mapType = 0;
            mapSize = 0;
            gameSpeed = 0;
            rule = 0;
            timeLimit = 0;
            useCheat = false;

            gameType = GameType.IP_CONNECT;
            // Assigning null here clears the default proxy for the whole process, not only for
            // this class's requests.
            WebRequest.DefaultWebProxy = null;
        }
        /// <summary>
        /// Runs once per AppDomain; the instance constructor does not read utf8Encoding, so
        /// creating instance before setting it is fine.
        /// </summary>
        static Match()
        {
            instance = new Match();
            utf8Encoding = Encoding.UTF8;
        }
        public static Match Instance
        {
            get { return instance; }
        }
        #endregion

        #region methods
        /// <summary>
        /// Puts the game settings back to their constructor values. It leaves wait_port,
        /// credentials, civName, team_id, winner_team, cpuLevel and both player lists as they are.
        /// </summary>
        public void reset()
        {
            match_id = 0;
            playerNum = 2;
            mapType = 0;
            mapSize = 0;
            gameSpeed = 0;
            rule = 0;
            timeLimit = 0;
            useCheat = false;

            gameType = GameType.IP_CONNECT;
        }

        /// <summary>
        /// Counts only non-empty slots. After addPlayer(3, "x") on empty lists the slots are "",
        /// "", "", "x", so this returns 1.
        /// </summary>
        public int getPlayerUidCount()
        {
            int n = 0;
            for (int i = 0; i < playerUids.Count; i++ ) 
            {
                if (playerUids[i].Length > 0)
                {
                    n++;
                }
            }
            return n;
        }

        /// <summary>
        /// Returns the connection error text, the server reply, or an empty string when the upload
        /// throws.
        /// </summary>
        public string submitMatch()
        {
            if (!core.IsConnectSuccessed())
                return "ERROR: connect failed.\n";

            // The record fields are concatenated without separators, so each field has a fixed
            // width or a two-digit length prefix, and the server reads them by position.
            string message = core.GetRand_b64(33);
            message += AutoMatching.packString_D2(core.getNick(), 32);
            message += core.getHash_b64();
            message += wait_port.ToString("D5");
            message += AutoMatching.packString_D2(core.version, 32);
            Int64 stime = Core.GetUinxTime(DateTime.UtcNow);
            // A current Unix time of 0x5F000000 is written as "000000005f000000", always sixteen
            // lowercase hex digits.
            message += stime.ToString("x16");
            int intGameType = (int)gameType;
            message += intGameType.ToString("x1");

            string encodedStr = string.Empty;
            try
            {
                Byte[] bmes = System.Text.Encoding.UTF8.GetBytes(message);
                // If encryption throws, encodedStr stays empty and that empty body is still
                // posted.
                encodedStr = core.RsaEncrypt_b64(bmes);
            }
            catch { }

            // submit 
            WebClient webClient = new WebClient();
            string ret = string.Empty;

            string submitUri = baseUrl + "submit_match.php";
            try
            {
                CredentialCache myCred = new CredentialCache();
                // The credential is registered only for this exact URI and the Basic scheme.
                myCred.Add(new Uri(submitUri), "Basic", new NetworkCredential(username, password));
                webClient.Credentials = myCred;
                webClient.Headers.Add("user-agent", "BoushuenMyUseragent/submitMatch");

                byte[] Data = webClient.UploadData(submitUri, System.Text.Encoding.UTF8.GetBytes(encodedStr));
                ret = System.Text.Encoding.UTF8.GetString(Data);

                // The reply is parsed as the new match_id only if it is all digits; "42" sets
                // match_id to 42, and any other text leaves it unchanged. A number too large for
                // int makes int.Parse throw, the catch swallows it, and the reply is still
                // returned.
                System.Text.RegularExpressions.Match m = Regex.Match(ret, "^[0-9]+$");
                if (m.Length > 0)
                {
                    match_id = int.Parse(Regex.Replace(ret, "[0-9]+", "$&"));
                }
            }
            catch { }
            finally
            {
                webClient.Dispose();
            }
            return ret;
        }

        /// <summary>
        /// Uses the same record as submitMatch but with the current match_id after the random
        /// prefix, and without the time and game type fields.
        /// </summary>
        public string removeMatch() {

            if (!core.IsConnectSuccessed())
                return "ERROR: connect failed.\n";

            string message = core.GetRand_b64(33);
            // For example, match_id 255 is written as "000000ff".
            message += match_id.ToString("x8");
            message += AutoMatching.packString_D2(core.getNick(), 32);
            message += core.getHash_b64();
            message += wait_port.ToString("D5");
            message += AutoMatching.packString_D2(core.version, 32);

            string encodedStr = string.Empty;
            try
            {
                Byte[] bmes = System.Text.Encoding.UTF8.GetBytes(message);
                encodedStr = core.RsaEncrypt_b64(bmes);
            }
            catch { }

            // submit 
            WebClient webClient = new WebClient();
            string ret = string.Empty;
            string submitUri = baseUrl + "remove_match.php";
            try
            {
                CredentialCache myCred = new CredentialCache();
                myCred.Add(new Uri(submitUri), "Basic", new NetworkCredential(username, password));
                webClient.Credentials = myCred;
                webClient.Headers.Add("user-agent", "BoushuenMyUseragent/removeMatch");

                byte[] Data = webClient.UploadData(submitUri, System.Text.Encoding.UTF8.GetBytes(encodedStr));
                ret = System.Text.Encoding.UTF8.GetString(Data);
            }
            catch { }
            finally
            {
                webClient.Dispose();
            }
            return ret;
        }

        /// <summary>
        /// Sends the same record as removeMatch to the keepalive script.
        /// </summary>
        public string keepAliveMatch() {

            if (!core.IsConnectSuccessed())
                return "ERROR: connect failed.\n";

            string message = core.GetRand_b64(33);
            message += match_id.ToString("x8");
            message += AutoMatching.packString_D2(core.getNick(), 32);
            message += core.getHash_b64();
            message += wait_port.ToString("D5");
            message += AutoMatching.packString_D2(core.version, 32);

            string encodedStr = string.Empty;
            try
            {
                Byte[] bmes = System.Text.Encoding.UTF8.GetBytes(message);
                encodedStr = core.RsaEncrypt_b64(bmes);
            }
            catch {
                // When encryption fails, Core is switched to its authed state, and the request
                // still goes out with an empty body.
                Core.Instance.ChangeToAuthedState();
            }

            // submit 
            WebClient webClient = new WebClient();
            string ret = string.Empty;
            string submitUri = baseUrl + "keepalive_match.php";
            try
            {
                CredentialCache myCred = new CredentialCache();
                myCred.Add(new Uri(submitUri), "Basic", new NetworkCredential(username, password));
                webClient.Credentials = myCred;
                webClient.Headers.Add("user-agent", "BoushuenMyUseragent/keepaliveMatch");

                byte[] Data = webClient.UploadData(submitUri, System.Text.Encoding.UTF8.GetBytes(encodedStr));
                ret = System.Text.Encoding.UTF8.GetString(Data);

            }
            catch { }
            finally
            {
                webClient.Dispose();
            }
            return ret;
        }

        /// <summary>
        /// Adds the game settings and a timestamp to the removeMatch record, then parses a numeric
        /// reply into match_id the same way submitMatch does.
        /// </summary>
        public string startMatch() {

            if (!core.IsConnectSuccessed())
                return "ERROR: connect failed.\n";

            string message = core.GetRand_b64(33);
            message += match_id.ToString("x8");
            message += AutoMatching.packString_D2(core.getNick(), 32);
            message += core.getHash_b64();
            message += wait_port.ToString("D5");
            message += AutoMatching.packString_D2(core.version, 32);
            // Each two-digit field pads small values, so cpuLevel 5 becomes "05"; a value of 100
            // or more would take three characters and shift the fields after it.
            message += mapType.ToString("D2");
            message += mapSize.ToString("D2");
            // Only one digit is reserved, so playerNum 2 gives "2", while 10 would give "10" and
            // push the later fields one place right.
            message += playerNum.ToString("D1");
            message += cpuLevel.ToString("D2");
            message += gameSpeed.ToString("D2");
            message += rule.ToString("D2");
            message += timeLimit.ToString("D2");
            message += (useCheat) ? "1" : "0";
            Int64 stime = Core.GetUinxTime(DateTime.UtcNow);
            message += stime.ToString("x16");

            string encodedStr = string.Empty;
            try
            {
                Byte[] bmes = System.Text.Encoding.UTF8.GetBytes(message);
                encodedStr = core.RsaEncrypt_b64(bmes);
            }
            catch { }

            // submit 
            WebClient webClient = new WebClient();
            string ret = string.Empty;

            string submitUri = baseUrl + "start_match.php";
            try
            {
                CredentialCache myCred = new CredentialCache();
                myCred.Add(new Uri(submitUri), "Basic", new NetworkCredential(username, password));
                webClient.Credentials = myCred;
                webClient.Headers.Add("user-agent", "BoushuenMyUseragent/startMatch");

                byte[] Data = webClient.UploadData(submitUri, System.Text.Encoding.UTF8.GetBytes(encodedStr));
                ret = System.Text.Encoding.UTF8.GetString(Data);

                System.Text.RegularExpressions.Match m = Regex.Match(ret, "^[0-9]+$");
                if (m.Length > 0)
                {
                    match_id = int.Parse(Regex.Replace(ret, "[0-9]+", "$&"));
                }
            }
            catch { }
            finally
            {
                webClient.Dispose();
            }
            return ret;
        }

        /// <summary>
        /// The posted body has the form encrypted-record, then "|uid" for each non-empty slot, then
        /// "|" and the encrypted scores.
        /// </summary>
        public string reportMatch() {

            if (!core.IsConnectSuccessed())
                return "ERROR: connect failed.\n";

            // make message authinfo
            string message = core.GetRand_b64(33);
            message += match_id.ToString("x8");
            message += wait_port.ToString("D5");
            message += AutoMatching.packString_D2(core.version, 32);
            // winner_team and playerNum are each one decimal digit wide.
            message += winner_team.ToString("D1");
            message += playerNum.ToString("D1");

            string uidStr = string.Empty;
            // The uids are appended as plain text without further encryption; empty slots are
            // skipped, so gaps left by addPlayer(id, uid) do not appear in the body.
            for (int pn = 0; pn < playerUids.Count; pn++)
            {
                if (playerUids[pn].Length > 0)
                {
                    uidStr += '|' + playerUids[pn];
                }
            }

            string scoreStr = string.Empty;
            // Reads scores by index from 0 up to playerNum, so scores must hold at least playerNum
            // entries before this runs; each score becomes sixteen hex digits, for example 10
            // becomes "000000000000000a".
            for (int pn = 0; pn < playerNum; pn++)
            {
                scoreStr += scores[pn].ToString("x16");
            }

            string encodedStr = string.Empty;
            try
            {
                string r0 = core.RsaEncrypt_b64(System.Text.Encoding.UTF8.GetBytes(message));
                string r1 = "|" + core.RsaEncrypt_b64(System.Text.Encoding.UTF8.GetBytes(scoreStr));
                // The record and the scores are encrypted separately, and the two results are
                // joined around the uid list.
                encodedStr = r0 + uidStr + r1;
            }
            catch { }

            // submit 
            WebClient webClient = new WebClient();
            string ret = string.Empty;
            string submitUri = baseUrl + "report_match.php";
            try
            {
                CredentialCache myCred = new CredentialCache();
                myCred.Add(new Uri(submitUri), "Basic", new NetworkCredential(username, password));
                webClient.Credentials = myCred;
                webClient.Headers.Add("user-agent", "BoushuenMyUseragent/reportMatch");

                byte[] Data = webClient.UploadData(submitUri, System.Text.Encoding.UTF8.GetBytes(encodedStr));
                ret = System.Text.Encoding.UTF8.GetString(Data);
            }
            catch { }
            finally
            {
                webClient.Dispose();
            }
            return ret;
        }

        // ロビーの部屋一覧(XML)を取得
        public string GetLoungeXml()
        {
            // Needs no connection check and sends no credentials; any failure returns an empty
            // string, and the client is disposed either way.
            WebClient webClient = new WebClient();
            try
            {
                webClient.Encoding = utf8Encoding;
                webClient.Headers.Add("user-agent", "BoushuenMyUseragent/getLounge");
                return webClient.DownloadString(baseUrl + "lounge.php");
            }
            catch { return string.Empty; }
            finally
            {
                webClient.Dispose();
            }
        }

        // clear uid
        public bool clearUids()
        {
            // Blanks each slot but keeps the list length and the scores, so getPlayerUidCount
            // returns 0 afterwards while later addPlayer(id, uid) calls reuse the existing
            // indexes.
            for (int i = 0; i < playerUids.Count; i++ )
            {
                playerUids[i] = string.Empty;
            }
            return true;
        }

        // make uid (*no modify*)
        public string computeUid() {

            // A serial that is not exactly 19 characters long switches to the fixed nick-and-hash
            // overload; otherwise Core's own nick and hash are used.
            if (core.getSerial().Length != 19)
            {
                return computeUid(civName, team_id);
            }
            else
            {
                string message = core.GetRand_b64(33);
                message += AutoMatching.packString_D2(core.getNick(), 32);
                message += core.getHash_b64();
                message += team_id.ToString("D1");
                message += AutoMatching.packString_D2(civName, 32);

                string encodedUid = core.RsaEncrypt_b64(System.Text.Encoding.UTF8.GetBytes(message));
                return encodedUid;
            }
        }
        // make uid v1.0
        public string computeUid(string nick, string hash, string civ, int team)
        {
            string message = core.GetRand_b64(33);
            // The prefix counts UTF-8 bytes, not characters, so "abc" becomes "03abc" and every
            // multi-byte character adds more than one to the count.
            message += System.Text.Encoding.UTF8.GetBytes(nick).Length.ToString("D2") + nick;
            message += hash;
            message += team.ToString("D1");
            message += System.Text.Encoding.UTF8.GetBytes(civ).Length.ToString("D2") + civ;

            string encodedUid = core.RsaEncrypt_b64(System.Text.Encoding.UTF8.GetBytes(message));
            return encodedUid;
        }
        // make uid (unregistered user)
        public string computeUid(string civ, int team)
        {
            // Fixed values fill the nick and hash fields, so every uid built here differs only by
            // the random prefix, team and civilization.
            string nick = "名無しの飲兵衛";
            string hash = "AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA=";

            string message = core.GetRand_b64(33);
            message += System.Text.Encoding.UTF8.GetBytes(nick).Length.ToString("D2") +  nick;
            message += hash;
            message += team.ToString("D1");
            message += System.Text.Encoding.UTF8.GetBytes(civ).Length.ToString("D2") + civ;

            string encodedUid = core.RsaEncrypt_b64(System.Text.Encoding.UTF8.GetBytes(message));
            return encodedUid;
        }

        /// <summary>
        /// Appends to both lists together, with a score of 0, to keep them the same length.
        /// </summary>
        public void addPlayer(string uid)
        {
            playerUids.Add(uid);
            scores.Add(0);
        }
        public void addPlayer(int id, string uid)
        {
            // Pads both lists with empty slots up to id before writing; addPlayer(2, "u") on empty
            // lists gives "", "", "u". An id already in range overwrites that slot and resets its
            // score to 0.
            for (int i = playerUids.Count; i <= id; i++)
            {
                addPlayer(string.Empty);
            }
            playerUids[id] = uid;
            scores[id] = 0;
        }

        public void setScore(int pnum, int score)
        {
            // A pnum at or past the end of scores is ignored, and a score of zero or less is
            // stored as 0.
            if (pnum < scores.Count)
            {
                if (score > 0)
                    scores[pnum] = score;
                else
                    scores[pnum] = 0;
            }
        }
        #endregion
    }
}
