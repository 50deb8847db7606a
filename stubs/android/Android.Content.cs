// Stand-in for Android.Content (Context, Intent, receivers, the content resolver and providers,
// the clipboard, shared preferences), Android.Content.PM and Android.Content.Res.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.Database;
using Android.Host;
using Android.OS;
using Android.Views;

namespace Android.Content
{
	public abstract class Context : Java.Lang.Object
	{
		public const string NotificationService = "notification";
		public const string ConnectivityService = "connectivity";
		public const string ClipboardService = "clipboard";
		public const string LocationService = "location";
		public const string LayoutInflaterService = "layout_inflater";

		internal static Device Host => Device.Current;

		public virtual void StartActivity(Intent intent) => Host.StartActivity(this, intent, -1);
		public void StartActivity(Type type) => StartActivity(new Intent(this, type));
		public virtual ComponentName StartService(Intent service) => Host.StartService(service);
		public virtual bool StopService(Intent service) => Host.StopService(service);
		public virtual bool BindService(Intent service, IServiceConnection conn, Bind flags) => Host.BindService(service, conn, flags);
		public virtual void UnbindService(IServiceConnection conn) => Host.UnbindService(conn);
		public virtual Java.Lang.Object GetSystemService(string name) => Host.GetSystemService(name);
		public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) => Host.RegisterReceiver(this, receiver, filter);
		public void UnregisterReceiver(BroadcastReceiver receiver) => Host.UnregisterReceiver(receiver);
		public void SendBroadcast(Intent intent) => Host.SendBroadcast(intent);
		public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Open(name);
		public ContentResolver ContentResolver => Host.ContentResolver;
		public Resources Resources => Host.Resources;
		public PackageManager PackageManager => Host.PackageManager;
		public string PackageName => Host.PackageName;
		public Context ApplicationContext => Application.Context;
		public string GetString(int resId) => Resources.GetString(resId);
	}

	public enum FileCreationMode { Private = 0, Append = 32768 }

	[Flags]
	public enum Bind { AutoCreate = 1, DebugUnbind = 2, NotForeground = 4, AboveClient = 8, Important = 64 }

	[Flags]
	public enum ActivityFlags
	{
		NoHistory = 0x40000000, SingleTop = 0x20000000, NewTask = 0x10000000, ClearTop = 0x04000000,
		ReorderToFront = 0x00020000, ClearTask = 0x00008000
	}

	public class ComponentName : Java.Lang.Object
	{
		public ComponentName(string pkg, string cls) { PackageName = pkg; ClassName = cls; }
		public ComponentName(Context pkg, Type cls) : this(Device.Current?.PackageName, cls.FullName) { Type = cls; }
		internal Type Type { get; }
		public string PackageName { get; }
		public string ClassName { get; }
		public override string ToString() => "ComponentInfo{" + PackageName + "/" + ClassName + "}";
	}

	public interface IServiceConnection : Android.Runtime.IJavaObject
	{
		void OnServiceConnected(ComponentName name, IBinder service);
		void OnServiceDisconnected(ComponentName name);
	}

	public class Intent : Java.Lang.Object
	{
		public const string ActionMain = "android.intent.action.MAIN";
		public const string ActionView = "android.intent.action.VIEW";
		public const string ActionDial = "android.intent.action.DIAL";
		public const string ActionCall = "android.intent.action.CALL";
		public const string ActionSend = "android.intent.action.SEND";
		public const string ActionSendto = "android.intent.action.SENDTO";
		public const string ActionChooser = "android.intent.action.CHOOSER";
		public const string CategoryLauncher = "android.intent.category.LAUNCHER";
		public const string ExtraEmail = "android.intent.extra.EMAIL";
		public const string ExtraSubject = "android.intent.extra.SUBJECT";
		public const string ExtraText = "android.intent.extra.TEXT";
		public const string ExtraIntent = "android.intent.extra.INTENT";
		public const string ExtraTitle = "android.intent.extra.TITLE";

		public Intent() { }
		public Intent(string action) { Action = action; }
		public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
		public Intent(Context packageContext, Type type) { Component = new ComponentName(packageContext, type); }
		public Intent(Intent o)
		{
			Action = o.Action; Data = o.Data; Type = o.Type; Component = o.Component; Flags = o.Flags;
			Categories.AddRange(o.Categories); extras = o.extras == null ? null : new Bundle(o.extras);
		}

		Bundle extras;
		public string Action { get; set; }
		public Android.Net.Uri Data { get; set; }
		public string Type { get; set; }
		public ComponentName Component { get; set; }
		public ActivityFlags Flags { get; set; }
		public List<string> Categories { get; } = new List<string>();
		public Bundle Extras => extras;
		Bundle E => extras ??= new Bundle();

		public Intent SetAction(string action) { Action = action; return this; }
		public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
		public Intent SetType(string type) { Type = type; return this; }
		public Intent SetClass(Context packageContext, Type cls) { Component = new ComponentName(packageContext, cls); return this; }
		public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
		public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
		public Intent AddCategory(string category) { Categories.Add(category); return this; }
		public Intent PutExtras(Bundle b) { foreach (var kv in b.Values) E.Values[kv.Key] = kv.Value; return this; }
		public Intent PutExtra(string name, string value) { E.Values[name] = value; return this; }
		public Intent PutExtra(string name, string[] value) { E.Values[name] = value; return this; }
		public Intent PutExtra(string name, int value) { E.Values[name] = value; return this; }
		public Intent PutExtra(string name, long value) { E.Values[name] = value; return this; }
		public Intent PutExtra(string name, bool value) { E.Values[name] = value; return this; }
		public Intent PutExtra(string name, double value) { E.Values[name] = value; return this; }
		public Intent PutExtra(string name, Java.Lang.Object value) { E.Values[name] = value; return this; }
		public bool HasExtra(string name) => extras != null && extras.ContainsKey(name);
		public string GetStringExtra(string name) => extras?.GetString(name);
		public string[] GetStringArrayExtra(string name) => extras?.GetStringArray(name);
		public int GetIntExtra(string name, int defaultValue) => extras == null ? defaultValue : extras.GetInt(name, defaultValue);
		public long GetLongExtra(string name, long defaultValue) => extras == null ? defaultValue : extras.GetLong(name, defaultValue);
		public bool GetBooleanExtra(string name, bool defaultValue) => extras == null ? defaultValue : extras.GetBoolean(name, defaultValue);
		public double GetDoubleExtra(string name, double defaultValue) => extras == null ? defaultValue : extras.GetDouble(name, defaultValue);
		internal object GetExtra(string name) => extras != null && extras.Values.TryGetValue(name, out var v) ? v : null;

		public static Intent CreateChooser(Intent target, string title) =>
			new Intent(ActionChooser).PutExtra(ExtraIntent, target).PutExtra(ExtraTitle, title);

		/// <summary>A one-line description, as the device logs intents that leave the app.</summary>
		public override string ToString()
		{
			var parts = new List<string>();
			if (Action != null) parts.Add(Action);
			if (Data != null) parts.Add(Data.ToString());
			if (Type != null) parts.Add("type=" + Type);
			if (Component != null) parts.Add(Component.ClassName);
			if (extras != null)
				foreach (var kv in extras.Values)
					parts.Add(kv.Key + "=" + (kv.Value is string[] a ? string.Join(",", a) : kv.Value is Intent i ? "{" + i + "}" : kv.Value));
			return string.Join(" ", parts);
		}
	}

	public class IntentFilter : Java.Lang.Object
	{
		internal readonly List<string> Actions = new List<string>();
		public IntentFilter() { }
		public IntentFilter(string action) { Actions.Add(action); }
		public void AddAction(string action) => Actions.Add(action);
		public bool HasAction(string action) => Actions.Contains(action);
	}

	public abstract class BroadcastReceiver : Java.Lang.Object
	{
		public abstract void OnReceive(Context context, Intent intent);
	}

	public sealed class ClipData : Java.Lang.Object
	{
		public sealed class Item : Java.Lang.Object
		{
			internal Item(string text) { Text = text; }
			public string Text { get; }
		}

		readonly Item item;
		ClipData(string label, string text) { Label = label; item = new Item(text); }
		public string Label { get; }
		public int ItemCount => 1;
		public Item GetItemAt(int index) => index == 0 ? item : throw new IndexOutOfRangeException();
		public static ClipData NewPlainText(string label, string text) => new ClipData(label, text);
	}

	public class ClipboardManager : Java.Lang.Object
	{
		ClipData clip;
		public ClipData PrimaryClip
		{
			get => clip;
			set { clip = value; Device.Current?.Write("clipboard: " + value?.GetItemAt(0).Text); }
		}
		public bool HasPrimaryClip => clip != null;
	}

	public interface ISharedPreferences : Android.Runtime.IJavaObject
	{
		bool Contains(string key);
		string GetString(string key, string defValue);
		bool GetBoolean(string key, bool defValue);
		int GetInt(string key, int defValue);
		long GetLong(string key, long defValue);
		float GetFloat(string key, float defValue);
		ISharedPreferencesEditor Edit();
	}

	public interface ISharedPreferencesEditor : Android.Runtime.IJavaObject
	{
		ISharedPreferencesEditor PutString(string key, string value);
		ISharedPreferencesEditor PutBoolean(string key, bool value);
		ISharedPreferencesEditor PutInt(string key, int value);
		ISharedPreferencesEditor PutLong(string key, long value);
		ISharedPreferencesEditor PutFloat(string key, float value);
		ISharedPreferencesEditor Remove(string key);
		ISharedPreferencesEditor Clear();
		bool Commit();
		void Apply();
	}

	public class ContentValues : Java.Lang.Object
	{
		internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();
		public ContentValues() { }
		public ContentValues(int size) { }
		public ContentValues(ContentValues from) { foreach (var kv in from.Values) Values[kv.Key] = kv.Value; }
		public int Size() => Values.Count;
		public bool ContainsKey(string key) => Values.ContainsKey(key);
		public ICollection<string> KeySet() => Values.Keys;
		public void Put(string key, string value) => Values[key] = value;
		public void Put(string key, int value) => Values[key] = value;
		public void Put(string key, long value) => Values[key] = value;
		public void Put(string key, bool value) => Values[key] = value;
		public void Put(string key, double value) => Values[key] = value;
		public void Put(string key, byte[] value) => Values[key] = value;
		public string GetAsString(string key) => Values.TryGetValue(key, out var v) && v != null ? Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture) : null;
		public int? GetAsInteger(string key) => Values.TryGetValue(key, out var v) && v != null ? Convert.ToInt32(v) : (int?)null;
		public long? GetAsLong(string key) => Values.TryGetValue(key, out var v) && v != null ? Convert.ToInt64(v) : (long?)null;
		public bool? GetAsBoolean(string key) => Values.TryGetValue(key, out var v) && v != null ? Convert.ToBoolean(v) : (bool?)null;
		public byte[] GetAsByteArray(string key) => Values.TryGetValue(key, out var v) ? v as byte[] : null;
	}

	public static class ContentUris
	{
		public static Android.Net.Uri WithAppendedId(Android.Net.Uri contentUri, long id) => Android.Net.Uri.WithAppendedPath(contentUri, id.ToString());
		public static long ParseId(Android.Net.Uri contentUri) => long.Parse(contentUri.LastPathSegment);
	}

	public class UriMatcher : Java.Lang.Object
	{
		public const int NoMatch = -1;
		readonly int noMatch;
		readonly List<(string authority, string[] path, int code)> entries = new List<(string, string[], int)>();
		public UriMatcher(int code) { noMatch = code; }
		public void AddURI(string authority, string path, int code) => entries.Add((authority, (path ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries), code));

		/// <summary>Matches authority and path segments; "#" stands for a number, "*" for any text.</summary>
		public int Match(Android.Net.Uri uri)
		{
			var segs = uri.PathSegments;
			foreach (var e in entries)
				if (e.authority == uri.Authority && e.path.Length == segs.Count
					&& e.path.Select((p, i) => p == "*" || p == segs[i] || (p == "#" && segs[i].All(char.IsDigit))).All(x => x))
					return e.code;
			return noMatch;
		}
	}

	public abstract class ContentProvider : Java.Lang.Object
	{
		public Context Context { get; internal set; }
		public abstract bool OnCreate();
		public abstract ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder);
		public abstract string GetType(Android.Net.Uri uri);
		public abstract Android.Net.Uri Insert(Android.Net.Uri uri, ContentValues values);
		public abstract int Delete(Android.Net.Uri uri, string selection, string[] selectionArgs);
		public abstract int Update(Android.Net.Uri uri, ContentValues values, string selection, string[] selectionArgs);
	}

	/// <summary>Routes each call to the app's [ContentProvider] whose authority matches the URI.</summary>
	public class ContentResolver : Java.Lang.Object
	{
		readonly Dictionary<string, ContentProvider> providers = new Dictionary<string, ContentProvider>();
		readonly Dictionary<string, Type> types;

		internal ContentResolver(System.Reflection.Assembly app)
		{
			types = new Dictionary<string, Type>();
			foreach (var t in app.GetTypes())
				foreach (ContentProviderAttribute a in t.GetCustomAttributes(typeof(ContentProviderAttribute), false))
					foreach (var auth in a.Authorities) types[auth] = t;
		}

		ContentProvider Provider(Android.Net.Uri uri)
		{
			var auth = uri.Authority ?? "";
			lock (providers)
			{
				if (!providers.TryGetValue(auth, out var p))
				{
					if (!types.TryGetValue(auth, out var t))
						throw new Java.Lang.Exception("Unknown URL " + uri);
					p = (ContentProvider)Activator.CreateInstance(t);
					p.Context = Application.Context;
					p.OnCreate();
					providers[auth] = p;
				}
				return p;
			}
		}

		public Android.Net.Uri Insert(Android.Net.Uri url, ContentValues values) => Provider(url).Insert(url, values);
		public ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder) =>
			Provider(uri).Query(uri, projection, selection, selectionArgs, sortOrder);
		public int Delete(Android.Net.Uri url, string where, string[] selectionArgs) => Provider(url).Delete(url, where, selectionArgs);
		public int Update(Android.Net.Uri uri, ContentValues values, string where, string[] selectionArgs) => Provider(uri).Update(uri, values, where, selectionArgs);
		public string GetType(Android.Net.Uri url) => Provider(url).GetType(url);
	}
}

namespace Android.Content.PM
{
	[Flags]
	public enum ConfigChanges
	{
		Mcc = 1, Mnc = 2, Locale = 4, Touchscreen = 8, Keyboard = 16, KeyboardHidden = 32, Navigation = 64,
		Orientation = 128, ScreenLayout = 256, UiMode = 512, ScreenSize = 1024, SmallestScreenSize = 2048
	}

	public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1, User = 2, Behind = 3, Sensor = 4, Nosensor = 5 }

	public class PackageManager : Java.Lang.Object
	{
		public class NameNotFoundException : Java.Lang.Exception
		{
			public NameNotFoundException(string name) : base(name) { }
		}

		/// <summary>The stand-in phone has no app installed but this one.</summary>
		public Intent GetLaunchIntentForPackage(string packageName)
		{
			var host = Device.Current;
			if (packageName != host.PackageName) return null;
			return new Intent(Application.Context, host.MainActivity).SetAction(Intent.ActionMain).AddCategory(Intent.CategoryLauncher);
		}
	}
}

namespace Android.Content.Res
{
	/// <summary>Looks up the app's values/strings.xml, arrays.xml and colors.xml through its Resource ids.</summary>
	public class Resources : Java.Lang.Object
	{
		readonly ResourceTable table;
		internal Resources(ResourceTable table) { this.table = table; }
		public string GetString(int id) => table.String(id);
		public string[] GetStringArray(int id) => table.StringArray(id);
		public Android.Graphics.Color GetColor(int id) => table.Color(id);
	}
}

namespace Android.Host
{
	using Android.Content;

	/// <summary>Shared preferences kept as a JSON file shared_prefs/NAME.json in the app's data folder.</summary>
	internal sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
	{
		static readonly Dictionary<string, SharedPreferences> open = new Dictionary<string, SharedPreferences>();
		readonly string file;
		readonly Dictionary<string, object> values = new Dictionary<string, object>();

		SharedPreferences(string file)
		{
			this.file = file;
			if (System.IO.File.Exists(file))
				foreach (var kv in System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string[]>>(System.IO.File.ReadAllText(file)))
					values[kv.Key] = kv.Value[0] switch
					{
						"bool" => bool.Parse(kv.Value[1]),
						"int" => int.Parse(kv.Value[1]),
						"long" => long.Parse(kv.Value[1]),
						"float" => float.Parse(kv.Value[1], System.Globalization.CultureInfo.InvariantCulture),
						_ => (object)kv.Value[1]
					};
		}

		public static SharedPreferences Open(string name)
		{
			var file = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "shared_prefs", name + ".json");
			lock (open)
			{
				if (!open.TryGetValue(file, out var p)) open[file] = p = new SharedPreferences(file);
				return p;
			}
		}

		T Get<T>(string key, T defValue) { lock (values) return values.TryGetValue(key, out var v) && v is T t ? t : defValue; }
		public bool Contains(string key) { lock (values) return values.ContainsKey(key); }
		public string GetString(string key, string defValue) => Get(key, defValue);
		public bool GetBoolean(string key, bool defValue) => Get(key, defValue);
		public int GetInt(string key, int defValue) => Get(key, defValue);
		public long GetLong(string key, long defValue) => Get(key, defValue);
		public float GetFloat(string key, float defValue) => Get(key, defValue);
		public ISharedPreferencesEditor Edit() => new Editor(this);

		void Apply(Dictionary<string, object> changes, bool clear)
		{
			lock (values)
			{
				if (clear) values.Clear();
				foreach (var kv in changes)
					if (kv.Value == null) values.Remove(kv.Key); else values[kv.Key] = kv.Value;
				System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
				System.IO.File.WriteAllText(file, System.Text.Json.JsonSerializer.Serialize(values.ToDictionary(kv => kv.Key, kv => new[]
				{
					kv.Value is bool ? "bool" : kv.Value is int ? "int" : kv.Value is long ? "long" : kv.Value is float ? "float" : "string",
					Convert.ToString(kv.Value, System.Globalization.CultureInfo.InvariantCulture)
				})));
			}
		}

		sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
		{
			readonly SharedPreferences prefs;
			readonly Dictionary<string, object> changes = new Dictionary<string, object>();
			bool clear;
			public Editor(SharedPreferences prefs) { this.prefs = prefs; }
			ISharedPreferencesEditor Put(string key, object value) { changes[key] = value; return this; }
			public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);
			public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
			public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);
			public ISharedPreferencesEditor PutLong(string key, long value) => Put(key, value);
			public ISharedPreferencesEditor PutFloat(string key, float value) => Put(key, value);
			public ISharedPreferencesEditor Remove(string key) => Put(key, null);
			public ISharedPreferencesEditor Clear() { clear = true; return this; }
			public bool Commit() { prefs.Apply(changes, clear); return true; }
			public void Apply() => prefs.Apply(changes, clear);
		}
	}
}
