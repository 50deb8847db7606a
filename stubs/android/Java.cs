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
		public Object(IntPtr handle, JniHandleOwnership transfer) { Handle = handle; }
		public IntPtr Handle { get; }
		public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
		protected virtual void Dispose(bool disposing) { }

		public static implicit operator Object(string value) => value == null ? null : new String(value);
		public static implicit operator Object(int value) => new Boxed(value);
		public static implicit operator Object(long value) => new Boxed(value);
		public static implicit operator Object(bool value) => new Boxed(value);
		public static implicit operator Object(double value) => new Boxed(value);
		public static explicit operator string(Object value) => value?.ToString();
		public static explicit operator int(Object value) => Convert.ToInt32(((Boxed)value).Value);
	}

	internal class Boxed : Object
	{
		public readonly object Value;
		public Boxed(object value) { Value = value; }
		public override string ToString() => Convert.ToString(Value, System.Globalization.CultureInfo.InvariantCulture);
	}

	public sealed class String : Object, ICharSequence
	{
		readonly string value;
		public String(string value) { this.value = value; }
		public override string ToString() => value;
	}

	public class Exception : System.Exception
	{
		public Exception() { }
		public Exception(string message) : base(message) { }
	}
}

namespace Java.IO
{
	public class File : Java.Lang.Object
	{
		public File(string path) { Path = path; }
		public File(File parent, string child) : this(System.IO.Path.Combine(parent.Path, child)) { }
		public string Path { get; }
		public string AbsolutePath => System.IO.Path.GetFullPath(Path);
		public string Name => System.IO.Path.GetFileName(Path);
		public bool Exists() => System.IO.File.Exists(Path) || System.IO.Directory.Exists(Path);
		public bool Mkdirs() { if (Exists()) return false; System.IO.Directory.CreateDirectory(Path); return true; }
		public override string ToString() => Path;
	}
}

namespace Java.Util
{
	public sealed class UUID : Java.Lang.Object
	{
		readonly Guid value;
		UUID(Guid value) { this.value = value; }
		public static UUID RandomUUID() => new UUID(Guid.NewGuid());
		public override string ToString() => value.ToString();
	}
}

namespace Java.Util.Regex
{
	public sealed class Pattern : Java.Lang.Object
	{
		readonly System.Text.RegularExpressions.Regex regex;
		Pattern(string pattern) { regex = new System.Text.RegularExpressions.Regex("^(?:" + pattern + ")\\z"); }
		public static Pattern Compile(string pattern) => new Pattern(pattern);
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
