// Stand-in for Android.OS: Bundle, the main Looper and Handler (posting to the device's UI thread),
// binders, and the storage Environment.
using System;
using System.Collections.Generic;
using Android.Host;

namespace Android.OS
{
	public class Bundle : Java.Lang.Object
	{
		internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

		public Bundle() { }
		public Bundle(Bundle other) { foreach (var kv in other.Values) Values[kv.Key] = kv.Value; }

		internal T Get<T>(string key, T defaultValue) => Values.TryGetValue(key, out var v) && v is T t ? t : defaultValue;
		public bool ContainsKey(string key) => Values.ContainsKey(key);
		public ICollection<string> KeySet() => Values.Keys;
		public void Remove(string key) => Values.Remove(key);
		public void PutString(string key, string value) => Values[key] = value;
		public string GetString(string key) => Get<string>(key, null);
		public string GetString(string key, string defaultValue) => Get(key, defaultValue);
		public void PutInt(string key, int value) => Values[key] = value;
		public int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
		public void PutLong(string key, long value) => Values[key] = value;
		public long GetLong(string key, long defaultValue = 0) => Get(key, defaultValue);
		public void PutBoolean(string key, bool value) => Values[key] = value;
		public bool GetBoolean(string key, bool defaultValue = false) => Get(key, defaultValue);
		public void PutDouble(string key, double value) => Values[key] = value;
		public double GetDouble(string key, double defaultValue = 0) => Get(key, defaultValue);
		public void PutStringArray(string key, string[] value) => Values[key] = value;
		public string[] GetStringArray(string key) => Get<string[]>(key, null);
		public override string ToString() => "Bundle[" + string.Join(", ", Values.Keys) + "]";
	}

	public sealed class Looper : Java.Lang.Object
	{
		Looper() { }
		static readonly Looper main = new Looper();
		public static Looper MainLooper => main;
		/// <summary>The main looper on the UI thread, null elsewhere (no other thread has a looper).</summary>
		public static Looper MyLooper() => UiLoop.IsUiThread ? main : null;
	}

	public class Handler : Java.Lang.Object
	{
		public Handler() { }
		public Handler(Looper looper) { }
		public bool Post(Action action) { UiLoop.Main.Post(action); return true; }
		public bool PostDelayed(Action action, long delayMillis) { UiLoop.Main.PostDelayed(action, delayMillis); return true; }
	}

	public interface IBinder : Android.Runtime.IJavaObject { }

	public class Binder : Java.Lang.Object, IBinder
	{
		public Binder() { }
	}

	public static class Environment
	{
		public const string DirectoryPictures = "Pictures";
		/// <summary>The shared storage of the stand-in phone: a folder "sdcard" in the app's data folder.</summary>
		public static Java.IO.File ExternalStorageDirectory =>
			new Java.IO.File(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "sdcard"));
		public static Java.IO.File GetExternalStoragePublicDirectory(string type) => new Java.IO.File(ExternalStorageDirectory, type);
	}
}
