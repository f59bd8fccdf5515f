using System.Linq;
using DorsaNia;
using DorsaNia.Game.Stories;
using Xunit;

namespace Tests
{
	public class StoryTests
	{
		[Fact]
		public void Story01LoadsItsStageAndStartsItsScript()
		{
			GameData.Load();
			ScriptManager.Initialize();
			var story = new Story01();
			umw.Core.AddScene(story);
			// loading runs one step a frame; then the script starts with Alice's talk, which pauses the match
			for (int i = 0; i < 300 && (story.Main == null || story.Main.Time == 0 || !story.Main.IsPaused()); i++)
				umw.Core.DoEvent();
			Assert.Equal(2, story.Main.Civilizations.Length);
			Assert.Equal(50, story.Main.MapSize);
			Assert.Equal(1, story.Main.Civilizations[0].team);
			Assert.True(story.Main.Civilizations[0].IsLivingDead);
			Assert.True(story.Main.Civilizations[1].AI.NeverGiveup);
			Assert.NotNull(ResourceSound.Battle_BGM);
			Assert.True(story.Main.IsPaused());
			story.BeVanished();
			umw.Core.DoEvent();
		}

		/// SelectStory shows the stages up to the first one not cleared, and the tutorials once stage 3 is cleared,
		/// as SaveData.dat has it at the next start.
		[Theory]
		[InlineData(0, 1, 0)]
		[InlineData(3, 4, 3)]
		[InlineData(9, 9, 3)]
		public void SelectStoryUnlocksWhatSaveDataHasCleared(int cleared, int stages, int tutorials)
		{
			GameData.Load();
			// With all nine cleared no stage is left to show, so the count stops at nine.
			for (int i = 0; i < 9; i++) SaveData.StageCleared[i] = i < cleared;
			SaveData.Save();
			// Clearing the array first means only SaveData.Load can bring the cleared flags back.
			SaveData.StageCleared = new bool[9];
			SaveData.Load();
			// The file is deleted once read so no later test starts from this save.
			System.IO.File.Delete("SaveData.dat");
			var select = new DorsaNia.Scene.SelectStory();
			umw.Core.AddScene(select);
			// One frame is enough for SelectStory to place its buttons.
			umw.Core.DoEvent();
			var buttons = select.AllActors.OfType<DorsaNia.Scene.ButtonActor>().Select(b => b.Position.Y).ToArray();
			Assert.Equal(stages, buttons.Count(y => y < 470));   // stage buttons stand above the tutorials' row
			Assert.Equal(tutorials, buttons.Count(y => y >= 470 && y < 540));
			GameData.EndScenes();
		}
	}
}
