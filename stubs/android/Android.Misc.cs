// Stand-in for the smaller Android namespaces the app uses: Android.Net (Uri, connectivity),
// Android.Locations, Android.Telephony, Android.Text, Android.Provider, Android.Database (cursors)
// and Android.Media (sounds, EXIF).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Host;

namespace Android.Net
{
	public class Uri : Java.Lang.Object
	{
		readonly string text;
		Uri(string text) { this.text = text; }

		public static Uri Parse(string uriString) => new Uri(uriString);
		public static Uri WithAppendedPath(Uri baseUri, string pathSegment) =>
			new Uri(baseUri.text.TrimEnd('/') + "/" + System.Uri.EscapeDataString(pathSegment));

		/// <summary>"host" of "content://host/path".</summary>
		internal string Authority
		{
			get
			{
				int i = text.IndexOf("://");
				return i < 0 ? null : text.Substring(i + 3).Split('/', '?', '#')[0];
			}
		}

		public override string ToString() => text;
	}

	public enum ConnectivityType { Mobile = 0, Wifi = 1 }

	public class NetworkInfo : Java.Lang.Object
	{
		internal NetworkInfo() { }
		public ConnectivityType Type => ConnectivityType.Wifi;
		public bool IsConnectedOrConnecting => true;
	}

	public class ConnectivityManager : Java.Lang.Object
	{
		public const string ConnectivityAction = "android.net.conn.CONNECTIVITY_CHANGE";
		internal const string ExtraNoConnectivity = "noConnectivity";
		/// <summary>The Wi-Fi network while the device's network is on, else null.</summary>
		public NetworkInfo ActiveNetworkInfo => Device.Current.NetworkOn ? new NetworkInfo() : null;
	}
}

namespace Android.Locations
{
	public class Location : Java.Lang.Object
	{
		internal Location() { }
		public double Latitude { get; internal set; }
		public double Longitude { get; internal set; }
		public float Accuracy { get; internal set; }
		public double Altitude { get; internal set; }
		public float Bearing { get; internal set; }
		public float Speed { get; internal set; }
	}
}

namespace Android.Telephony
{
	public static class PhoneNumberUtils
	{
		static readonly Java.Util.Regex.Pattern Global = Java.Util.Regex.Pattern.Compile("[\\+]?[0-9.-]+");

		/// <summary>As android.telephony.PhoneNumberUtils: an optional "+", then digits, dots and dashes only.</summary>
		public static bool IsGlobalPhoneNumber(string phoneNumber) => !string.IsNullOrEmpty(phoneNumber) && Global.Matcher(phoneNumber).Matches();
	}
}

namespace Android.Text
{
	[Flags]
	public enum InputTypes { ClassNumber = 2 }
}

namespace Android.Text.Method
{
	/// <summary>The app imports this namespace and uses nothing in it.</summary>
	public class PasswordTransformationMethod : Java.Lang.Object
	{
		PasswordTransformationMethod() { }
	}
}

namespace Android.Provider
{
	/// <summary>The app imports this namespace and uses nothing in it.</summary>
	public static class Settings { }
}

namespace Android.Database
{
	public class CursorIndexOutOfBoundsException : Java.Lang.Exception
	{
		public CursorIndexOutOfBoundsException(string message) : base(message) { }
	}

	public interface ICursor : Android.Runtime.IJavaObject
	{
		bool MoveToLast();
		int GetColumnIndex(string columnName);
		string GetString(int columnIndex);
	}

	/// <summary>A cursor over rows kept in memory, as android.database.MatrixCursor.</summary>
	public class MatrixCursor : Java.Lang.Object, ICursor
	{
		readonly string[] columns;
		readonly List<object[]> rows = new List<object[]>();
		int position = -1;

		public MatrixCursor(string[] columnNames) { columns = columnNames; }

		public void AddRow(System.Collections.IEnumerable columnValues)
		{
			var row = columnValues.Cast<object>().ToArray();
			if (row.Length != columns.Length) throw new ArgumentException("columnNames.length = " + columns.Length + ", columnValues.size() = " + row.Length);
			rows.Add(row);
		}

		public bool MoveToLast()
		{
			position = rows.Count - 1;
			return position >= 0;
		}

		public int GetColumnIndex(string columnName) => Array.IndexOf(columns, columnName);

		public string GetString(int columnIndex)
		{
			if (position < 0 || position >= rows.Count) throw new CursorIndexOutOfBoundsException("Index " + position + " requested, with a size of " + rows.Count);
			return rows[position][columnIndex]?.ToString();
		}
	}
}

namespace Android.Database.Sqlite
{
	/// <summary>The app imports this namespace and uses nothing in it.</summary>
	public class SQLiteException : Java.Lang.Exception
	{
		SQLiteException(string message) : base(message) { }
	}
}

namespace Android.Media
{
	public enum RingtoneType { Notification = 2 }

	/// <summary>The EXIF orientation values.</summary>
	public enum Orientation { Normal = 1, Rotate180 = 3, Rotate90 = 6, Rotate270 = 8 }

	public static class RingtoneManager
	{
		public static Android.Net.Uri GetDefaultUri(RingtoneType type) => Android.Net.Uri.Parse("content://settings/system/notification_sound");
	}

	/// <summary>Named by the app (an alias in Ctrl.cs) and not used.</summary>
	public class AudioManager : Java.Lang.Object
	{
		AudioManager() { }
	}

	/// <summary>Plays a raw resource: the device logs "sound: NAME".</summary>
	public class MediaPlayer : Java.Lang.Object
	{
		readonly string name;
		MediaPlayer(string name) { this.name = name; }
		public static MediaPlayer Create(Context context, int resid)
		{
			var name = Device.Current.Res.Name("Raw", resid);
			return name == null ? null : new MediaPlayer(name);
		}
		public event EventHandler Completion;
		/// <summary>The sound is written to the log and has then played to its end.</summary>
		public void Start()
		{
			Device.Current.Write("sound: " + name);
			Completion?.Invoke(this, EventArgs.Empty);
		}
		public void Release() { }
	}

	/// <summary>Reads the orientation tag of a JPEG's EXIF block.</summary>
	public class ExifInterface : Java.Lang.Object
	{
		public const string TagOrientation = "Orientation";
		readonly int orientation;

		public ExifInterface(string filename) { orientation = ReadOrientation(File.ReadAllBytes(filename)); }

		public string GetAttribute(string tag) => tag == TagOrientation && orientation > 0 ? orientation.ToString() : null;

		static int ReadOrientation(byte[] b)
		{
			if (b.Length < 4 || b[0] != 0xFF || b[1] != 0xD8) return 0;
			int p = 2;
			while (p + 4 <= b.Length && b[p] == 0xFF)
			{
				int marker = b[p + 1], len = (b[p + 2] << 8) | b[p + 3];
				if (marker == 0xE1 && p + 10 <= b.Length && System.Text.Encoding.ASCII.GetString(b, p + 4, 4) == "Exif")
				{
					int tiff = p + 10;
					bool le = b[tiff] == 'I';
					int U16(int o) => le ? b[o] | (b[o + 1] << 8) : (b[o] << 8) | b[o + 1];
					int U32(int o) => le ? U16(o) | (U16(o + 2) << 16) : (U16(o) << 16) | U16(o + 2);
					int ifd = tiff + U32(tiff + 4), n = U16(ifd);
					for (int i = 0; i < n; i++)
					{
						int e = ifd + 2 + i * 12;
						if (U16(e) == 0x0112) return U16(e + 8);
					}
					return 0;
				}
				if (marker == 0xDA) break;
				p += 2 + len;
			}
			return 0;
		}
	}
}
