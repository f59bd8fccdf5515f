using System.IO;
using System.Reflection;
using DorsaNia;

namespace Tests
{
	/// The start's data loading as Program.Exec does it, from the packs that the build writes into install/.
	static class GameData
	{
		static bool loaded;

		public static readonly string InstallDir = Path.GetFullPath(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "../../../install"));

		public static void Load()
		{
			EndScenes();
			if (loaded) return;
			Directory.SetCurrentDirectory(InstallDir);
			typeof(Program).GetMethod("InitFilePath", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
			CommonResource.Font = umw.GraphicsManager.CreateFont("System/Font.sff");
			CommonResource.BigFont = umw.GraphicsManager.CreateFont("System/FontBig.sff");
			CommonResource.TalkingFont = umw.GraphicsManager.CreateFont("System/FontTalking.sff");
			SystemData.Initialize("System");
			CommonResource.Initialize();
			ResourceSound.Initialize();
			loaded = true;
		}

		/// Ends the scenes that an earlier test left running (one match at a time: Collision2D's manager is static).
		public static void EndScenes()
		{
			var any = BindingFlags.NonPublic | BindingFlags.Static;
			var scenes = (System.Collections.Generic.List<umw.Scene2D>)typeof(umw.Core).GetField("scenes", any).GetValue(null);
			var added = (System.Collections.Generic.List<umw.Scene2D>)typeof(umw.Core).GetField("added", any).GetValue(null);
			for (int i = 0; i < 5 && (scenes.Count > 0 || added.Count > 0); i++)
			{
				added.Clear();   // a match's end starts Title
				foreach (var s in scenes) s.BeVanished();
				umw.Core.DoEvent();
			}
		}
	}
}
