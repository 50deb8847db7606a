// Stand-in for Android.Runtime (Xamarin.Android's bridge to the Java VM) and for the Android.App
// attributes that the Xamarin build turns into AndroidManifest.xml entries; the device reads them.
using System;

namespace Android.Runtime
{
	public interface IJavaObject : IDisposable { }

	public enum JniHandleOwnership { DoNotTransfer = 0 }

	public class RaiseThrowableEventArgs : EventArgs
	{
		public RaiseThrowableEventArgs(Exception e) { Exception = e; }
		public Exception Exception { get; }
		public bool Handled { get; set; }
	}

	public static class AndroidEnvironment
	{
		/// <summary>Raised by the device for an exception that escapes the UI thread.</summary>
		public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

		internal static bool Raise(Exception e)
		{
			var args = new RaiseThrowableEventArgs(e);
			UnhandledExceptionRaiser?.Invoke(null, args);
			return args.Handled;
		}
	}

	/// <summary>Calls the app's Resource.UpdateIdValues once, as the Xamarin runtime does.</summary>
	public static class ResourceIdManager
	{
		static bool done;
		internal static Type AppResource;

		public static void UpdateIdValues()
		{
			if (done || AppResource == null)
				return;
			done = true;
			AppResource.GetMethod("UpdateIdValues")?.Invoke(null, null);
		}
	}

	public static class CharSequence
	{
		public static Java.Lang.ICharSequence[] ArrayFromStringArray(string[] values) =>
			Array.ConvertAll(values, v => (Java.Lang.ICharSequence)new Java.Lang.String(v));
	}
}

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public string Icon { get; set; }
		public string Theme { get; set; }
		public bool MainLauncher { get; set; }
		public bool NoHistory { get; set; }
		public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
		public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ApplicationAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ServiceAttribute : Attribute { }
}

namespace Android.Content
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class BroadcastReceiverAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ContentProviderAttribute : Attribute
	{
		public ContentProviderAttribute(string[] authorities) { Authorities = authorities; }
		public string[] Authorities { get; }
	}
}
