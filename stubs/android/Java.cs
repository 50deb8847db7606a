// Stand-in for the Java runtime classes that Xamarin.Android binds (Java.Lang, Java.IO, Java.Util):
// only the members the app calls.
using System;
using Android.Runtime;

namespace Java.Lang
{
	public interface ICharSequence { }

	/// <summary>Base of every bound Java class; Dispose only releases the managed peer.</summary>
	public class Object : IDisposable, IJavaObject
	{
		public Object() { }
		public Object(IntPtr handle, JniHandleOwnership transfer) { }
		public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
		protected virtual void Dispose(bool disposing) { }

		public static implicit operator Object(string value) => value == null ? null : new String(value);
	}

	public sealed class String : Object, ICharSequence
	{
		readonly string value;
		public String(string value) { this.value = value; }
		public override string ToString() => value;
	}

	public class Exception : System.Exception
	{
		public Exception(string message) : base(message) { }
	}
}

namespace Java.IO
{
	/// <summary>Named by the app (an alias in MainApp.cs) and not called.</summary>
	public class File : Java.Lang.Object
	{
		public File(string path) { Path = path; }
		public string Path { get; }
		public override string ToString() => Path;
	}
}

namespace Java.Util
{
	/// <summary>The app imports Java.Util and calls nothing in it.</summary>
	public sealed class UUID : Java.Lang.Object
	{
		UUID() { }
	}
}

namespace Java.Util.Regex
{
	public sealed class Pattern : Java.Lang.Object
	{
		readonly System.Text.RegularExpressions.Regex regex;
		Pattern(string pattern) { regex = new System.Text.RegularExpressions.Regex("^(?:" + pattern + ")\\z"); }
		internal static Pattern Compile(string pattern) => new Pattern(pattern);
		public Matcher Matcher(string input) => new Matcher(regex, input ?? "");
	}

	public sealed class Matcher : Java.Lang.Object
	{
		readonly System.Text.RegularExpressions.Regex regex;
		readonly string input;
		internal Matcher(System.Text.RegularExpressions.Regex regex, string input) { this.regex = regex; this.input = input; }
		/// <summary>True when the whole input matches, as in Java.</summary>
		public bool Matches() => regex.IsMatch(input);
	}
}
