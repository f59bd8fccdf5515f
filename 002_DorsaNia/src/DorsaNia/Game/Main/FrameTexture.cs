using System;

namespace DorsaNia.Game.Main
{
	/// <summary>
	/// 文明の矢印をフィールドに登録する。kind 0: 集結地点 (Civilization.gather)。
	/// 矢印の絵は Civilization.Draw が Animations で描く。
	/// </summary>
	class FrameTexture
	{
		public FrameTexture(int kind, Civilization c, ScnGame g)
		{
			// Only kind 0 registers anything; any other kind leaves the field unchanged.
			if (kind == 0) g.SceneField.AddActor(c.gather);
		}
	}
}
