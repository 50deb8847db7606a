// Stand-in for Android.Content (Context, Intent, receivers, the content resolver and providers,
// the clipboard), Android.Content.PM and Android.Content.Res.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.Database;
using Android.Host;
using Android.OS;

namespace Android.Content
{
	public abstract class Context : Java.Lang.Object
	{
		public const string NotificationService = "notification";
		public const string ConnectivityService = "connectivity";
		public const string ClipboardService = "clipboard";

		internal static Device Host => Device.Current;

		public void StartActivity(Intent intent) => Host.StartActivity(this, intent, -1);
		public void StartActivity(Type type) => StartActivity(new Intent(this, type));
		public ComponentName StartService(Intent service) => Host.StartService(service);
		public bool StopService(Intent service) => Host.StopService(service);
		/// <summary>
		/// The flags argument is not passed on, so Bind.AutoCreate has no effect here; on Android
		/// that flag decides whether binding creates a service that is not already running.
		/// </summary>
		public bool BindService(Intent service, IServiceConnection conn, Bind flags) => Host.BindService(service, conn);
		public void UnbindService(IServiceConnection conn) => Host.UnbindService(conn);
		public Java.Lang.Object GetSystemService(string name) => Host.GetSystemService(name);
		public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) => Host.RegisterReceiver(this, receiver, filter);
		public ContentResolver ContentResolver => Host.ContentResolver;
		public Resources Resources => Host.Resources;
		public PackageManager PackageManager => Host.PackageManager;
	}

	[Flags]
	public enum Bind { AutoCreate = 1 }

	[Flags]
	public enum ActivityFlags { NewTask = 0x10000000 }

	public class ComponentName : Java.Lang.Object
	{
		internal ComponentName(Type type) { Type = type; }
		internal Type Type { get; }
		public override string ToString() => "ComponentInfo{" + Device.Current?.PackageName + "/" + Type.FullName + "}";
	}

	public interface IServiceConnection : Android.Runtime.IJavaObject
	{
		void OnServiceConnected(ComponentName name, IBinder service);
		void OnServiceDisconnected(ComponentName name);
	}

	public class Intent : Java.Lang.Object
	{
		public const string ActionView = "android.intent.action.VIEW";
		public const string ActionSend = "android.intent.action.SEND";
		public const string ActionSendto = "android.intent.action.SENDTO";
		public const string CategoryLauncher = "android.intent.category.LAUNCHER";
		public const string ExtraEmail = "android.intent.extra.EMAIL";
		public const string ExtraSubject = "android.intent.extra.SUBJECT";
		public const string ExtraText = "android.intent.extra.TEXT";
		internal const string ActionMain = "android.intent.action.MAIN";

		public Intent(string action) { Action = action; }
		public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
		/// <summary>
		/// packageContext is ignored. The component's package comes from Device.Current.PackageName
		/// only when ComponentName.ToString is called, whereas Android takes the package from the
		/// given context.
		/// </summary>
		public Intent(Context packageContext, Type type) { Component = new ComponentName(type); }
		internal Intent() { }

		readonly Dictionary<string, object> extras = new Dictionary<string, object>();
		readonly List<string> categories = new List<string>();
		internal string Action { get; set; }
		internal Android.Net.Uri Data { get; set; }
		internal string Type { get; set; }
		internal ComponentName Component { get; }
		internal ActivityFlags Flags { get; set; }

		public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
		public Intent SetType(string type) { Type = type; return this; }
		public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
		public Intent AddCategory(string category) { categories.Add(category); return this; }
		public Intent PutExtra(string name, string value) { extras[name] = value; return this; }
		public Intent PutExtra(string name, string[] value) { extras[name] = value; return this; }
		internal Intent PutExtra(string name, object value) { extras[name] = value; return this; }
		public string GetStringExtra(string name) => extras.TryGetValue(name, out var v) ? v as string : null;

		public static Intent CreateChooser(Intent target, string title) =>
			new Intent("android.intent.action.CHOOSER").PutExtra("android.intent.extra.INTENT", (object)target).PutExtra("android.intent.extra.TITLE", title);

		/// <summary>A one-line description, as the device logs intents that leave the app.</summary>
		public override string ToString()
		{
			var parts = new List<string>();
			if (Action != null) parts.Add(Action);
			if (Data != null) parts.Add(Data.ToString());
			if (Type != null) parts.Add("type=" + Type);
			if (Component != null) parts.Add(Component.Type.FullName);
			parts.AddRange(categories);
			foreach (var kv in extras)
				parts.Add(kv.Key + "=" + (kv.Value is string[] a ? string.Join(",", a) : kv.Value is Intent i ? "{" + i + "}" : kv.Value));
			return string.Join(" ", parts);
		}
	}

	public class IntentFilter : Java.Lang.Object
	{
		public IntentFilter(string action) { Action = action; }
		internal string Action { get; }
	}

	public abstract class BroadcastReceiver : Java.Lang.Object
	{
		public abstract void OnReceive(Context context, Intent intent);
	}

	public sealed class ClipData : Java.Lang.Object
	{
		ClipData(string text) { Text = text; }
		internal string Text { get; }
		/// <summary>
		/// The label is dropped and only the text is kept, unlike Android, where the label stays on
		/// the clip's description.
		/// </summary>
		public static ClipData NewPlainText(string label, string text) => new ClipData(text);
	}

	public class ClipboardManager : Java.Lang.Object
	{
		ClipData clip;
		public ClipData PrimaryClip
		{
			get => clip;
			// Setting the clip also writes its text to the device log, which Android does not do.
			// A null clip gives an empty log entry here.
			set { clip = value; Device.Current.Write("clipboard: " + value?.Text); }
		}
	}

	public class ContentValues : Java.Lang.Object
	{
		readonly Dictionary<string, string> values = new Dictionary<string, string>();
		public ContentValues(int size) { }
		public void Put(string key, string value) => values[key] = value;
		public string GetAsString(string key) => values.TryGetValue(key, out var v) ? v : null;
	}

	public abstract class ContentProvider : Java.Lang.Object
	{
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
		readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

		internal ContentResolver(System.Reflection.Assembly app)
		{
			foreach (var t in app.GetTypes())
				foreach (ContentProviderAttribute a in t.GetCustomAttributes(typeof(ContentProviderAttribute), false))
					foreach (var auth in a.Authorities) types[auth] = t;
		}

		/// <summary>The provider for the URI's authority, created (and its OnCreate called) on first use.</summary>
		ContentProvider Provider(Android.Net.Uri uri)
		{
			var auth = uri.Authority ?? "";
			// Android creates an app's providers when its process starts. Here each provider is
			// created and its OnCreate called only on the first call for its authority. The lock
			// ensures that concurrent first calls make only one instance.
			lock (providers)
			{
				if (!providers.TryGetValue(auth, out var p))
				{
					if (!types.TryGetValue(auth, out var t))
						throw new Java.Lang.Exception("Unknown URL " + uri);
					p = (ContentProvider)Activator.CreateInstance(t);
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
	}
}

namespace Android.Content.PM
{
	[Flags]
	public enum ConfigChanges { KeyboardHidden = 32, Orientation = 128, ScreenSize = 1024 }

	public enum ScreenOrientation { Landscape = 0 }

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
			// A package other than the app's gives null here, since no other app exists on this
			// device.
			if (packageName != host.PackageName) return null;
			var intent = new Intent(Application.Context, host.MainActivity) { Action = Intent.ActionMain };
			return intent.AddCategory(Intent.CategoryLauncher);
		}
	}
}

namespace Android.Content.Res
{
	/// <summary>Looks up the app's values/arrays.xml and colors.xml through its Resource ids.</summary>
	public class Resources : Java.Lang.Object
	{
		readonly ResourceTable table;
		internal Resources(ResourceTable table) { this.table = table; }
		public string[] GetStringArray(int id) => table.StringArray(id);
		public Android.Graphics.Color GetColor(int id) => table.Color(id);
	}
}
