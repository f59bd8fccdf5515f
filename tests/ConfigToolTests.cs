/*
 * Checks that ConfigForm.Store refuses bad names without writing anything and otherwise writes a
 * file that ConfigFunctions.Load reads back.
 */
using System;
using System.IO;
using ConfigDLL;
using ConfigTool;
using Xunit;

namespace Tests
{
	public class ConfigToolTests
	{
		// ConfigTool の保存（名前の確認と ConfigFunctions.Save）が、ゲームの読める GameConfig.dat を書く
		[Fact]
		public void StoreRefusesBadNamesAndWritesWhatLoadReadsBack()
		{
			// A fresh name, unlike GetTempFileName, creates no file, so File.Exists can show that
			// refused saves wrote nothing.
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dat");
			try {
				// Store returns null on success and something non-null when it refuses.
				Assert.NotNull(ConfigForm.Store(new ConfigData { PlayerName = "" }, path));
				Assert.NotNull(ConfigForm.Store(new ConfigData { PlayerName = "123456789" }, path));
				Assert.False(File.Exists(path));
				var data = new ConfigData { PlayerName = "博麗霊夢", Serial = "ABCD-EFGH-1234-5678", IsFullScreen = true, PlayBGM = false, BGMVolume = 25, SEVolume = 3, SendsUserInformation = true };
				Assert.Null(ConfigForm.Store(data, path));
				var loaded = ConfigFunctions.Load(path);
				// PlaySE is left unset in data and must come back true.
				Assert.Equal(("博麗霊夢", "ABCD-EFGH-1234-5678", true, false, 25, true, 3, true), (loaded.PlayerName, loaded.Serial, loaded.IsFullScreen, loaded.PlayBGM, loaded.BGMVolume, loaded.PlaySE, loaded.SEVolume, loaded.SendsUserInformation == true));
				Assert.Equal(data.Group_9, loaded.Group_9);
			} finally {
				File.Delete(path);
			}
		}
	}
}
