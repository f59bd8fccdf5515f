/*
 * Requests a serial over HTTP and stores it in the shared Core singleton. Apply returns early once
 * Core holds a 19-character serial. Otherwise it builds a plaintext from a random base64 prefix, a
 * fixed tag, a timestamp and the caller's string. It then RSA-encrypts that through Core, posts it
 * with Basic credentials, decrypts the reply and saves the reply's first 19 characters.
 */
namespace NetMatchingClientTools
{
    using System;
    using System.Text;

    using NetMatchingClient;
    using System.Net;

    public class ApplyForSerial
    {
        private const string url = "http://serial.example/netmatching/boushuen/issue_serial_interface.php";

        public string username { get; set; }
        public string password { get; set; }

        NetMatchingClient.Core core = NetMatchingClient.Core.Instance;

        public ApplyForSerial()
        {
            // Used as the Basic credentials unless callers set others before Apply.
            this.username = "anonymous";
            this.password = "";
        }

        public void Apply(string str)
        {
            string param;
            byte[] paramData;
            byte[] data;
            byte[] data2;
            string resStr;
            if (core.getSerial().Length == 19)
            { 
                // すでに持ってる人は終了
                return;
            }
            param = core.GetRand_b64(32);
            param = param + "ApplyForSerial";
            Int64 uinxTime = NetMatchingClient.Core.GetUinxTime(DateTime.UtcNow);
            // x16 pads the timestamp to 16 lowercase hex digits.
            param = param + uinxTime.ToString("x16");
            param = param + "00";
            // UTF-8 byte count padded to two digits, so "abc" gives "03"; counts above 99 take
            // more digits.
            param = param + System.Text.Encoding.UTF8.GetBytes(str).Length.ToString("D2");
            param = param + str;
            paramData = System.Text.Encoding.UTF8.GetBytes(param);

            WebClient client = new WebClient();
            param = core.RsaEncrypt_b64(paramData);
            try
            {
                CredentialCache cc = new CredentialCache();
                cc.Add(new Uri(url), "Basic", new NetworkCredential(this.username, this.password));
                client.Credentials = cc;
                client.Headers.Add("user-agent", "BoushuenMyUseragent/applySerial");
                data = client.UploadData(url, System.Text.Encoding.UTF8.GetBytes(param));
                resStr = System.Text.Encoding.UTF8.GetString(data);
                data2 = core.RsaDecrypt_b64(resStr);
                // Substring throws if the decrypted reply is under 19 characters.
                core.setSerial(System.Text.Encoding.UTF8.GetString(data2).Substring(0, 19));
            }
            finally
            {
                client.Dispose();
            }

        }
    }
}
