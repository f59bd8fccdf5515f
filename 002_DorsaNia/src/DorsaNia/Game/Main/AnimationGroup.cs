/*
 * Plays a sprite-sheet animation: one or more frames are read from a texture, picked by elapsed
 * time and facing, and drawn into a scene. CreateFromXMLElement fills the fields from XML and
 * works out the wrap-around grid. The texture is left unset until SwapTexture looks up textureName
 * in a texture dictionary, so SwapTexture must run before Draw. Draw then turns a tick count into
 * a frame index and a direction or grid row into a source rectangle.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using umw;

namespace DorsaNia.Game.Main
{
	/// <summary>
	/// 1枚のテクスチャに並べたコマのアニメーション。
	/// コマは横に並び、行が向きになる。NoDirection のときは FrameCount 枚を XNumbers 枚ずつ折り返して並べる。
	/// </summary>
	public class AnimationGroup
	{
		/// <summary>
		/// Draw uses these as follows when not in once mode: Loop wraps to frame 0, SemiLoop wraps
		/// back to SemiLoopStart, and any other type holds the last frame.
		/// </summary>
		public enum AnimationType
		{
			Loop,
			Stop,
			SemiLoop,
		}

		public Texture Tex;

		/// <summary>
		/// テクスチャのキー (texture.txt の名前)
		/// </summary>
		private string textureName = "Main";

		public int StartX, StartY;
		/// <summary>1コマの大きさ</summary>
		public int LengthX, LengthY;
		public int CenterX, CenterY;

		public int FrameCount = 1;
		/// <summary>1コマのフレーム数</summary>
		public int FrameLength = 1;
		public AnimationType FrameType = AnimationType.Loop;
		public int SemiLoopStart;
		public bool Done;

		public bool NoDirection;
		public int XNumbers, YNumbers, LastNumbers;

		public AlphaBlend AlphaBlend = AlphaBlend.Trans;

		/// <summary>
		/// XML からアニメーションを読み込みます。テクスチャは後で設定します。
		/// </summary>
		public static AnimationGroup CreateFromXMLElement(XmlElement e)
		{
			AnimationGroup a = new AnimationGroup();
			string s = string.Empty;

			e.TryGet("Texture", ref a.textureName);
			e.TryGet("StartX", ref a.StartX);
			e.TryGet("StartY", ref a.StartY);
			e.TryGet("LengthX", ref a.LengthX);
			e.TryGet("LengthY", ref a.LengthY);
			e.TryGet("CenterX", ref a.CenterX);
			e.TryGet("CenterY", ref a.CenterY);
			e.TryGet("FrameCount", ref a.FrameCount);
			e.TryGet("FrameLength", ref a.FrameLength);
			if (e.TryGet("FrameType", ref s)) a.FrameType = (AnimationType)Enum.Parse(typeof(AnimationType), s, true);
			e.TryGet("SemiLoopStart", ref a.SemiLoopStart);
			if (e.TryGet("AlphaBlend", ref s)) a.AlphaBlend = (AlphaBlend)Enum.Parse(typeof(AlphaBlend), s, true);
			a.NoDirection = e.GetTextAsInt("NoDirection") != 0;

			// XNumbers defaults to FrameCount, which gives a single row, and it must be positive.
			// For example, FrameCount 10 and XNumbers 4 give YNumbers (10+3)/4 = 3 rows, and the
			// last row holds LastNumbers = 10 - 4*2 = 2 frames.
			a.XNumbers = a.FrameCount;
			e.TryGet("XNumbers", ref a.XNumbers);
			a.YNumbers = (a.FrameCount + a.XNumbers - 1) / a.XNumbers;
			a.LastNumbers = a.FrameCount - a.XNumbers * (a.YNumbers - 1);
			return a;
		}

		public static AnimationGroup CreateFromXMLElement(XmlElement e, Dictionary<string, Texture> textures)
		{
			AnimationGroup a = CreateFromXMLElement(e);
			a.SwapTexture(textures);
			return a;
		}

		/// <summary>
		/// 同じキーのテクスチャに差し替えます (継承元のアニメーションを使うとき)。
		/// </summary>
		public void SwapTexture(Dictionary<string, Texture> textures)
		{
			Texture t;
			if (textures.TryGetValue(this.textureName, out t)) this.Tex = t;
		}

		/// <summary>
		/// anims[index] の向き direction のコマを画面座標 (x, y) に描画します。once なら最後のコマの後は描画しません。
		/// </summary>
		internal static void Draw(AnimationGroup[] anims, int x, int y, int index, int time, int direction, bool once, ScnField scene, int drawingPriority)
		{
			AnimationGroup a = anims[index];

			// Take FrameLength 4 and time 30, so frame is 7, with FrameCount 6 and SemiLoopStart
			// 2. Loop gives 7%6 = 1, SemiLoop gives 2 + (7-2)%(6-2) = 3, and Stop gives 5. In once
			// mode, nothing is drawn from frame 6 onward, whatever FrameType is.
			int frame = time / a.FrameLength;
			if (once)
			{
				if (frame >= a.FrameCount) return;
			}
			else if (a.FrameType == AnimationType.Loop)
			{
				frame %= a.FrameCount;
			}
			else if (a.FrameType == AnimationType.SemiLoop && frame >= a.FrameCount)
			{
				frame = a.SemiLoopStart + (frame - a.SemiLoopStart) % (a.FrameCount - a.SemiLoopStart);
			}
			else if (frame >= a.FrameCount)
			{
				frame = a.FrameCount - 1;
			}

			Scene2D s = scene;
			// Priorities above 1177 are drawn into scene.ScnSky instead of the field scene itself.
			if (drawingPriority > 1177) s = scene.ScnSky;
			// With NoDirection, the frame is laid out in the grid, so frame 5 with XNumbers 4 is
			// column 1, row 1. Otherwise the column is the frame and the row is the direction.
			s.DrawRectangle(new Vector2D(x - a.CenterX, y - a.CenterY), Vector2D.Zero, CenterPosition.LeftTop, 0, new Vector2D(1, 1),
				new RectF(a.StartX + a.LengthX * (a.NoDirection ? frame % a.XNumbers : frame), a.StartY + a.LengthY * (a.NoDirection ? frame / a.XNumbers : direction), a.LengthX, a.LengthY), a.Tex,
				new Color[] { Color.White, Color.White, Color.White, Color.White }, a.AlphaBlend, drawingPriority);
		}
	}
}
