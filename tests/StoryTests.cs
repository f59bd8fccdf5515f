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
	}
}
