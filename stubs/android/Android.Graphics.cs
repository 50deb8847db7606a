// Stand-in for Android.Graphics (+ .Drawables, .Drawables.Shapes): colours, typefaces, and bitmaps
// with real PNG/JPEG decoding (StbImageSharp), scaling, matrix rotation and PNG/JPEG encoding
// (StbImageWriteSharp).
using System;
using System.Globalization;
using System.IO;

namespace Android.Graphics
{
	public struct Color
	{
		readonly uint argb;
		public Color(int argb) { this.argb = (uint)argb; }
		public Color(int r, int g, int b, int a = 255) { argb = (uint)(((a & 255) << 24) | ((r & 255) << 16) | ((g & 255) << 8) | (b & 255)); }

		public byte A => (byte)(argb >> 24);
		public byte R => (byte)(argb >> 16);
		public byte G => (byte)(argb >> 8);
		public byte B => (byte)argb;
		public int ToArgb() => (int)argb;
		public static implicit operator int(Color c) => c.ToArgb();
		public static bool operator ==(Color a, Color b) => a.argb == b.argb;
		public static bool operator !=(Color a, Color b) => a.argb != b.argb;
		public override bool Equals(object o) => o is Color c && c.argb == argb;
		public override int GetHashCode() => (int)argb;
		public override string ToString() => A == 255 ? $"#{R:X2}{G:X2}{B:X2}" : $"#{A:X2}{R:X2}{G:X2}{B:X2}";

		public static Color Argb(int alpha, int red, int green, int blue) => new Color(red, green, blue, alpha);
		public static Color Rgb(int red, int green, int blue) => new Color(red, green, blue);

		/// <summary>"#RRGGBB", "#AARRGGBB" or a colour name, as android.graphics.Color.parseColor.</summary>
		public static Color ParseColor(string colorString)
		{
			if (colorString.StartsWith("#"))
			{
				var v = uint.Parse(colorString.Substring(1), NumberStyles.HexNumber);
				if (colorString.Length == 7) return new Color((int)(v | 0xFF000000));
				if (colorString.Length == 9) return new Color((int)v);
			}
			else
				switch (colorString.ToLowerInvariant())
				{
					case "black": return Black;
					case "white": return White;
					case "red": return Red;
					case "green": return Green;
					case "blue": return Blue;
					case "yellow": return Yellow;
					case "gray": case "grey": return Gray;
					case "transparent": return Transparent;
				}
			throw new ArgumentException("Unknown color");
		}

		public static Color Black => new Color(0, 0, 0);
		public static Color White => new Color(255, 255, 255);
		public static Color Red => new Color(255, 0, 0);
		public static Color Green => new Color(0, 255, 0);
		public static Color Blue => new Color(0, 0, 255);
		public static Color Yellow => new Color(255, 255, 0);
		public static Color Gray => new Color(136, 136, 136);
		public static Color Transparent => new Color(0, 0, 0, 0);
	}

	public enum TypefaceStyle { Normal = 0, Bold = 1, Italic = 2, BoldItalic = 3 }

	public sealed class Typeface : Java.Lang.Object
	{
		Typeface(string name) { Name = name; }
		public string Name { get; }
		public static readonly Typeface Default = new Typeface("sans-serif");
		public static readonly Typeface SansSerif = new Typeface("sans-serif");
		public static readonly Typeface Serif = new Typeface("serif");
		public static readonly Typeface Monospace = new Typeface("monospace");
	}

	/// <summary>An affine transform, as android.graphics.Matrix for the operations the app uses.</summary>
	public class Matrix : Java.Lang.Object
	{
		// x' = A*x + B*y + C ; y' = D*x + E*y + F
		internal double A = 1, B, C, D, E = 1, F;

		public bool PostRotate(float degrees)
		{
			double r = degrees * Math.PI / 180, cos = Math.Round(Math.Cos(r), 12), sin = Math.Round(Math.Sin(r), 12);
			(A, B, C, D, E, F) = (cos * A - sin * D, cos * B - sin * E, cos * C - sin * F, sin * A + cos * D, sin * B + cos * E, sin * C + cos * F);
			return true;
		}

		public bool PostScale(float sx, float sy)
		{
			(A, B, C, D, E, F) = (A * sx, B * sx, C * sx, D * sy, E * sy, F * sy);
			return true;
		}
	}

	public class Bitmap : Java.Lang.Object
	{
		public enum CompressFormat { Jpeg = 0, Png = 1, Webp = 2 }

		/// <summary>Pixels as RGBA bytes, row by row.</summary>
		internal readonly byte[] Pixels;
		public int Width { get; }
		public int Height { get; }
		public bool IsRecycled { get; private set; }

		internal Bitmap(int width, int height, byte[] pixels = null)
		{
			Width = width; Height = height;
			Pixels = pixels ?? new byte[width * height * 4];
		}

		public void Recycle() => IsRecycled = true;

		public int GetPixel(int x, int y)
		{
			int i = (y * Width + x) * 4;
			return Color.Argb(Pixels[i + 3], Pixels[i], Pixels[i + 1], Pixels[i + 2]);
		}

		public bool Compress(CompressFormat format, int quality, Stream stream)
		{
			var writer = new StbImageWriteSharp.ImageWriter();
			if (format == CompressFormat.Jpeg)
				writer.WriteJpg(Pixels, Width, Height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream, quality);
			else
				writer.WritePng(Pixels, Width, Height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
			return true;
		}

		public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
		{
			var m = new Matrix();
			m.PostScale((float)dstWidth / src.Width, (float)dstHeight / src.Height);
			return Transform(src, 0, 0, src.Width, src.Height, m, dstWidth, dstHeight);
		}

		/// <summary>The part (x, y, width, height) of source, transformed by m; the result's size is the transformed bounds.</summary>
		public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
		{
			double[] xs = { 0, width, 0, width }, ys = { 0, 0, height, height };
			double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
			for (int i = 0; i < 4; i++)
			{
				double tx = m.A * xs[i] + m.B * ys[i] + m.C, ty = m.D * xs[i] + m.E * ys[i] + m.F;
				minX = Math.Min(minX, tx); maxX = Math.Max(maxX, tx); minY = Math.Min(minY, ty); maxY = Math.Max(maxY, ty);
			}
			var shifted = new Matrix { A = m.A, B = m.B, C = m.C - minX, D = m.D, E = m.E, F = m.F - minY };
			return Transform(source, x, y, width, height, shifted, (int)Math.Round(maxX - minX), (int)Math.Round(maxY - minY));
		}

		/// <summary>Fills each target pixel from the source pixel its centre maps back to (nearest neighbour).</summary>
		static Bitmap Transform(Bitmap src, int x0, int y0, int width, int height, Matrix m, int w, int h)
		{
			var dst = new Bitmap(Math.Max(w, 1), Math.Max(h, 1));
			double det = m.A * m.E - m.B * m.D;
			for (int y = 0; y < dst.Height; y++)
				for (int x = 0; x < dst.Width; x++)
				{
					double px = x + 0.5 - m.C, py = y + 0.5 - m.F;
					int sx = (int)Math.Floor((m.E * px - m.B * py) / det), sy = (int)Math.Floor((-m.D * px + m.A * py) / det);
					if (sx < 0 || sy < 0 || sx >= width || sy >= height) continue;
					Buffer.BlockCopy(src.Pixels, ((y0 + sy) * src.Width + x0 + sx) * 4, dst.Pixels, (y * dst.Width + x) * 4, 4);
				}
			return dst;
		}
	}

	public static class BitmapFactory
	{
		public class Options : Java.Lang.Object
		{
			public bool InJustDecodeBounds { get; set; }
			public int InSampleSize { get; set; }
			public int OutWidth { get; set; }
			public int OutHeight { get; set; }
		}

		public static Bitmap DecodeFile(string pathName) => DecodeFile(pathName, null);
		public static Bitmap DecodeFile(string pathName, Options opts) => File.Exists(pathName) ? Decode(File.ReadAllBytes(pathName), opts) : null;
		public static Bitmap DecodeByteArray(byte[] data, int offset, int length) => DecodeByteArray(data, offset, length, null);

		public static Bitmap DecodeByteArray(byte[] data, int offset, int length, Options opts)
		{
			var bytes = new byte[length];
			Array.Copy(data, offset, bytes, 0, length);
			return Decode(bytes, opts);
		}

		/// <summary>Null when the data is no image, as on Android.</summary>
		static Bitmap Decode(byte[] data, Options opts)
		{
			StbImageSharp.ImageResult img;
			try { img = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
			catch (Exception) { return null; }
			int n = opts != null && opts.InSampleSize > 1 ? opts.InSampleSize : 1;
			if (opts != null) { opts.OutWidth = img.Width / n; opts.OutHeight = img.Height / n; }
			if (opts != null && opts.InJustDecodeBounds) return null;
			var bmp = new Bitmap(img.Width, img.Height, img.Data);
			return n > 1 ? Bitmap.CreateScaledBitmap(bmp, img.Width / n, img.Height / n, false) : bmp;
		}
	}
}

namespace Android.Graphics.Drawables
{
	public abstract class Drawable : Java.Lang.Object { }

	public class ColorDrawable : Drawable
	{
		public ColorDrawable(Color color) { Color = color; }
		public Color Color { get; set; }
	}

	public class TransitionDrawable : Drawable
	{
		public TransitionDrawable(Drawable[] layers) { Layers = layers; }
		internal Drawable[] Layers { get; }
	}
}

namespace Android.Graphics.Drawables.Shapes
{
	public class RectShape : Java.Lang.Object { }
}
