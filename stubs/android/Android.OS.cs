// Stand-in for Android.OS: Bundle, the main Looper and Handler (posting to the device's UI thread),
// binders, and the storage Environment.
using System;
using Android.Host;

namespace Android.OS
{
	/// <summary>The saved state handed to OnCreate; the device starts every activity afresh (null).</summary>
	public class Bundle : Java.Lang.Object { }

	public sealed class Looper : Java.Lang.Object
	{
		Looper() { }
		public static Looper MainLooper { get; } = new Looper();
	}

	public class Handler : Java.Lang.Object
	{
		public Handler(Looper looper) { }
		public bool Post(Action action) { UiLoop.Main.Post(action); return true; }
	}

	public interface IBinder : Android.Runtime.IJavaObject { }

	public class Binder : Java.Lang.Object, IBinder { }

	/// <summary>Named by the app (an alias in MainApp.cs) and not called.</summary>
	public static class Environment { }
}
