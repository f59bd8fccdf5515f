/*
 * Builds a table of button events for one civilization, with one slot for each fixed command,
 * technology, building, unit and unit spell, and loads each button's textures. makeEvent writes at
 * the IDmake cursor and then advances it, so a slot's index equals its ID. The constructor then
 * scans the filled slots and copies IDs back onto technologies, building kinds, unit kinds and
 * spells, matching them by name and category. It also links building and unit categories through
 * tblist, ublist and bblist.
 */
using System;
using System.Collections.Generic;
using umw;

namespace DorsaNia.Game.Main {
	/// <summary>
	/// ボタンイベントを管理するクラス
	/// </summary>
	class ButtonEventManager {
		private const int EventMax = 384;
		public ButtonEvent[] ButtonEvents;
		/// <summary>
		/// Next free slot and ID. It starts at 1 because slot 0 is reserved, so after construction
		/// the filled slots are 1 to IDmake-1.
		/// </summary>
		public int IDmake = 1;
		private string root_civ = "";
		private string root_common = "";

		public ButtonEventManager(CivilizationData civData, Civilization c, int pnum) {
			if (c == null)
				throw new Exception();
			ButtonEvents = new ButtonEvent[EventMax];
			// Placeholder slot 0, which is why every scan below starts at j = 1.
			ButtonEvents[0] = new ButtonEvent();
			root_civ = "Civilization/" + civData.LoadName + "/Button/";
			root_common = "Common/Button/";

			// With IDmake starting at 1, Delete gets ID 1 and HoldFireState gets ID 11, so the
			// first technology gets ID 12.
			makeEvent("Delete", 10, "", false, string.Empty);
			makeEvent("Stop", 11, "", false, string.Empty);
			makeEvent("Station", 12, "", false, string.Empty);
			makeEvent("UnStation", 13, "", false, string.Empty);
			makeEvent("MoveState", 21, "", false, string.Empty);
			makeEvent("HoldPositionState", 23, "", false, string.Empty);
			makeEvent("Neet", 50, "", false, string.Empty);
			makeEvent("Repair", 30, "", false, string.Empty);
			makeEvent("Repair_stop", 31, "", false, string.Empty);
			makeEvent("AttackState", 22, "", false, string.Empty);  //普通にいろいろ部隊選択で必要
			makeEvent("HoldFireState", 25, "", false, string.Empty);   //実は現代ボタンに必要

			// makeEvent always returns true, so each technology gets the ID of the slot just
			// filled.
			foreach(Technology t in c.Technologys)
				if(makeEvent(t.Name, 0, "", t.IsBasic, t.Load))
					t.ID = (IDmake - 1);
			foreach(BuildingKind b in c.BuildingKinds)
				makeEvent(b.Name, 1, b.category.Name, false, b.Load);
			foreach(UnitKind u in c.UnitKinds)
				makeEvent(u.Name, 2, u.category.Name, false, u.Load);

			// The owning unit's name is stored as the category, so the same spell name on two
			// units gets two separate slots.
			foreach(UnitKind u in c.UnitKinds)
				makeEvent(u.spell.name, 3, u.Name, false, u.spell.Load);

			//この辺からIDの設定
			for(int i = 0; i < c.Technologys.Length; i++)
				for(int j = 1; j < IDmake; j++)
					if(c.Technologys[i].Name == ButtonEvents[j].Name) {
						// The break below stops at the first match, so when names repeat the
						// earliest slot wins. The technology's index i goes into the first
						// building category whose Name equals its Building.
						c.Technologys[i].ID = ButtonEvents[j].ID;
						//Techのカテゴリの確定
						foreach(System.Collections.Generic.KeyValuePair<string, BuildingCategory> bc in c.BuildingCategories)
							if(bc.Value.Name == c.Technologys[i].Building) {
								bc.Value.tblist.Add(i);
								break;
							}
						break;
					}

			//Unitカテゴリの確定
			foreach(System.Collections.Generic.KeyValuePair<string, UnitCategory> UnCtry in c.UnitCategories) {
				UnitCategory uc = UnCtry.Value;
				for(int j = 1; j < IDmake; j++)
					if(uc.Name == ButtonEvents[j].Category)
						foreach(UnitKind uk in uc.Kinds)
							if(uk.Name == ButtonEvents[j].Name)
								uk.ID = ButtonEvents[j].ID;
				foreach(System.Collections.Generic.KeyValuePair<string, BuildingCategory> bc in c.BuildingCategories)
					foreach(string s in uc.building)
						if(bc.Value.Name == s) {
							bc.Value.ublist.Add(uc);
							break;
						}
				// The name list is cleared once it has been turned into ublist links, so a second
				// manager built from the same Civilization finds it empty.
				uc.building.Clear();
			}



			//unit,buildingリストのコネクターの設定
			for(int i = 0; i < c.UnitKinds.Length; i++) {
				//スペルユニットのIDの確定
				if(c.UnitKinds[i].IsSpell)
					for(int j = 1; j < IDmake; j++)
						if(c.UnitKinds[i].Name == ButtonEvents[j].Name) {
							// There is no break here, so when names repeat the last matching slot
							// wins.
							c.UnitKinds[i].ID = ButtonEvents[j].ID;
						}
				//ユニットのスペルの設置
				if(c.UnitKinds[i].spell.enable)
					for(int j = 1; j < IDmake; j++)
						if(c.UnitKinds[i].spell.name == ButtonEvents[j].Name && c.UnitKinds[i].Name == ButtonEvents[j].Category) {
							c.UnitKinds[i].spell.ID = ButtonEvents[j].ID;
						}
			}
			foreach(System.Collections.Generic.KeyValuePair<string, BuildingCategory> bc in c.BuildingCategories) {
				//建物カテゴリのIDの設定
				for(int j = 1; j < IDmake; j++)
					if(bc.Value.Name == ButtonEvents[j].Category)
						foreach(BuildingKind bk in bc.Value.Kinds)
							if(bk.Name == ButtonEvents[j].Name)
								bk.ID = ButtonEvents[j].ID;
				// Mirrors the unit pass: unit names become bblist links and then the list is
				// cleared.
				foreach(string s in bc.Value.unit)
					foreach(System.Collections.Generic.KeyValuePair<string, UnitCategory> UnCt in c.UnitCategories)
						if(UnCt.Value.Name == s) {
							UnCt.Value.bblist.Add(bc.Value);
							break;
						}
				bc.Value.unit.Clear();
			}

		}

		/// <summary>
		/// The string c is stored as the category, and load overrides the image name when it is not
		/// empty.
		/// </summary>
		public bool makeEvent(string name, int kind, string c, bool basic, string load) {
			ButtonEvents[IDmake] = new ButtonEvent();
			ButtonEvents[IDmake].ID = IDmake;
			ButtonEvents[IDmake].Name = name;
			ButtonEvents[IDmake].kind = kind;
			ButtonEvents[IDmake].Category = c;

			#region image

			string Loadname = "";
			// For example, name "Stop" with an empty load uses "Stop.png".
			if(load == string.Empty)
				Loadname = name;
			else
				Loadname = load;

			// Basic entries skip this block, so their Texture and Texture_rv stay null.
			if(!basic) {
				if(ButtonEvent.DisableTexture == null)
					ButtonEvent.DisableTexture = GraphicsManager.CreateTexture(root_common + "Disable.png");
				if(ButtonEvent.MouseOverTexture == null)
					ButtonEvent.MouseOverTexture = GraphicsManager.CreateTexture(root_common + "Over.png");

				// Looks in the civilization folder first, then in Common, then falls back to
				// SystemData.NotFoundButton.
				umw.Texture t = GraphicsManager.CreateTexture(root_civ + Loadname + ".png");
				if(t == null)
					t = GraphicsManager.CreateTexture(root_common + Loadname + ".png");
				if(t != null)
					ButtonEvents[IDmake].Texture = t;
				if(ButtonEvents[IDmake].Texture == null)
					ButtonEvents[IDmake].Texture = SystemData.NotFoundButton;

				// The pressed image uses the "_rv" suffix with the same lookup order, falling back
				// to NotFoundButtonClicked.
				t = GraphicsManager.CreateTexture(root_civ + Loadname + "_rv.png");
				if(t == null)
					t = GraphicsManager.CreateTexture(root_common + Loadname + "_rv.png");
				if(t != null)
					ButtonEvents[IDmake].Texture_rv = t;
				if(ButtonEvents[IDmake].Texture_rv == null)
					ButtonEvents[IDmake].Texture_rv = SystemData.NotFoundButtonClicked;
			}

			#endregion


			IDmake++;
			return true;
		}

	}

	class ButtonEvent {
		public string Name = string.Empty;
		public int ID;
		public int kind;
		public string Category = string.Empty;
		public Texture Texture;
		public Texture Texture_rv;
		/// <summary>
		/// These are static, so they are loaded only while null and are shared by all events.
		/// </summary>
		public static Texture MouseOverTexture;
		public static Texture DisableTexture;
	}
}
