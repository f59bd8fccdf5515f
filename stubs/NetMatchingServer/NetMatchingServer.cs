// Stand-in for the outside HTTP servers the game talks to: the matching and rating server (matching-server.example and
// matchserver.example, /netmatching/boushuen/scripts/*.php), the serial server (serial.example,
// issue_serial_interface.php) and the update server (updates.example/product/VersionProduct.txt).
// It listens on 127.0.0.1:80 only; the host names reach it through a hosts-file entry (see README).
// The clients RSA-encrypt their requests to the real server's key, which is not in this tree, so the stand-in cannot
// read them: it checks their form (one RSA-2048 block in base64), knows a player by the address the request comes
// from, and keeps accounts and waiting hosts in memory. The port it hands out for a host is its setting (the game's
// default 10800), since the port the host reports is sealed too. The latest version it serves is its setting too (the
// game's own 2031 by default). Serial issuance always refuses.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace NetMatchingServer
{
	public class Server
	{
		class Account { public bool Registered; public int Games, AutoGames; }

		readonly int gamePort;
		readonly int latestVersion;
		readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();
		readonly Dictionary<string, DateTime> waiting = new Dictionary<string, DateTime>();	// auto-match hosts: address → last sign of life
		readonly Dictionary<string, bool> started = new Dictionary<string, bool>();	// started matches: host address → auto-matched
		int lastMatchId;
		TcpListener listener;

		public Server(int gamePort = 10800, int latestVersion = 2031) { this.gamePort = gamePort; this.latestVersion = latestVersion; }

		// mono NetMatchingServer.exe [game port handed out for hosts, default 10800] [latest version, default 2031]
		public static void Main(string[] args)
		{
			new Server(args.Length > 0 ? int.Parse(args[0]) : 10800, args.Length > 1 ? int.Parse(args[1]) : 2031).Start();
			Console.WriteLine("NetMatchingServer: listening on http://127.0.0.1:80/ (Ctrl+C ends)");
			Thread.Sleep(Timeout.Infinite);
		}

		public void Start(int port = 80)
		{
			listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			new Thread(() => {
				try {
					for (;;) {
						TcpClient client = listener.AcceptTcpClient();
						new Thread(() => Serve(client)) { IsBackground = true }.Start();
					}
				} catch (Exception) { }	// Stop()
			}) { IsBackground = true }.Start();
		}

		public void Stop() { listener?.Stop(); }

		void Serve(TcpClient client)
		{
			try {
				using (client)
				using (NetworkStream stream = client.GetStream()) {
					var head = new List<byte>();
					while (head.Count < 4 || head[head.Count - 1] != '\n' || head[head.Count - 3] != '\n') {
						int b = stream.ReadByte();
						if (b < 0) return;
						head.Add((byte)b);
					}
					string[] lines = Encoding.ASCII.GetString(head.ToArray()).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
					var headers = lines.Skip(1).Where(l => l.Contains(':')).ToDictionary(l => l.Substring(0, l.IndexOf(':')).Trim().ToLowerInvariant(), l => l.Substring(l.IndexOf(':') + 1).Trim());
					if (headers.TryGetValue("expect", out string expect) && expect.ToLowerInvariant() == "100-continue")
						Write(stream, "HTTP/1.1 100 Continue\r\n\r\n");
					var body = new byte[headers.TryGetValue("content-length", out string length) ? int.Parse(length) : 0];
					for (int read = 0, n; read < body.Length; read += n)
						if ((n = stream.Read(body, read, body.Length - read)) <= 0) return;
					string path = lines[0].Split(' ')[1];
					string status = "200 OK", answer;
					lock (this) answer = Answer(path.Substring(path.LastIndexOf('/') + 1), Encoding.UTF8.GetString(body), ((IPEndPoint)client.Client.RemoteEndPoint).Address.ToString(), ref status);
					Console.WriteLine("{0:HH:mm:ss} {1} {2}: {3} {4}", DateTime.Now, client.Client.RemoteEndPoint, path, status, answer.Split('\n')[0]);
					byte[] data = Encoding.UTF8.GetBytes(answer);
					Write(stream, "HTTP/1.1 " + status + "\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Length: " + data.Length + "\r\nConnection: close\r\n\r\n");
					stream.Write(data, 0, data.Length);
				}
			} catch (IOException) { }
		}

		static void Write(Stream stream, string text) { byte[] b = Encoding.ASCII.GetBytes(text); stream.Write(b, 0, b.Length); }

		// A sealed field: base64 of one RSA-2048 block.
		static bool Sealed(string text)
		{
			try { return Convert.FromBase64String(text).Length == 256; } catch (FormatException) { return false; }
		}

		string Answer(string file, string body, string address, ref string status)
		{
			if (file == "VersionProduct.txt") return latestVersion.ToString();	// above 2031: the Title's "new version" button
			if (file == "lounge.php") return "<lounge />";	// no rooms
			if (file == "issue_serial_interface.php") {
				status = "403 Forbidden";
				return "ERROR: serial issuance is closed on this stand-in server.\n";
			}
			if (!Sealed(body.Split('|')[0])) {
				status = file.EndsWith(".php") ? "400 Bad Request" : "404 Not Found";
				return "ERROR: bad request.\n";
			}
			if (!accounts.TryGetValue(address, out Account account)) accounts[address] = account = new Account();
			foreach (string old in waiting.Where(w => DateTime.Now - w.Value > TimeSpan.FromMinutes(2)).Select(w => w.Key).ToList())
				waiting.Remove(old);	// a host without keepalive is gone
			switch (file) {
			case "regist_account.php":
				account.Registered = true;
				return "Success: account registered.\n";
			case "auth_account.php":
				return account.Registered ? "Success\n" : "ERROR: account not registered.\n";
			case "get_account_info.php":	// type, rate, games, auto-matched games (the rate stays 1000: results are sealed)
				return "0\n1000\n" + account.Games + "\n" + account.AutoGames + "\n";
			case "fetch_submitted.php":	// the first asked hosts, the next get the waiting hosts
				if (waiting.Count == 0) {
					waiting[address] = DateTime.Now;
					return "localhost\n";
				}
				return string.Concat(waiting.Keys.Select(host => host + ":" + gamePort + "\n"));
			case "submit_match.php":
				waiting[address] = DateTime.Now;
				return (++lastMatchId).ToString();
			case "keepalive_match.php":
				if (waiting.ContainsKey(address)) waiting[address] = DateTime.Now;
				return "Success\n";
			case "remove_match.php":
				waiting.Remove(address);
				return "Success\n";
			case "start_match.php":
				started[address] = waiting.ContainsKey(address);	// the lobby's close sends remove_match
				return (++lastMatchId).ToString();
			case "report_match.php":
				if (started.TryGetValue(address, out bool auto)) {
					account.Games++;
					if (auto) account.AutoGames++;
					started.Remove(address);
				}
				return "Success\n";
			}
			status = "404 Not Found";
			return "ERROR: unknown request.\n";
		}
	}
}
