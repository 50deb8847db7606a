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

		public string Scheme => text.Contains(':') ? text.Substring(0, text.IndexOf(':')) : null;
		public string SchemeSpecificPart => text.Contains(':') ? text.Substring(text.IndexOf(':') + 1) : text;
		string Hierarchical => SchemeSpecificPart.StartsWith("//") ? SchemeSpecificPart.Substring(2).Split('?', '#')[0] : null;
		public string Authority => Hierarchical?.Split('/')[0];
		public string Host => Authority?.Split('@').Last().Split(':')[0];
		public string Path => Hierarchical == null ? null : Hierarchical.Substring(Authority.Length);
		public IList<string> PathSegments => (Path ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries).Select(System.Uri.UnescapeDataString).ToList();
		public string LastPathSegment => PathSegments.LastOrDefault();
		public override string ToString() => text;
		public override bool Equals(object o) => o is Uri u && u.text == text;
		public override int GetHashCode() => text.GetHashCode();
	}

	public enum ConnectivityType { Mobile = 0, Wifi = 1 }

	public class NetworkInfo : Java.Lang.Object
	{
		internal NetworkInfo(ConnectivityType type) { Type = type; }
		public ConnectivityType Type { get; }
		public string TypeName => Type == ConnectivityType.Wifi ? "WIFI" : "MOBILE";
		public bool IsConnected => true;
		public bool IsConnectedOrConnecting => true;
		public bool IsAvailable => true;
	}

	public class ConnectivityManager : Java.Lang.Object
	{
		public const string ConnectivityAction = "android.net.conn.CONNECTIVITY_CHANGE";
		public const string ExtraNoConnectivity = "noConnectivity";
		/// <summary>The Wi-Fi network while the device's network is on, else null.</summary>
		public NetworkInfo ActiveNetworkInfo => Device.Current.NetworkOn ? new NetworkInfo(ConnectivityType.Wifi) : null;
	}
}

namespace Android.Locations
{
	public class Location : Java.Lang.Object
	{
		public Location(string provider) { Provider = provider; }
		public string Provider { get; }
		public double Latitude { get; set; }
		public double Longitude { get; set; }
		public float Accuracy { get; set; }
		public double Altitude { get; set; }
		public float Bearing { get; set; }
		public float Speed { get; set; }
		public long Time { get; set; }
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
	public enum InputTypes
	{
		Null = 0, ClassText = 1, ClassNumber = 2, ClassPhone = 3, ClassDatetime = 4,
		NumberFlagDecimal = 8192, TextVariationPassword = 128, TextVariationEmailAddress = 32, NumberVariationPassword = 16
	}
}

namespace Android.Text.Method
{
	public class PasswordTransformationMethod : Java.Lang.Object
	{
		public static PasswordTransformationMethod Instance { get; } = new PasswordTransformationMethod();
	}
}

namespace Android.Provider
{
	public static class Settings
	{
		public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";

		public static class Secure
		{
			public const string AndroidId = "android_id";

			/// <summary>Only android_id is known: 16 hex digits made once for the device's data folder.</summary>
			public static string GetString(ContentResolver resolver, string name)
			{
				if (name != AndroidId) return null;
				var file = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), ".android_id");
				if (!File.Exists(file))
					File.WriteAllText(file, Guid.NewGuid().ToString("N").Substring(0, 16));
				return File.ReadAllText(file).Trim();
			}
		}
	}
}

namespace Android.Database
{
	public class CursorIndexOutOfBoundsException : Java.Lang.Exception
	{
		public CursorIndexOutOfBoundsException(string message) : base(message) { }
	}

	public interface ICursor : Android.Runtime.IJavaObject
	{
		int Count { get; }
		int Position { get; }
		int ColumnCount { get; }
		string[] GetColumnNames();
		bool IsClosed { get; }
		bool MoveToFirst();
		bool MoveToLast();
		bool MoveToNext();
		bool MoveToPosition(int position);
		int GetColumnIndex(string columnName);
		int GetColumnIndexOrThrow(string columnName);
		string GetString(int columnIndex);
		int GetInt(int columnIndex);
		long GetLong(int columnIndex);
		double GetDouble(int columnIndex);
		bool IsNull(int columnIndex);
		void Close();
	}

	/// <summary>A cursor over rows kept in memory, as android.database.MatrixCursor.</summary>
	public class MatrixCursor : Java.Lang.Object, ICursor
	{
		readonly string[] columns;
		readonly List<object[]> rows = new List<object[]>();

		public MatrixCursor(string[] columnNames) { columns = columnNames; }
		public MatrixCursor(string[] columnNames, int initialCapacity) : this(columnNames) { }

		public void AddRow(System.Collections.IEnumerable columnValues)
		{
			var row = columnValues.Cast<object>().ToArray();
			if (row.Length != columns.Length) throw new ArgumentException("columnNames.length = " + columns.Length + ", columnValues.size() = " + row.Length);
			rows.Add(row);
		}

		public int Count => rows.Count;
		public int Position { get; private set; } = -1;
		public int ColumnCount => columns.Length;
		public string[] GetColumnNames() => columns;
		public bool IsClosed { get; private set; }
		public bool MoveToPosition(int position)
		{
			Position = Math.Max(-1, Math.Min(position, rows.Count));
			return Position >= 0 && Position < rows.Count;
		}
		public bool MoveToFirst() => MoveToPosition(0);
		public bool MoveToLast() => MoveToPosition(rows.Count - 1);
		public bool MoveToNext() => MoveToPosition(Position + 1);
		public int GetColumnIndex(string columnName) => Array.IndexOf(columns, columnName);
		public int GetColumnIndexOrThrow(string columnName)
		{
			int i = GetColumnIndex(columnName);
			return i >= 0 ? i : throw new ArgumentException("column '" + columnName + "' does not exist");
		}

		object Value(int column)
		{
			if (Position < 0 || Position >= rows.Count) throw new CursorIndexOutOfBoundsException("Index " + Position + " requested, with a size of " + rows.Count);
			return rows[Position][column];
		}

		public string GetString(int columnIndex) => Value(columnIndex) is object v ? Convert.ToString(v is Java.Lang.Object j ? j.ToString() : v, System.Globalization.CultureInfo.InvariantCulture) : null;
		public int GetInt(int columnIndex) => Convert.ToInt32(GetString(columnIndex) ?? "0", System.Globalization.CultureInfo.InvariantCulture);
		public long GetLong(int columnIndex) => Convert.ToInt64(GetString(columnIndex) ?? "0", System.Globalization.CultureInfo.InvariantCulture);
		public double GetDouble(int columnIndex) => Convert.ToDouble(GetString(columnIndex) ?? "0", System.Globalization.CultureInfo.InvariantCulture);
		public bool IsNull(int columnIndex) => Value(columnIndex) == null;
		public void Close() => IsClosed = true;
	}
}

namespace Android.Database.Sqlite
{
	public class SQLiteException : Java.Lang.Exception
	{
		public SQLiteException(string message) : base(message) { }
	}
}

namespace Android.Media
{
	public enum RingtoneType { Ringtone = 1, Notification = 2, Alarm = 4, All = 7 }

	public enum Orientation { Undefined = 0, Normal = 1, FlipHorizontal = 2, Rotate180 = 3, FlipVertical = 4, Transpose = 5, Rotate90 = 6, Transverse = 7, Rotate270 = 8 }

	public static class RingtoneManager
	{
		public static Android.Net.Uri GetDefaultUri(RingtoneType type) =>
			Android.Net.Uri.Parse("content://settings/system/" + (type == RingtoneType.Notification ? "notification_sound" : type == RingtoneType.Alarm ? "alarm_alert" : "ringtone"));
	}

	public class AudioManager : Java.Lang.Object { }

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
		public bool IsPlaying { get; private set; }
		public void Start() { IsPlaying = true; Device.Current.Write("sound: " + name); }
		public void Stop() => IsPlaying = false;
		public void Release() => IsPlaying = false;
	}

	/// <summary>Reads the orientation tag of a JPEG's EXIF block.</summary>
	public class ExifInterface : Java.Lang.Object
	{
		public const string TagOrientation = "Orientation";
		readonly int orientation;

		public ExifInterface(string filename) { orientation = ReadOrientation(File.ReadAllBytes(filename)); }

		public string GetAttribute(string tag) => tag == TagOrientation && orientation > 0 ? orientation.ToString() : null;
		public int GetAttributeInt(string tag, int defaultValue) => tag == TagOrientation && orientation > 0 ? orientation : defaultValue;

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
