/*
 * Round-trips ConfigData through ConfigFunctions.Save and Load in a temporary file: saved values
 * must load back field for field, edited XML shows which missing keys fall back to defaults and
 * which throw, and names outside CheckName's bounds make Load throw.
 */
using System;
using System.IO;
using System.Xml.Linq;
using ConfigDLL;
using Xunit;

namespace Tests
{
	public class ConfigTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so each test gets its own file, which Dispose
		/// deletes.
		/// </summary>
		readonly string file = Path.GetTempFileName();

		public void Dispose() { File.Delete(file); }

		[Fact]
		public void SavedConfigLoadsBackEqual()
		{
			var data = new ConfigData { PlayerName = "霊夢", Serial = "ABCD-1234-EFGH-5678", IsFullScreen = true, BGMVolume = 3, PlaySE = false, SendsUserInformation = false };
			data.Menu = ShortcutKeyCode.Q;
			data.Group_1 = ShortcutKeyCode.Num1;
			ConfigFunctions.Save(data, file);
			var read = ConfigFunctions.Load(file);
			foreach (var field in typeof(ConfigData).GetFields()) {
				// Constants are skipped; every other public field, static ones included, must
				// match.
				if (!field.IsLiteral) Assert.Equal(field.GetValue(data), field.GetValue(read));
			}
		}

		[Fact]
		public void MissingKeysFallBackOrFail()
		{
			ConfigFunctions.Save(new ConfigData(), file);
			var doc = XDocument.Load(file);
			doc.Root.Element("KeyConfig").Element("Menu").Remove();
			doc.Save(file);
			Assert.Equal(new ConfigData().Menu, ConfigFunctions.Load(file).Menu);

			// The saved document still lacks Menu, so each step removes one more element than the
			// last.
			doc.Root.Element("KeyConfig").Element("ChooseHome").Remove();
			doc.Save(file);
			Assert.Throws<NullReferenceException>(() => ConfigFunctions.Load(file));

			doc.Root.Element("KeyConfig").Remove();
			doc.Save(file);
			Assert.Throws<InvalidOperationException>(() => ConfigFunctions.Load(file));
		}

		[Theory]
		[InlineData("")]
		[InlineData("九文字の名前です。")]
		public void InvalidPlayerNameFailsToLoad(string name)
		{
			ConfigFunctions.Save(new ConfigData { PlayerName = name }, file);
			// Assert.Throws passes only on exactly Exception, not a subclass of it.
			Assert.Throws<Exception>(() => ConfigFunctions.Load(file));
		}

		[Fact]
		public void CheckNameBounds()
		{
			Assert.True(ConfigFunctions.CheckName(new ConfigData { PlayerName = "12345678" }, 16));
			Assert.False(ConfigFunctions.CheckName(new ConfigData { PlayerName = "123456789" }, 16));
			Assert.False(ConfigFunctions.CheckName(new ConfigData { PlayerName = "" }, 16));
		}
	}
}
