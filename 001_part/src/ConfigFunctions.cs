/*
 * Converts a ConfigData to and from an XML document with a ConfigData root holding BaseConfig,
 * SoundConfig and KeyConfig sections. Load parses that shape into a new ConfigData and checks the
 * player name. Save writes the same shape. The two must use identical element names, some of which
 * differ from the field names, such as Red, Delete and SearchFarmer. Load falls back to defaults
 * or to already-loaded bindings for optional entries, and it throws for required ones. CheckName
 * and WriteLog are standalone helpers around that pair.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.IO;

namespace ConfigDLL
{
	/// <summary>
	/// Stateless helpers, so every call works only on the arguments it is given.
	/// </summary>
	public static class ConfigFunctions
	{
		/// <summary>
		/// True when the name's UTF-16 encoding takes between 1 and max bytes, inclusive. With max
		/// 16, eight BMP characters (16 bytes) pass and nine (18 bytes) fail. A null PlayerName
		/// makes GetBytes throw rather than return false.
		/// </summary>
		public static bool CheckName(ConfigData data, int max)
		{
			string value = data.PlayerName;
			// Counts bytes, not characters, with two bytes per UTF-16 code unit, so a character
			// outside the BMP costs four.
			if (Encoding.Unicode.GetBytes(value).Length <= max && Encoding.Unicode.GetBytes(value).Length > 0) {
				return true;
			} else if (Encoding.Unicode.GetBytes(value).Length > 0) {
				return false;
			} else {
				// Reached only for an empty name, which encodes to zero bytes.
				return false;
			}
		}
		/// <summary>
		/// Builds the result on a fresh ConfigData so that skipped optional entries keep the class
		/// defaults. Missing required entries surface as exceptions instead of a partial result:
		/// PlayerName, both sound sections, and every binding read without a fallback. Malformed
		/// values also throw, from bool.Parse, int.Parse or Enum.Parse. So does a name outside 1 to
		/// 16 UTF-16 bytes.
		/// </summary>
		public static ConfigData Load(string filename)
		{
			ConfigData loadData = new ConfigData();
			XDocument doc;
			// DTDs are refused and external resources are not resolved, so parsing depends on
			// nothing outside the named file.
			XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
			using (XmlReader reader = XmlReader.Create(filename, settings)) {
				doc = XDocument.Load(reader);
			}
			// Searches all descendants, so the ConfigData element need not be the root. Only an
			// element that has all three sections qualifies.
			var docs = from c in doc.Descendants("ConfigData")
					   where c.Element("BaseConfig") != null
						&& c.Element("SoundConfig") != null
						&& c.Element("KeyConfig") != null
					   select c;
			// First throws InvalidOperationException when no qualifying element exists.
			XElement config = docs.First();

			// Read unconditionally: a missing PlayerName element leads to NullReferenceException,
			// and the length check at the end catches an empty one.
			loadData.PlayerName = config.Element("BaseConfig").Element("PlayerName").Value;
			if (HasConfigElement(config.Element("BaseConfig"), "Serial")) {
				loadData.Serial = config.Element("BaseConfig").Element("Serial").Value;
			}
			// bool.Parse accepts only True or False, ignoring case and surrounding white space.
			// Any other text throws FormatException instead of keeping the default.
			if (HasConfigElement(config.Element("BaseConfig"), "IsFullScreen")) {
				loadData.IsFullScreen = bool.Parse(config.Element("BaseConfig").Element("IsFullScreen").Value);
			}
			if (HasConfigElement(config.Element("BaseConfig"), "AutoIMEOn")) {
				loadData.AutoIMEOn = bool.Parse(config.Element("BaseConfig").Element("AutoIMEOn").Value);
			}
			if (HasConfigElement(config.Element("BaseConfig"), "ScrollSpeed")) {
				loadData.ScrollSpeed = int.Parse(config.Element("BaseConfig").Element("ScrollSpeed").Value);
			}
			if (HasConfigElement(config.Element("BaseConfig"), "IsScrollSpeedDependentsGameSpeed")) {
				loadData.IsScrollSpeedDependentsGameSpeed = bool.Parse(config.Element("BaseConfig").Element("IsScrollSpeedDependentsGameSpeed").Value);
			}
			if (HasConfigElement(config.Element("BaseConfig"), "DeleteOnce")) {
				loadData.DeleteOnce = bool.Parse(config.Element("BaseConfig").Element("DeleteOnce").Value);
			}
			if (HasConfigElement(config.Element("BaseConfig"), "FrameSkip")) {
				loadData.FrameSkip = bool.Parse(config.Element("BaseConfig").Element("FrameSkip").Value);
			}
			// Assigned only when present, so an absent element leaves the nullable at null,
			// mirroring how Save omits it.
			if (HasConfigElement(config.Element("BaseConfig"), "SendsUserInformation")) {
				loadData.SendsUserInformation = bool.Parse(config.Element("BaseConfig").Element("SendsUserInformation").Value);
			}

			// Both sound sections and their DoPlay and Volume children are required; a missing one
			// leads to NullReferenceException. Convert.ToBoolean accepts the same True/False text
			// as bool.Parse.
			loadData.PlayBGM = Convert.ToBoolean(config.Element("SoundConfig").Element("BGM").Element("DoPlay").Value);
			loadData.BGMVolume = int.Parse(config.Element("SoundConfig").Element("BGM").Element("Volume").Value);

			loadData.PlaySE = Convert.ToBoolean(config.Element("SoundConfig").Element("SE").Element("DoPlay").Value);
			loadData.SEVolume = int.Parse(config.Element("SoundConfig").Element("SE").Element("Volume").Value);

			var kconfig = config.Element("KeyConfig");
			// Calls without a fallback make the binding mandatory and throw when it is missing.
			// Calls that pass the loaded object's own field keep the class default instead.
			loadData.Flare = PerseKeycon(kconfig, "Flare", loadData.Flare);
			loadData.ChooseHome = PerseKeycon(kconfig, "ChooseHome");
			loadData.Home = PerseKeycon(kconfig, "Home");
			loadData.House = PerseKeycon(kconfig, "House");
			loadData.Border = PerseKeycon(kconfig, "Border", loadData.Border);
			loadData.Wall = PerseKeycon(kconfig, "Wall");
			loadData.School = PerseKeycon(kconfig, "School");
			loadData.Alcohol = PerseKeycon(kconfig, "Alcohol");
			loadData.Tower = PerseKeycon(kconfig, "Tower");
			// The order matters here: Tower was read by the previous statement, so a missing Extra
			// copies the Tower binding from the XML. For example, Tower=T with no Extra gives
			// Extra=T.
			loadData.Extra = PerseKeycon(kconfig, "Extra", loadData.Tower);
			loadData.MagicCircleRed = PerseKeycon(kconfig, "Red");
			loadData.MagicCircleGreen = PerseKeycon(kconfig, "Green");
			loadData.MagicCircleBlue = PerseKeycon(kconfig, "Blue");
			loadData.CreateFarmer = PerseKeycon(kconfig, "CreateFarmer");
			loadData.CreateRedArmy = PerseKeycon(kconfig, "CreateRedArmy");
			loadData.CreateGreenArmy = PerseKeycon(kconfig, "CreateGreenArmy");
			loadData.CreateBlueArmy = PerseKeycon(kconfig, "CreateBlueArmy");
			loadData.CreateRedCannon = PerseKeycon(kconfig, "CreateRedCannon");
			loadData.CreateGreenCannon = PerseKeycon(kconfig, "CreateGreenCannon");
			loadData.CreateBlueCannon = PerseKeycon(kconfig, "CreateBlueCannon");
			loadData.CreateLastCannon = PerseKeycon(kconfig, "CreateLastCannon");
			loadData.TechRedArmy = PerseKeycon(kconfig, "TechRedArmy", loadData.TechRedArmy);
			loadData.TechGreenArmy = PerseKeycon(kconfig, "TechGreenArmy", loadData.TechGreenArmy);
			loadData.TechBlueArmy = PerseKeycon(kconfig, "TechBlueArmy", loadData.TechBlueArmy);
			loadData.TechRedCannon = PerseKeycon(kconfig, "TechRedCannon", loadData.TechRedCannon);
			loadData.TechGreenCannon = PerseKeycon(kconfig, "TechGreenCannon", loadData.TechGreenCannon);
			loadData.TechBlueCannon = PerseKeycon(kconfig, "TechBlueCannon", loadData.TechBlueCannon);
			loadData.TechLastCannon = PerseKeycon(kconfig, "TechLastCannon", loadData.TechLastCannon);
			loadData.CreateSmallSuika = PerseKeycon(kconfig, "CreateSmallSuika", loadData.CreateSmallSuika);
			loadData.SummonSpirit_1 = PerseKeycon(kconfig, "SummonSpirit_1", loadData.SummonSpirit_1);
			loadData.SummonSpirit_2 = PerseKeycon(kconfig, "SummonSpirit_2", loadData.SummonSpirit_2);
			loadData.SummonSpirit_3 = PerseKeycon(kconfig, "SummonSpirit_3", loadData.SummonSpirit_3);
			loadData.SummonSpirit_4 = PerseKeycon(kconfig, "SummonSpirit_4", loadData.SummonSpirit_4);
			loadData.SummonSpirit_5 = PerseKeycon(kconfig, "SummonSpirit_5", loadData.SummonSpirit_5);
			loadData.TechLvUp = PerseKeycon(kconfig, "TechLvUp", loadData.TechLvUp);
			loadData.Unique_1 = PerseKeycon(kconfig, "Unique_1");
			loadData.Unique_2 = PerseKeycon(kconfig, "Unique_2");
			loadData.Unique_3 = PerseKeycon(kconfig, "Unique_3");
			loadData.TechUnique_1 = PerseKeycon(kconfig, "TechUnique_1", loadData.TechUnique_1);
			loadData.TechUnique_2 = PerseKeycon(kconfig, "TechUnique_2", loadData.TechUnique_2);
			loadData.TechUnique_3 = PerseKeycon(kconfig, "TechUnique_3", loadData.TechUnique_3);
			loadData.TechBrewing = PerseKeycon(kconfig, "TechBrewing", loadData.TechBrewing);
			loadData.TechBrewery = PerseKeycon(kconfig, "TechBrewery", loadData.TechBrewery);
			loadData.TechWatchdog = PerseKeycon(kconfig, "TechWatchdog", loadData.TechWatchdog);
			loadData.TechGraze = PerseKeycon(kconfig, "TechGraze", loadData.TechGraze);
			loadData.TechCast = PerseKeycon(kconfig, "TechCast", loadData.TechCast);
			loadData.TechQuickFire = PerseKeycon(kconfig, "TechQuickFire", loadData.TechQuickFire);
			// The fallback is the TechQuickFire value read by the previous statement, so a missing
			// TechFortification copies that binding.
			loadData.TechFortification = PerseKeycon(kconfig, "TechFortification", loadData.TechQuickFire);
			loadData.TechWarehouse = PerseKeycon(kconfig, "TechWarehouse", loadData.TechWarehouse);
			loadData.TechDeadlyBomb = PerseKeycon(kconfig, "TechDeadlyBomb", loadData.TechDeadlyBomb);
			loadData.SpellAttack = PerseKeycon(kconfig, "SpellAttack");
			// The XML names Delete and SearchFarmer map to the Kill and SearchNeet fields; Save
			// must keep the same pairs.
			loadData.Kill = PerseKeycon(kconfig, "Delete");
			loadData.SearchNeet = PerseKeycon(kconfig, "SearchFarmer");
			loadData.SearchArmy = PerseKeycon(kconfig, "SearchArmy");
			loadData.Cancel = PerseKeycon(kconfig, "Cancel");
			loadData.Menu = PerseKeycon(kconfig, "Menu", loadData.Menu);
			loadData.MoveState = PerseKeycon(kconfig, "MoveState");
			loadData.AttackState = PerseKeycon(kconfig, "AttackState");
			loadData.HoldPositionState = PerseKeycon(kconfig, "HoldPositionState");
			loadData.HoldFireState = PerseKeycon(kconfig, "HoldFireState", loadData.HoldFireState);
			// A missing Stop takes the Cancel binding already read above.
			loadData.Stop = PerseKeycon(kconfig, "Stop", loadData.Cancel);
			loadData.Station = PerseKeycon(kconfig, "Station", loadData.Station);
			loadData.Repair = PerseKeycon(kconfig, "Repair", loadData.Repair);
			// At this point StopRepair still holds its class default of DISABLE, so the condition
			// is false and a missing StopRepair takes the Repair binding just loaded. With
			// Repair=R, StopRepair becomes R.
			loadData.StopRepair = PerseKeycon(kconfig, "StopRepair", loadData.StopRepair != ShortcutKeyCode.DISABLE ? loadData.Station : loadData.Repair);
			loadData.UnStation = PerseKeycon(kconfig, "UnStation", loadData.UnStation);
			loadData.Group_1 = PerseKeycon(kconfig, "Group_1");
			loadData.Group_2 = PerseKeycon(kconfig, "Group_2");
			loadData.Group_3 = PerseKeycon(kconfig, "Group_3");
			loadData.Group_4 = PerseKeycon(kconfig, "Group_4");
			loadData.Group_5 = PerseKeycon(kconfig, "Group_5");
			loadData.Group_6 = PerseKeycon(kconfig, "Group_6");
			loadData.Group_7 = PerseKeycon(kconfig, "Group_7");
			loadData.Group_8 = PerseKeycon(kconfig, "Group_8");
			loadData.Group_9 = PerseKeycon(kconfig, "Group_9");

			// Runs after everything else is parsed, so an otherwise valid config still fails on
			// the name. The limit is 16 bytes, which is 8 BMP characters; an empty name gives 0
			// bytes and throws too.
			if (Encoding.Unicode.GetByteCount(loadData.PlayerName) > 16 || Encoding.Unicode.GetByteCount(loadData.PlayerName) <= 0) {
				throw new Exception("Invalid value : " + loadData.PlayerName);
			}

			return loadData;

		}
		/// <summary>
		/// False for a missing element and also for a self-closing one such as &lt;Serial/&gt;.
		/// Such elements are treated alike, so callers keep their default. An element with an open
		/// and close tag but no text is not empty here; its empty Value then reaches the parser.
		/// </summary>
		static bool HasConfigElement(XElement parentElement, string elementName)
		{
			var elm = parentElement.Element(elementName);
			if (elm != null && !elm.IsEmpty) return true;
			else return false;
		}
		/// <summary>
		/// Enum.Parse is case-sensitive here and throws ArgumentException for a name that
		/// ShortcutKeyCode lacks. When the element is absent and no fallback was given, the
		/// NullReferenceException is the signal that a required binding is missing.
		/// </summary>
		static ShortcutKeyCode PerseKeycon(XElement keyconElement, string elementName, ShortcutKeyCode? defaultKeyCode = null) {
			if (HasConfigElement(keyconElement, elementName)) {
				return (ShortcutKeyCode)Enum.Parse(typeof(ShortcutKeyCode), keyconElement.Element(elementName).Value);
			} else {
				if (!defaultKeyCode.HasValue) throw new NullReferenceException();
				return defaultKeyCode.Value;
			}
		}
		/// <summary>
		/// Replaces any existing content with the exception's full text, including type, message
		/// and stack trace.
		/// </summary>
		public static void WriteLog(string FileName, Exception e)
		{
			File.WriteAllText(FileName, e.ToString());
		}
		/// <summary>
		/// Writes every field under the element names that Load looks up; Load finds children by
		/// name, so their order is free. The name is written as is: one over 16 UTF-16 bytes is
		/// saved, then makes a later Load throw. CheckName(data, 16) tests that same range.
		/// Booleans are written as True/False and bindings as enum names, which are exactly what
		/// the parsers in Load accept.
		/// </summary>
		public static void Save(ConfigData data, string filename)
		{
			//XMLファイルに設定を保存
			XmlTextWriter xw = new XmlTextWriter(filename, Encoding.UTF8);
			xw.Formatting = Formatting.Indented;
			// Passing true marks the document standalone in the XML declaration.
			xw.WriteStartDocument(true);

			xw.WriteStartElement("ConfigData");
			xw.WriteStartElement("BaseConfig");
			xw.WriteElementString("PlayerName", data.PlayerName);
			xw.WriteElementString("Serial", data.Serial);
			xw.WriteElementString("IsFullScreen", data.IsFullScreen.ToString());
			xw.WriteElementString("AutoIMEOn", data.AutoIMEOn.ToString());
			xw.WriteElementString("ScrollSpeed", data.ScrollSpeed.ToString());
			xw.WriteElementString("IsScrollSpeedDependentsGameSpeed", data.IsScrollSpeedDependentsGameSpeed.ToString());
			xw.WriteElementString("DeleteOnce", data.DeleteOnce.ToString());
			xw.WriteElementString("FrameSkip", data.FrameSkip.ToString());
			// Skipped when null so that Load, finding no element, restores null instead of a
			// forced true or false.
			if (data.SendsUserInformation.HasValue) {
				xw.WriteElementString("SendsUserInformation", data.SendsUserInformation.ToString());
			}
			xw.WriteEndElement();
			xw.WriteStartElement("SoundConfig");
			xw.WriteStartElement("BGM");
			xw.WriteElementString("DoPlay", data.PlayBGM.ToString());
			xw.WriteElementString("Volume", data.BGMVolume.ToString());
			xw.WriteEndElement();
			xw.WriteStartElement("SE");
			xw.WriteElementString("DoPlay", data.PlaySE.ToString());
			xw.WriteElementString("Volume", data.SEVolume.ToString());
			xw.WriteEndElement();
			xw.WriteEndElement();
			xw.WriteStartElement("KeyConfig");
			xw.WriteElementString("Flare", data.Flare.ToString());
			xw.WriteElementString("ChooseHome", data.ChooseHome.ToString());
			xw.WriteElementString("Home", data.Home.ToString());
			xw.WriteElementString("House", data.House.ToString());
			xw.WriteElementString("Border", data.Border.ToString());
			xw.WriteElementString("Wall", data.Wall.ToString());
			xw.WriteElementString("School", data.School.ToString());
			xw.WriteElementString("Alcohol", data.Alcohol.ToString());
			// The magic circle bindings are stored as Red, Green and Blue, matching the names Load
			// reads.
			xw.WriteElementString("Red", data.MagicCircleRed.ToString());
			xw.WriteElementString("Green", data.MagicCircleGreen.ToString());
			xw.WriteElementString("Blue", data.MagicCircleBlue.ToString());
			xw.WriteElementString("Tower", data.Tower.ToString());
			xw.WriteElementString("Extra", data.Extra.ToString());
			xw.WriteElementString("CreateFarmer", data.CreateFarmer.ToString());
			xw.WriteElementString("CreateRedArmy", data.CreateRedArmy.ToString());
			xw.WriteElementString("CreateGreenArmy", data.CreateGreenArmy.ToString());
			xw.WriteElementString("CreateBlueArmy", data.CreateBlueArmy.ToString());
			xw.WriteElementString("CreateRedCannon", data.CreateRedCannon.ToString());
			xw.WriteElementString("CreateGreenCannon", data.CreateGreenCannon.ToString());
			xw.WriteElementString("CreateBlueCannon", data.CreateBlueCannon.ToString());
			xw.WriteElementString("CreateLastCannon", data.CreateLastCannon.ToString());
			xw.WriteElementString("TechRedArmy", data.TechRedArmy.ToString());
			xw.WriteElementString("TechGreenArmy", data.TechGreenArmy.ToString());
			xw.WriteElementString("TechBlueArmy", data.TechBlueArmy.ToString());
			xw.WriteElementString("TechRedCannon", data.TechRedCannon.ToString());
			xw.WriteElementString("TechGreenCannon", data.TechGreenCannon.ToString());
			xw.WriteElementString("TechBlueCannon", data.TechBlueCannon.ToString());
			xw.WriteElementString("TechLastCannon", data.TechLastCannon.ToString());
			xw.WriteElementString("CreateSmallSuika", data.CreateSmallSuika.ToString());
			xw.WriteElementString("SummonSpirit_1", data.SummonSpirit_1.ToString());
			xw.WriteElementString("SummonSpirit_2", data.SummonSpirit_2.ToString());
			xw.WriteElementString("SummonSpirit_3", data.SummonSpirit_3.ToString());
			xw.WriteElementString("SummonSpirit_4", data.SummonSpirit_4.ToString());
			xw.WriteElementString("SummonSpirit_5", data.SummonSpirit_5.ToString());

			xw.WriteElementString("Unique_1", data.Unique_1.ToString());
			xw.WriteElementString("Unique_2", data.Unique_2.ToString());
			xw.WriteElementString("Unique_3", data.Unique_3.ToString());
			xw.WriteElementString("TechUnique_1", data.TechUnique_1.ToString());
			xw.WriteElementString("TechUnique_2", data.TechUnique_2.ToString());
			xw.WriteElementString("TechUnique_3", data.TechUnique_3.ToString());

			xw.WriteElementString("TechLvUp", data.TechLvUp.ToString());
			xw.WriteElementString("TechBrewing", data.TechBrewing.ToString());
			xw.WriteElementString("TechBrewery", data.TechBrewery.ToString());
			xw.WriteElementString("TechWatchdog", data.TechWatchdog.ToString());
			xw.WriteElementString("TechGraze", data.TechGraze.ToString());
			xw.WriteElementString("TechCast", data.TechCast.ToString());
			xw.WriteElementString("TechQuickFire", data.TechQuickFire.ToString());
			xw.WriteElementString("TechFortification", data.TechFortification.ToString());
			xw.WriteElementString("TechWarehouse", data.TechWarehouse.ToString());
			xw.WriteElementString("TechDeadlyBomb", data.TechDeadlyBomb.ToString());
			xw.WriteElementString("SpellAttack", data.SpellAttack.ToString());
			// Kill and SearchNeet go out as Delete and SearchFarmer, matching Load.
			xw.WriteElementString("Delete", data.Kill.ToString());
			xw.WriteElementString("SearchFarmer", data.SearchNeet.ToString());
			xw.WriteElementString("SearchArmy", data.SearchArmy.ToString());
			xw.WriteElementString("Cancel", data.Cancel.ToString());
			xw.WriteElementString("Menu", data.Menu.ToString());
			xw.WriteElementString("MoveState", data.MoveState.ToString());
			xw.WriteElementString("AttackState", data.AttackState.ToString());
			xw.WriteElementString("HoldPositionState", data.HoldPositionState.ToString());
			xw.WriteElementString("HoldFireState", data.HoldFireState.ToString());
			xw.WriteElementString("Stop", data.Stop.ToString());
			xw.WriteElementString("Station", data.Station.ToString());
			xw.WriteElementString("Repair", data.Repair.ToString());
			xw.WriteElementString("StopRepair", data.StopRepair.ToString());
			xw.WriteElementString("UnStation", data.UnStation.ToString());
			xw.WriteElementString("Group_1", data.Group_1.ToString());
			xw.WriteElementString("Group_2", data.Group_2.ToString());
			xw.WriteElementString("Group_3", data.Group_3.ToString());
			xw.WriteElementString("Group_4", data.Group_4.ToString());
			xw.WriteElementString("Group_5", data.Group_5.ToString());
			xw.WriteElementString("Group_6", data.Group_6.ToString());
			xw.WriteElementString("Group_7", data.Group_7.ToString());
			xw.WriteElementString("Group_8", data.Group_8.ToString());
			xw.WriteElementString("Group_9", data.Group_9.ToString());

			// The first call closes KeyConfig and the second closes the ConfigData root.
			xw.WriteEndElement();
			xw.WriteEndElement();

			xw.WriteEndDocument();
			// Close flushes the buffered output and releases the file handle.
			xw.Close();
		}
	}
}
