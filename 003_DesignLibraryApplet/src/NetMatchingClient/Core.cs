/*
 * Holds the process-wide client identity and crypto that Account and AutoMatching build their
 * requests from: serial, nick, version and the server state they record. It also provides helpers
 * for random nonces, SHA-256 hashing and RSA with PKCS#1 v1.5 padding, using the public key in
 * keyStr_xml for encryption. The serial goes into requests as a SHA-256 hash of its sixteen
 * characters without hyphens.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Security.Cryptography;

namespace NetMatchingClient
{
    public class Core
    {
        /// <summary>
        /// Authed and AuthFailed follow the server's answer, ConnectFailed follows timeouts and
        /// network errors, and NotAuthed is the starting state and the state during authAccount.
        /// </summary>
        public enum ServerState
        {
            NotAuthed,
            ConnectFailed,
            AuthFailed,
            Authed
        }

        public static readonly Core instance;
        static Core()
        {
            instance = new Core();
        }
        
        private string keyStr;
        private string keyStr_xml;
        private string keyStr_priv_xml;

        private RSACryptoServiceProvider rsa;
        private RNGCryptoServiceProvider rng;
        private SHA256 shaM;

        private string serial;
        private string nick;
        /// <summary>
        /// Public, and written by the ChangeTo methods after each Account request.
        /// </summary>
        public ServerState state;
        public string version { get; set; }
        
        private Core()
        {
            // for client.
            keyStr_xml = "<RSAKeyValue>" +
                "<Modulus>wc3xUA0SnvTNueNmNU0EA08YDp+LfL2VLu5k5HOBW40f46Ah9BEkfK5cVkzCHY2ERVb3JZioQ/1BPo2WtKxQj211ywcT5bo62jnj9RhjhBwrItP2oOEB5cKOCFtk5csFHxc55tKsrkzl6/2vsz1Qb/HPzkcj+44u5pLCQGVCKZmnSCdwa/14e8chKqmRCNBTGdDGmxpWbT7WnRV9qCjVkR/QMWXwFyyIQdBrmz39nAgzD8f9B4uQa5ME9UPMwlu7vhWfN3MaT/52WWdHI+CXN9ENG/TFeh/fJS+9Q6xSfG51DFesipXHLD5pAaMaFWrnaSwL5nUMGGQ5EQJdA4ronw==</Modulus>" +
                "<Exponent>AQAB</Exponent>" +
                "</RSAKeyValue>";

            // for unit-test.
            keyStr_priv_xml = "<RSAKeyValue>" +
                "<Modulus>PRIVATE_KEY_MODULUS_PLACEHOLDER</Modulus>" +
                "<Exponent>AQAB</Exponent>" +
                "<P>PRIVATE_KEY_P_PLACEHOLDER</P>" +
                "<Q>PRIVATE_KEY_Q_PLACEHOLDER</Q>" +
                "<DP>PRIVATE_KEY_DP_PLACEHOLDER</DP>" +
                "<DQ>PRIVATE_KEY_DQ_PLACEHOLDER</DQ>" +
                "<InverseQ>PRIVATE_KEY_INVERSEQ_PLACEHOLDER</InverseQ>" +
                "<D>PRIVATE_KEY_D_PLACEHOLDER</D>" +
                "</RSAKeyValue>";

            rng = new RNGCryptoServiceProvider();
            shaM = new SHA256Managed();
            serial = "";
            nick = "名無しの呑兵衛";
            version = "1.1";
            state = ServerState.NotAuthed;
            System.Net.WebRequest.DefaultWebProxy = null;
        }
        public static Core Instance
        {
            get
            {
                return instance;
            }
        }
        /// <summary>
        /// Requires four groups of four digits or uppercase letters joined by hyphens, 19
        /// characters in all; lowercase letters fail.
        /// </summary>
        public bool hasSerial()
        {
            System.Text.RegularExpressions.Match match_serial = Regex.Match(
                serial,
                @"^[0-9A-Z]{4}-[0-9A-Z]{4}-[0-9A-Z]{4}-[0-9A-Z]{4}$");
            return match_serial.Success;
        }
        public byte[] ComputeHash(byte[] data)
        {
            return shaM.ComputeHash(data);
        }
        public string ComputeHash_b64(byte[] data)
        {
            return Convert.ToBase64String(ComputeHash(data));
        }
        /// <summary>
        /// Builds a new provider on each call and imports the public key. false selects PKCS#1 v1.5
        /// padding, which limits the input to the key size in bytes minus 11 and gives a different
        /// ciphertext each time.
        /// </summary>
        public byte[] RsaEncrypt(byte[] data)
        {
            rsa = new RSACryptoServiceProvider(2048);
            rsa.FromXmlString(keyStr_xml);
            return rsa.Encrypt(data, false);
        }
        public string RsaEncrypt_b64(byte[] data)
        {
            return Convert.ToBase64String(RsaEncrypt(data));
        }

        /// <summary>
        /// Same scheme as RsaEncrypt, but it imports keyStr_priv_xml instead.
        /// </summary>
        public byte[] RsaDecrypt(byte[] data)
        {
            rsa = new RSACryptoServiceProvider(2048);
            rsa.FromXmlString(keyStr_priv_xml);
            return rsa.Decrypt(data, false);
        }
        public byte[] RsaDecrypt_b64(string str)
        {
            return RsaDecrypt(Convert.FromBase64String(str));
        }
        /// <summary>
        /// Fills the whole buffer in place, so its length sets how many random bytes are made.
        /// </summary>
        public void GetRand(ref byte[] buf)
        {
            rng.GetBytes(buf);
        }
        public string GetRand_b64(int len)
        {
            byte[] buf = new byte[len];
            GetRand(ref buf);
            return Convert.ToBase64String(buf);
        }
        /// <summary>
        /// An invalid string leaves the current serial unchanged, so the stored serial is either
        /// empty or 19 characters long.
        /// </summary>
        public bool setSerial(string str)
        {
            System.Text.RegularExpressions.Match match_serial = Regex.Match(
                str,
                @"^[0-9A-Z]{4}-[0-9A-Z]{4}-[0-9A-Z]{4}-[0-9A-Z]{4}$");
            if (match_serial.Success)
            {
                serial = str;
                return true;
            }
            return false;
        }
        public string getSerial()
        {
            return serial;
        }
        /// <summary>
        /// Without a serial, 32 zero bytes keep the result the same size as a real SHA-256 hash.
        /// </summary>
        public byte[] getHash()
        {
            if (getSerial().Length != 19)
                return (new byte[32]);
            return ComputeHash(Encoding.UTF8.GetBytes(serial.Replace("-", "")));
        }
        public string getHash_b64()
        {
            if (getSerial().Length != 19)
                return "AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA=";//無効なハッシュは 32byte(null)
            return ComputeHash_b64(Encoding.UTF8.GetBytes(serial.Replace("-", "")));
        }
        public void setNick(string str)
        {
            nick = str;
        }
        public string getNick()
        {
            // An empty nick is replaced by "dummy", so packed nicks are never empty.
            if(nick.Length < 1)
                return "dummy";
            return nick;
        }
        /// <summary>
        /// Converts to UTC first, so a Local or Unspecified value is shifted by the local offset.
        /// It then counts whole seconds since the Unix epoch and drops any fraction.
        /// </summary>
        public static long GetUinxTime(DateTime dateTime)
        {
            var unixBaseTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            dateTime = dateTime.ToUniversalTime();
            return (long)(dateTime - unixBaseTime).TotalSeconds;
        }
        public void ChangeToConnectFailureState()
        {
            state = ServerState.ConnectFailed;
        }
        public void ChangeToNotAuthedState()
        {
            state = ServerState.NotAuthed;
        }
        public void ChangeToAuthedState()
        {
            state = ServerState.Authed;
        }
        public void ChangeToAuthFailedState()
        {
            state = ServerState.AuthFailed;
        }
        /// <summary>
        /// True for every state except ConnectFailed, including NotAuthed and AuthFailed.
        /// </summary>
        public bool IsConnectSuccessed()
        {
            return (state != ServerState.ConnectFailed);
        }
    }
}
