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
		Color(uint argb) { this.argb = argb; }

		public byte A => (byte)(argb >> 24);
		public byte R => (byte)(argb >> 16);
		public byte G => (byte)(argb >> 8);
		public byte B => (byte)argb;
		public override string ToString() => A == 255 ? $"#{R:X2}{G:X2}{B:X2}" : $"#{A:X2}{R:X2}{G:X2}{B:X2}";

		public static Color Argb(int alpha, int red, int green, int blue) =>
			new Color((uint)(((alpha & 255) << 24) | ((red & 255) << 16) | ((green & 255) << 8) | (blue & 255)));

		/// <summary>"#RRGGBB" or "#AARRGGBB", as android.graphics.Color.parseColor.</summary>
		public static Color ParseColor(string colorString)
		{
			var v = uint.Parse(colorString.Substring(1), NumberStyles.HexNumber);
			return colorString.Length == 7 ? new Color(v | 0xFF000000) : colorString.Length == 9 ? new Color(v) : throw new ArgumentException("Unknown color");
		}

		public static Color Black => Argb(255, 0, 0, 0);
		public static Color White => Argb(255, 255, 255, 255);
	}

	public enum TypefaceStyle { Normal = 0, BoldItalic = 3 }

	public sealed class Typeface : Java.Lang.Object
	{
		Typeface() { }
		public static readonly Typeface SansSerif = new Typeface();
		public static readonly Typeface Serif = new Typeface();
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

		internal void PostScale(double sx, double sy)
		{
			(A, B, C, D, E, F) = (A * sx, B * sx, C * sx, D * sy, E * sy, F * sy);
		}
	}

	public class Bitmap : Java.Lang.Object
	{
		public enum CompressFormat { Png = 1 }

		/// <summary>Pixels as RGBA bytes, row by row.</summary>
		internal readonly byte[] Pixels;
		public int Width { get; }
		public int Height { get; }

		internal Bitmap(int width, int height, byte[] pixels = null)
		{
			Width = width; Height = height;
			Pixels = pixels ?? new byte[width * height * 4];
		}

		/// <summary>Writes the pixels as a PNG (lossless: quality plays no part, as on Android).</summary>
		public bool Compress(CompressFormat format, int quality, Stream stream)
		{
			new StbImageWriteSharp.ImageWriter().WritePng(Pixels, Width, Height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
			return true;
		}

		public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
		{
			var m = new Matrix();
			m.PostScale((double)dstWidth / src.Width, (double)dstHeight / src.Height);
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
		public class Options : Java.Lang.Object { }

		public static Bitmap DecodeFile(string pathName, Options opts) => File.Exists(pathName) ? Decode(File.ReadAllBytes(pathName)) : null;

		public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
		{
			var bytes = new byte[length];
			Array.Copy(data, offset, bytes, 0, length);
			return Decode(bytes);
		}

		/// <summary>Null when the data is no PNG/JPEG/... image, as on Android.</summary>
		static Bitmap Decode(byte[] data)
		{
			try
			{
				var img = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
				return new Bitmap(img.Width, img.Height, img.Data);
			}
			catch (Exception) { return null; }
		}
	}
}

namespace Android.Graphics.Drawables
{
	public abstract class Drawable : Java.Lang.Object { }

	public class ColorDrawable : Drawable
	{
		public ColorDrawable(Color color) { Color = color; }
		internal Color Color { get; }
	}

	/// <summary>Named by the app (an alias in MessageLogActivity.cs) and not used.</summary>
	public class TransitionDrawable : Drawable { }
}

namespace Android.Graphics.Drawables.Shapes
{
	/// <summary>The app imports this namespace and uses nothing in it.</summary>
	public class RectShape : Java.Lang.Object { }
}
