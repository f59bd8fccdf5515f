/*
 * Holds the build's version constants and fetches the latest published version number in the
 * background. StartGettingLatestVersion runs a thread that only starts an asynchronous download;
 * the completion handler later stores a parsed number in LatestVersionID. Until that succeeds,
 * LatestVersionID stays at -1 and HasLatestVersionID is false.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading;

namespace DorsaNia
{
    class Version
    {
        public const string ProductVersion = "1.23";
        public const string TrialVersion = "体験版 " + ProductVersion;
        public const string BalanceVersion = "Ver 08/09 00:30";
        public const string DevelopVersion = "Ver 08/03 3:00";

        const int versionID = 31;
        const int replayVersionID = 11;
        /// <summary>
        /// Gives 2031; the network server and client both use this value as their VersionID.
        /// </summary>
        public const int VersionID = 2000 + versionID;
        /// <summary>
        /// Gives 20011.
        /// </summary>
        public const int ReplayVersionID = 20000 + replayVersionID;

        const string VersionHttp = "http://updates.example/product/VersionProduct.txt";
        public const string VersionAddress = "http://updates.example/dl.html";

        public static bool HasLatestVersionID
        {
            get { return LatestVersionID >= 0; }
        }
        /// <summary>
        /// Remains -1 on cancellation, on a download error, or when the response does not parse as
        /// an integer.
        /// </summary>
        public static int LatestVersionID = -1;
        static WebClient versionClient = null;
        static Thread gettingLatestVersionThread = null;

        public static void StartGettingLatestVersion()
        {
            gettingLatestVersionThread = new Thread(GettingLatestVersion);
            gettingLatestVersionThread.Start();
        }

        public static void EndGettingLatestVersion()
        {
            if (versionClient == null) return;
            // Waits at most 10 ms for the starting thread; when versionClient is still null, it
            // returns without waiting.
            gettingLatestVersionThread.Join(10);
        }

        static void GettingLatestVersion()
        {
            versionClient = new WebClient();
            versionClient.DownloadStringCompleted += ((_1, e) =>
                {
                    if (e.Cancelled) return;
                    if (e.Error != null) return;
                    int versionID_ = -1;
                    // Only a whole-number response such as "2032" is stored; any surrounding text
                    // or extra lines leave the value at -1.
                    if (int.TryParse(e.Result, out versionID_)) LatestVersionID = versionID_;
                });
            versionClient.DownloadStringAsync(new Uri(VersionHttp));
        }
    }
}
