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
	}
}
