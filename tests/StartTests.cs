/*
 * After GameData.Load, checks the version line and the civilization list and its first directory,
 * that textures and sounds are loaded, and that an unknown stream sound name gives null.
 */
using DorsaNia;
using Xunit;

namespace Tests
{
	public class StartTests
	{
		[Fact]
		public void StartLoadsItsDataFromThePacks()
		{
			GameData.Load();
			Assert.Equal("2031", umw.FileManager.ReadAllLines("Version.txt")[0]);
			Assert.Equal(11, SystemData.Civ_NameList.Count);
			Assert.Equal("Shujinkou", SystemData.Civ_DirectoryBase[0]);
			Assert.NotNull(SystemData.CommandTex);
			Assert.NotNull(CommonResource.StaticSounds);
			Assert.NotNull(ResourceSound.GetStreamSound("Title"));
			Assert.Null(ResourceSound.GetStreamSound("NoSuchBGM"));
		}
	}
}
