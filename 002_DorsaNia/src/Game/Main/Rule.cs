/*
 * Decides defeat for one civilization. SetPy stores the rule script and a scope holding civ, and
 * must be called before CheckAlive. CheckAlive puts the unit and building counts into the scope
 * and runs the script. If the script leaves alive false, it announces the defeat, opens the map
 * sights and marks the civilization Death.
 */
using System;
using System.Linq;

namespace DorsaNia.Game.Main
{
	/// <summary>
	/// 文明の勝敗ルール。ルールスクリプト (Rule/Default/Default.py など) で生存を判定する。
	/// </summary>
	class Rule
	{
		/// <summary>
		/// 文明の状態
		/// </summary>
		public enum State
		{
			Normal,
			Death,
			Win,
			GiveUp,
		}

		Civilization civ;
		GameMain main;

		Code RCode;
		Scope RScope;

		public Rule(Civilization c, GameMain g)
		{
			civ = c;
			main = g;
		}

		public void SetPy(Code code)
		{
			RCode = code;
			RScope = Scope.Create();
			RScope.SetVariable("civ", civ);
		}

		/// <summary>
		/// 文明がまだ生きているかをスクリプトで判定し、滅んでいれば敗北にする。
		/// </summary>
		public void CheckAlive()
		{
			// Only Normal civilizations that are not IsLivingDead are checked, so each defeat is
			// announced once.
			if (civ.State != State.Normal || civ.IsLivingDead) return;

			RScope.SetVariable("units", main.m_UnitManager.Units.Count(u => u.pnum == civ.pnum && u.Alives()));
			RScope.SetVariable("buildings", main.m_BuildingManager.Buildings.Count(b => b.pnum == civ.pnum && b.Alives() && b.Category.type != BuildingType.Wall));	// 塀だけでは生き残らない (ストーリーの CheckAlive)
			// Reset on every call, so the script only has to set it to false to cause a defeat.
			RScope.SetVariable("alive", true);
			RCode.Execute(RScope);
			if ((bool)RScope.GetVariable("alive")) return;

			main.messageManager.AddMessage(civ.pnum, civ.PlayerNameAndTeam + "は敗北しました。", 1, false, null);
			main.map.OpenSights(civ.pnum, civ.team);
			civ.State = State.Death;
		}
	}
}
