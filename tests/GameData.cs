using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using DorsaNia;
using DorsaNia.Scene;

namespace Tests
{
	/// The start's data loading as Program.Exec does it, from the packs that the build writes into install/.
	static class GameData
	{
		/// <summary>
		/// Guards only the loading; EndScenes still runs on every call.
		/// </summary>
		static bool loaded;

		/// <summary>
		/// This is install/ three directories above the test binaries.
		/// </summary>
		public static readonly string InstallDir = Path.GetFullPath(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "../../../install"));

		public static void Load()
		{
			EndScenes();
			if (loaded) return;
			// The font and pack paths below are relative, so install/ must be the working
			// directory before InitFilePath runs.
			Directory.SetCurrentDirectory(InstallDir);
			// InitFilePath is private and static, so it is reached through reflection.
			typeof(Program).GetMethod("InitFilePath", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
			CommonResource.Font = umw.GraphicsManager.CreateFont("System/Font.sff");
			CommonResource.BigFont = umw.GraphicsManager.CreateFont("System/FontBig.sff");
			CommonResource.TalkingFont = umw.GraphicsManager.CreateFont("System/FontTalking.sff");
			SystemData.Initialize("System");
			CommonResource.Initialize();
			ResourceSound.Initialize();
			loaded = true;
		}

		/// An offline match as the select screen sets it up: Shujinkou against Shujinkou, team 1 against team 2,
		/// the first map type and size, annihilation, no time limit.
		public static void SetUpMatch(string first, string second, AILevel level)
		{
			SaveConfig.Load();
			GameSelectModel.Reset(GameMode.Offline);
			ParamaterForInitializeGame.Civ_DirectoryName = new List<string> { "Shujinkou", "Shujinkou" };
			ParamaterForInitializeGame.PlayerNameList = new List<string> { first, second };
			ParamaterForInitializeGame.PlayerTeamList = new List<int> { 1, 2 };
			ParamaterForInitializeGame.MapType = 0;
			ParamaterForInitializeGame.MapSize = 0;
			ParamaterForInitializeGame.GameLevel = level;
			ParamaterForInitializeGame.Rule = 0;        // 殲滅戦
			ParamaterForInitializeGame.LimitTime = 0;   // なし
		}

		/// A port on loopback that nothing listens on.
		public static int FreePort()
		{
			// Port 0 lets the system choose a free port, which is read back and released.
			var free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			int port = ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();
			return port;
		}

		/// Ends the scenes that an earlier test left running (one match at a time: Collision2D's manager is static).
		public static void EndScenes()
		{
			var any = BindingFlags.NonPublic | BindingFlags.Static;
			var scenes = (System.Collections.Generic.List<umw.Scene2D>)typeof(umw.Core).GetField("scenes", any).GetValue(null);
			var added = (System.Collections.Generic.List<umw.Scene2D>)typeof(umw.Core).GetField("added", any).GetValue(null);
			// At most five rounds, because ending a match can queue a new scene (Title) and each
			// round clears the queue again.
			for (int i = 0; i < 5 && (scenes.Count > 0 || added.Count > 0); i++)
			{
				added.Clear();   // a match's end starts Title
				foreach (var s in scenes) s.BeVanished();
				umw.Core.DoEvent();
			}
		}
	}
}
