// Stand-in for the umw engine: textures, fonts and the System.Drawing painter behind every Draw call.
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using SD = System.Drawing;

namespace umw
{
	public static class GraphicsManager
	{
		/// <summary>Size of the placeholder that stands for missing or undecodable art.</summary>
		static readonly Point2D PlaceholderSize = new Point2D(64, 64);
		static readonly Dictionary<int, SD.Font> systemFonts = new Dictionary<int, SD.Font>();
		static readonly SD.Graphics measurer = SD.Graphics.FromImage(new SD.Bitmap(1, 1));

		/// <summary>Loads an image of the packs; missing or undecodable art gives a placeholder.</summary>
		public static Texture CreateTexture(string path, params string[] rest)
		{
			SD.Bitmap image = null;
			try
			{
				if (FileManager.Exists(path))
					using (var stream = FileManager.OpenRead(path))
					using (var decoded = new SD.Bitmap(stream))
						image = new SD.Bitmap(decoded);
			}
			catch (Exception)
			{
				image = null;
			}
			return new Texture(Path.GetFileName(path), image, image != null ? new Point2D(image.Width, image.Height) : PlaceholderSize);
		}

		/// <summary>A blank writable texture.</summary>
		public static Texture CreateTexture(Point2D size)
		{
			return new Texture("", new SD.Bitmap(size.X, size.Y, PixelFormat.Format32bppArgb), size);
		}

		/// <summary>The .sff bitmap fonts are not readable; text is drawn in a system font of this size.</summary>
		public static Font CreateFont(string path)
		{
			return new Font(path.IndexOf("Big", StringComparison.OrdinalIgnoreCase) >= 0 ? 24
				: path.IndexOf("Talking", StringComparison.OrdinalIgnoreCase) >= 0 ? 16 : 12);
		}

		internal static Color First(Color[] colors)
		{
			return colors != null && colors.Length > 0 ? colors[0] : Color.White;
		}

		internal static SD.Font SystemFont(int size)
		{
			lock (systemFonts)
			{
				SD.Font f;
				if (!systemFonts.TryGetValue(size, out f))
					systemFonts.Add(size, f = new SD.Font(SD.FontFamily.GenericSansSerif, Math.Max(1, size), SD.GraphicsUnit.Pixel));
				return f;
			}
		}

		internal static SD.SizeF Measure(string text, int size)
		{
			lock (measurer) return measurer.MeasureString(text, SystemFont(size), int.MaxValue, SD.StringFormat.GenericTypographic);
		}

		static SD.Color ToSD(Color c)
		{
			Func<float, int> b = v => Math.Max(0, Math.Min(255, (int)(v * 255 + 0.5f)));
			return SD.Color.FromArgb(b(c.A), b(c.R), b(c.G), b(c.B));
		}

		static SD.PointF Anchor(CenterPosition p)
		{
			switch (p)
			{
				case CenterPosition.UpperCenter: return new SD.PointF(0.5f, 0);
				case CenterPosition.UpperRight: return new SD.PointF(1, 0);
				case CenterPosition.Left: return new SD.PointF(0, 0.5f);
				case CenterPosition.Center: return new SD.PointF(0.5f, 0.5f);
				case CenterPosition.BottomLeft: return new SD.PointF(0, 1);
				case CenterPosition.BottomRight: return new SD.PointF(1, 1);
				case CenterPosition.CenterBottom: return new SD.PointF(0.5f, 1);
				default: return new SD.PointF(0, 0);
			}
		}

		/// <summary>
		/// Queues a rectangle: the texture's src (all of it when src is empty), stretched to size (else src's size) times scale,
		/// tinted by color, rotated by angle degrees around position; a plain rectangle of color without texture; an outline
		/// with the file name for a placeholder texture.
		/// </summary>
		internal static void QueueRectangle(Scene2D scene, int priority, Vector2D position, Vector2D centerOffset, CenterPosition centerPosition,
			float angle, Vector2D scale, RectF src, Point2D? size, Texture texture, Color color)
		{
			if (scene == null || !Core.CanDraw || color.A <= 0) return;
			if (src.Width == 0 && src.Height == 0 && texture != null) src = new RectF(0, 0, texture.Size.X, texture.Size.Y);
			float w = (size.HasValue ? size.Value.X : src.Width) * scale.X, h = (size.HasValue ? size.Value.Y : src.Height) * scale.Y;
			var a = Anchor(centerPosition);
			// a negative size mirrors around position (libgdiplus ignores the world transform for DrawImage to points, so rectangles are used)
			var dest = new SD.RectangleF(-a.X * Math.Abs(w) - centerOffset.X, -a.Y * Math.Abs(h) - centerOffset.Y, Math.Abs(w), Math.Abs(h));
			Core.Queue(scene, priority, g =>
			{
				g.TranslateTransform(position.X, position.Y);
				if (angle != 0) g.RotateTransform(angle);
				if (w < 0 || h < 0) g.ScaleTransform(w < 0 ? -1 : 1, h < 0 ? -1 : 1);
				if (texture == null)
				{
					using (var brush = new SD.SolidBrush(ToSD(color))) g.FillRectangle(brush, dest);
				}
				else if (texture.Image == null)
				{
					using (var attributes = Tint(color))
						g.DrawImage(texture.Outline(), SD.Rectangle.Round(dest), 0, 0, texture.Size.X, texture.Size.Y, SD.GraphicsUnit.Pixel, attributes);
				}
				else
				{
					using (var attributes = Tint(color))
						g.DrawImage(texture.Image, SD.Rectangle.Round(dest), src.X, src.Y, src.Width, src.Height, SD.GraphicsUnit.Pixel, attributes);
				}
			});
		}

		/// <summary>
		/// Queues a parallelogram (Position3 follows from the other three) with the mean alpha of its corners; a placeholder
		/// texture gives an outline, no texture a plain fill.
		/// </summary>
		internal static void QueuePolygon(Scene2D scene, Vector2D offset, Polygon2DParamater p)
		{
			var color = p.Color0;
			color.A = (p.Color0.A + p.Color1.A + p.Color2.A + p.Color3.A) / 4;
			if (scene == null || !Core.CanDraw || color.A <= 0) return;
			var texture = p.Texture;
			var src = p.Src;
			if (src.Width == 0 && src.Height == 0 && texture != null) src = new RectF(0, 0, texture.Size.X, texture.Size.Y);
			Func<Vector2D, SD.PointF> at = v => new SD.PointF(v.X + offset.X, v.Y + offset.Y);
			var corners = new[] { at(p.Position0), at(p.Position1), at(p.Position3), at(p.Position2) };
			Core.Queue(scene, p.DrawingPriority, g =>
			{
				if (texture == null)
				{
					using (var brush = new SD.SolidBrush(ToSD(color))) g.FillPolygon(brush, corners);
				}
				else if (texture.Image == null)
				{
					using (var pen = new SD.Pen(ToSD(color))) g.DrawPolygon(pen, corners);
				}
				else
				{
					using (var attributes = Tint(color))
						g.DrawImage(texture.Image, new[] { corners[0], corners[1], corners[3] }, new SD.RectangleF(src.X, src.Y, src.Width, src.Height), SD.GraphicsUnit.Pixel, attributes);
				}
			});
		}

		static ImageAttributes Tint(Color color)
		{
			var attributes = new ImageAttributes();
			attributes.SetColorMatrix(new ColorMatrix { Matrix00 = color.R, Matrix11 = color.G, Matrix22 = color.B, Matrix33 = color.A });
			return attributes;
		}

		/// <summary>Queues a text in a system font of fontSize pixels (0 = the size of font).</summary>
		internal static void QueueText(Scene2D scene, int priority, Vector2D position, Vector2D centerOffset, CenterPosition centerPosition,
			string text, int fontSize, Color color, Font font)
		{
			if (scene == null || !Core.CanDraw || string.IsNullOrEmpty(text) || color.A <= 0) return;
			int size = fontSize > 0 ? fontSize : font != null ? font.FontSize : 12;
			var m = Measure(text, size);
			var a = Anchor(centerPosition);
			float x = position.X - a.X * m.Width - centerOffset.X, y = position.Y - a.Y * m.Height - centerOffset.Y;
			Core.Queue(scene, priority, g =>
			{
				using (var brush = new SD.SolidBrush(ToSD(color))) g.DrawString(text, SystemFont(size), brush, x, y, SD.StringFormat.GenericTypographic);
			});
		}
	}

	/// <summary>An image, or a placeholder (no image) of a fixed size for missing art.</summary>
	public class Texture
	{
		internal readonly string Name;
		internal readonly SD.Bitmap Image;
		int[] pixels;

		internal Texture(string name, SD.Bitmap image, Point2D size)
		{
			Name = name;
			Image = image;
			Size = size;
		}

		public Point2D Size { get; private set; }

		SD.Bitmap outline;

		/// <summary>A placeholder's picture, drawn once: a white outline with the file name.</summary>
		internal SD.Bitmap Outline()
		{
			if (outline != null) return outline;
			var bitmap = new SD.Bitmap(Size.X, Size.Y, PixelFormat.Format32bppArgb);
			using (var g = SD.Graphics.FromImage(bitmap))
			{
				g.DrawRectangle(SD.Pens.White, 0, 0, Size.X - 1, Size.Y - 1);
				g.DrawString(Name, GraphicsManager.SystemFont(10), SD.Brushes.White, new SD.RectangleF(0, 0, Size.X, Size.Y));
			}
			return outline = bitmap;
		}

		/// <summary>Gives the pixels to write; false for a placeholder.</summary>
		public bool Lock(ref TextureLockInfo info)
		{
			if (Image == null) return false;
			pixels = new int[Size.X * Size.Y];
			var data = Image.LockBits(new SD.Rectangle(0, 0, Size.X, Size.Y), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
			Marshal.Copy(data.Scan0, pixels, 0, pixels.Length);
			Image.UnlockBits(data);
			info = new TextureLockInfo(pixels, Size.X, Size.Y);
			return true;
		}

		/// <summary>Writes the pixels back.</summary>
		public void Unlock()
		{
			if (pixels == null) return;
			var data = Image.LockBits(new SD.Rectangle(0, 0, Size.X, Size.Y), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
			Marshal.Copy(pixels, 0, data.Scan0, pixels.Length);
			Image.UnlockBits(data);
			pixels = null;
		}
	}

	/// <summary>The pixels of a locked texture (ARGB).</summary>
	public struct TextureLockInfo
	{
		readonly int[] pixels;
		readonly int width, height;

		internal TextureLockInfo(int[] pixels, int width, int height)
		{
			this.pixels = pixels;
			this.width = width;
			this.height = height;
		}

		public void FillRectangle(RectI rect, Color color)
		{
			FillRectangle(rect, (uint)(((int)(color.A * 255) & 255) << 24 | ((int)(color.R * 255) & 255) << 16 | ((int)(color.G * 255) & 255) << 8 | (int)(color.B * 255) & 255));
		}

		public void FillRectangle(RectI rect, uint argb)
		{
			if (pixels == null) return;
			for (int y = Math.Max(0, rect.Y); y < Math.Min(height, rect.Y + rect.Height); y++)
				for (int x = Math.Max(0, rect.X); x < Math.Min(width, rect.X + rect.Width); x++)
					pixels[y * width + x] = (int)argb;
		}

		public void FillPoint(int x, int y, uint argb)
		{
			FillRectangle(new RectI(x, y, 1, 1), argb);
		}
	}

	/// <summary>A font of the game (drawn with a system font of FontSize pixels).</summary>
	public class Font
	{
		internal Font(int size) { FontSize = size; }

		public int FontSize { get; private set; }

		/// <summary>Width of the text in pixels.</summary>
		public int GetTextLength(string text)
		{
			return (int)Math.Ceiling(GraphicsManager.Measure(text ?? "", FontSize).Width);
		}
	}
}
