/*
 * Draws a sprite with up to two texture layers, each with its own source rectangle, center, four
 * corner colors, blend mode and drawing priority, all set through indexed setters. DrawActor
 * copies ScaleX and ScaleY into Scale on every frame and can squash the rotation into half height.
 * It then routes texture 0 to field scenes picked by the object's runtime type and draws texture 1
 * through the actor itself. DrawTexture draws one extra texture at an explicit position and color.
 */
using umw;
using System;
using System.Diagnostics;
using DorsaNia.Game.Main;

namespace DorsaNia.Game
{
	/// <summary>
	/// スプライトにy方向で傾きを持たせたもの
	/// </summary>
	public class ActSprite : Actor2D
	{
		/// <summary>
		/// Index 0 is the main layer and index 1 the second layer; every per-texture array has this
		/// length, so indexes outside 0..1 throw.
		/// </summary>
		const int TextureCount = 2;

		Texture[] textures;

		int[] drawingPriorities;
		AlphaBlend[] alphaBlends;
		Vector2D[] center;
		RectF[] srcs;
		/// <summary>
		/// Four colors per texture, one per rectangle corner, all white at construction; every
		/// SetColor method writes all four.
		/// </summary>
		Color[][] colors;
		/// <summary>
		/// Scratch buffer reused on each draw for the half-alpha copy of texture 0's colors.
		/// </summary>
		Color[] colors_t;

		/// <summary>
		/// Copied into Scale at the start of every DrawActor, so a value written straight into
		/// Scale is overwritten on the next draw.
		/// </summary>
		public float ScaleX = 1, ScaleY = 1;

		public bool IsHalfHeight = false;
		public bool IsHalfHeight2 = false;

		public ActSprite(Byte priority)
		{
			this.textures = new Texture[TextureCount];
			this.drawingPriorities = new int[TextureCount];
			this.alphaBlends = new AlphaBlend[TextureCount];
			this.center = new Vector2D[TextureCount];
			this.colors = new Color[TextureCount][];
			this.colors_t = new Color[4];
			this.srcs = new RectF[TextureCount];
			for (int i = 0; i < TextureCount; i++)
			{
				alphaBlends[i] = AlphaBlend.Trans;
				colors[i] = new Color[4];
				for (int j = 0; j < 4; j++) this.colors[i][j] = Color.White;
			}
			Priority = priority;
			this.IsShown = false;
		}

		public void Show()
		{
			this.IsShown = true;
		}

		public void Hide()
		{
			this.IsShown = false;
		}

		public Texture GetTexture(int index)
		{
			return textures[index];
		}

		/// <summary>
		/// Assigning a texture resets the source size to the whole texture, or to zero for null,
		/// and keeps the source X and Y, so SetTextureSizeW/H must be called after this.
		/// </summary>
		public void SetTexture(int index, Texture texture)
		{
			textures[index] = texture;
			if (texture != null)
			{
				this.srcs[index].Width = texture.Size.X;
				this.srcs[index].Height = texture.Size.Y;
			}
			else
			{
				this.srcs[index].Width = 0;
				this.srcs[index].Height = 0;
			}
		}

		public void SetDrawingPriority(int index, int priority)
		{
			this.drawingPriorities[index] = priority;
		}

		public void SetAlphaBlend(int index, AlphaBlend a)
		{
			this.alphaBlends[index] = a;
		}

		public void SetTexturePosX(int index, int x)
		{
			this.srcs[index].X = x;
		}

		public void SetTexturePosY(int index, int y)
		{
			this.srcs[index].Y = y;
		}

		public void SetTextureSizeW(int index, int w)
		{
			this.srcs[index].Width = w;
		}

		public void SetTextureSizeH(int index, int h)
		{
			this.srcs[index].Height = h;
		}

		public void SetCenterX(int index, int x)
		{
			this.center[index].X = x;
		}

		public void SetCenterY(int index, int y)
		{
			this.center[index].Y = y;
		}

		public void SetColorR(int index, float c)
		{
			for (int i = 0; i < 4; i++)
				this.colors[index][i].R = c;
		}

		public void SetColorG(int index, float c)
		{
			for (int i = 0; i < 4; i++)
				this.colors[index][i].G = c;
		}

		public void SetColorB(int index, float c)
		{
			for (int i = 0; i < 4; i++)
				this.colors[index][i].B = c;
		}

		public void SetColorA(int index, float c)
		{
			for (int i = 0; i < 4; i++)
				this.colors[index][i].A = c;
		}
		public void SetColor(int index, Color color)
		{
			for (int i = 0; i < 4; i++)
				this.colors[index][i] = color;
		}

		protected override void DrawActor()
		{
			// Reset before the IsShown check so the half-height multiplication below starts from
			// the plain scale each frame instead of compounding.
			Scale.X = ScaleX;
			Scale.Y = ScaleY;

			if (!IsShown)
				return;

			// The actor must belong to a ScnField; otherwise the as-cast gives null and the scene
			// lookups below throw.
			ScnField ScnField = Scene as ScnField;

			Scene2D scnWrite = ScnField.ScnWriteUnitDepths;
			Scene2D scnTranslucent = ScnField.ScnTranslucent;
			Scene2D scnObstacles = ScnField.ScnObstacles;
			SceneSky scnSky = ScnField.ScnSky;

			float angle = Angle;
			//1以下の値ばかりを入れば半分ぐらいになる
			if (IsHalfHeight == true)
			{
				// Projects the rotation onto a half-height ellipse: Angle 45 gives x 0.354 and y
				// 0.707, so Scale.X is multiplied by 0.791 and the drawn angle becomes about 26.6
				// degrees; at 90 degrees the width halves and the angle stays 90.
				if (IsHalfHeight2 == false)
				{
					float t = Angle / 180 * ((float)Math.PI);
					float x = (float)Math.Sin(t) * 0.5f;
					float y = (float)Math.Cos(t);
					float s = (float)Math.Sqrt(x * x + y * y);
					Scale.X *= s;
					float targetAngle = (float)Math.Atan2(x, y) / (float)Math.PI * 180;
					angle = targetAngle;
				}
				else
				{
					// Same mapping with the cosine halved and the length applied to Scale.Y: Angle
					// 0 gives y 0.5, so the height halves and the angle stays 0.
					float t = Angle / 180 * ((float)Math.PI);
					float x = (float)Math.Sin(t) * 1f;
					float y = (float)Math.Cos(t) * 0.5f;
					float s = (float)Math.Sqrt(x * x + y * y);
					Scale.Y *= s;
					float targetAngle = (float)Math.Atan2(x, y) / (float)Math.PI * 180;
					angle = targetAngle;
				}
			}
			for (int j = 0; j < TextureCount; j++)
			{
				if (this.textures[j] != null)
				{
					if (j == 0)
					{
						// Units are drawn into both the unit-depth scene and the translucent scene
						// with the same colors.
						if (this is DorsaNia.Game.Main.Unit)
						{
							scnWrite.DrawRectangle(Position, this.center[j], CenterPosition.Middle, angle, Scale, this.srcs[j], this.textures[j], this.colors[j], this.alphaBlends[j], this.drawingPriorities[j]);
							scnTranslucent.DrawRectangle(Position, this.center[j], CenterPosition.Middle, angle, Scale, this.srcs[j], this.textures[j], this.colors[j], this.alphaBlends[j], this.drawingPriorities[j]);
						}
						else if (this is DorsaNia.Game.Main.Building && (this as DorsaNia.Game.Main.Building).Category.pass < 2 && (this as DorsaNia.Game.Main.Building).IsCompleted() || (this is DorsaNia.Game.Main.Obstacle || this is DorsaNia.Game.Main.Resource))
						{
							// Reached for completed buildings whose Category.pass is below 2 (&&
							// binds tighter than ||) and for any obstacle or resource; the
							// translucent scene gets a copy with alpha halved, e.g. 1 becomes 0.5,
							// and the obstacle scene gets the full colors.
							for (int kk = 0; kk < 4; kk++)
							{
								colors_t[kk] = colors[0][kk];
								colors_t[kk].A *= 0.5f;
							}
							scnTranslucent.DrawRectangle(Position, this.center[j], CenterPosition.Middle, angle, Scale, this.srcs[j], this.textures[j], this.colors_t, this.alphaBlends[j], this.drawingPriorities[j]);
							scnObstacles.DrawRectangle(Position, this.center[j], CenterPosition.Middle, angle, Scale, this.srcs[j], this.textures[j], this.colors[j], this.alphaBlends[j], this.drawingPriorities[j]);
						 }
						else if (this.drawingPriorities[j] > 1177)
						{
							// Other texture-0 sprites with a drawing priority above 1177 go to the
							// sky scene.
							scnSky.DrawRectangle(Position, this.center[j], CenterPosition.Middle, angle, Scale, this.srcs[j], this.textures[j], this.colors[j], this.alphaBlends[j], this.drawingPriorities[j]);
						}
						else
						{
							// Everything else draws through the actor itself at Vector2D.Zero,
							// rather than at Position as the scene draws do.
							base.DrawRectangle(Vector2D.Zero, this.center[j], CenterPosition.Middle, angle, Scale, this.srcs[j], this.textures[j], this.colors[j], this.alphaBlends[j], this.drawingPriorities[j]);
						}
					}
					else
					{
						// Texture 1 never goes through the scene routing.
						Debug.Assert(j == 1);
						base.DrawRectangle(Vector2D.Zero, this.center[j], CenterPosition.Middle, angle, Scale, this.srcs[j], this.textures[j], this.colors[j], this.alphaBlends[j], this.drawingPriorities[j]);
					}
				}
			}
		}

		/// <summary>
		/// ユニット以外のテクスチャ表示はこちら
		/// </summary>
		public void DrawTexture(
			float posx, float posy,
			float a,
			float r, float g, float b,
			Texture texture,
			AlphaBlend alphaBlend, int x, int y, int w, int h, int drawingPriority)
		{
			// Draws only while shown, with the actor's unadjusted Angle and current Scale, a zero
			// center and one color on all four corners.
			if (!IsShown)
				return;
			Color color = new Color(r, g, b, a);
			base.DrawRectangle(new Vector2D(posx, posy), new Vector2D(), CenterPosition.Middle, Angle, Scale, new RectF(x, y, w, h), texture, new Color[] { color, color, color, color }, alphaBlend, drawingPriority);
		}
	}
}
