// Stand-in for Android.Views: View, ViewGroup, the layout inflater (reads the app's layout XML
// through the device's resource table) and options menus (menu XML).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Host;

namespace Android.Views
{
	public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

	public interface IViewParent : Android.Runtime.IJavaObject { }

	public class CalledFromWrongThreadException : Java.Lang.Exception
	{
		public CalledFromWrongThreadException() : base("Only the original thread that created a view hierarchy can touch its views.") { }
	}

	public class View : Java.Lang.Object
	{
		public View(Context context) { Context = context; }

		ViewStates visibility;
		bool enabled = true;
		internal string IdName;

		public Context Context { get; }
		public int Id { get; set; }
		public Java.Lang.Object Tag { get; set; }
		public IViewParent Parent { get; internal set; }
		public ViewStates Visibility { get => visibility; set { CheckThread(); visibility = value; } }
		public bool Enabled { get => enabled; set { CheckThread(); enabled = value; } }
		public Drawable Background { get; private set; }
		public event EventHandler Click;

		internal void PerformClick() => Click?.Invoke(this, EventArgs.Empty);
		public void SetBackgroundColor(Color color) { CheckThread(); Background = new ColorDrawable(color); }
		/// <summary>
		/// This does nothing, unlike Android, which schedules a new measure and layout pass.
		/// </summary>
		public void RequestLayout() { }

		public virtual View FindViewById(int id) => id != 0 && Id == id ? this : null;
		public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

		/// <summary>Android refuses changes to a view in an activity's window from any thread but the UI thread.</summary>
		protected void CheckThread()
		{
			if (UiLoop.IsUiThread) return;
			View v = this;
			while (v.Parent is View p) v = p;
			if (v is ContentFrame) throw new CalledFromWrongThreadException();
		}

		internal bool IsShown
		{
			get
			{
				for (View v = this; v != null; v = v.Parent as View)
					if (v.visibility != ViewStates.Visible) return false;
				return true;
			}
		}
	}

	public class ViewGroup : View, IViewParent
	{
		public ViewGroup(Context context) : base(context) { }

		internal readonly List<View> Children = new List<View>();

		public class LayoutParams : Java.Lang.Object
		{
			public const int MatchParent = -1;
			/// <summary>
			/// Width and height are ignored, and nothing keeps them. On Android they size the view
			/// within its parent.
			/// </summary>
			public LayoutParams(int width, int height) { }
		}

		internal void AddView(View child)
		{
			CheckThread();
			// Adding a child that already has a parent throws, as on Android. A child must be
			// detached with RemoveView before it is added elsewhere.
			if (child.Parent != null) throw new Java.Lang.Exception("The specified child already has a parent. You must call removeView() on the child's parent first.");
			child.Parent = this;
			Children.Add(child);
		}

		public void RemoveView(View view)
		{
			CheckThread();
			if (Children.Remove(view)) view.Parent = null;
		}

		public override View FindViewById(int id) => base.FindViewById(id) ?? Children.Select(c => c.FindViewById(id)).FirstOrDefault(v => v != null);
	}

	public class LayoutInflater : Java.Lang.Object
	{
		readonly Context context;
		internal LayoutInflater(Context context) { this.context = context; }

		/// <summary>Builds the layout's views; with a root they are added to it and the root is returned.</summary>
		public View Inflate(int resource, ViewGroup root)
		{
			var view = Device.Current.Layouts.Inflate(context, resource);
			if (root == null) return view;
			root.AddView(view);
			return root;
		}
	}

	public interface IMenuItem : Android.Runtime.IJavaObject
	{
		int ItemId { get; }
		IMenuItem SetVisible(bool visible);
	}

	public interface IMenu : Android.Runtime.IJavaObject
	{
		IMenuItem FindItem(int id);
	}

	internal sealed class MenuItem : Java.Lang.Object, IMenuItem
	{
		public int ItemId { get; set; }
		public string Name, Title;
		public bool IsVisible = true;
		public IMenuItem SetVisible(bool visible) { IsVisible = visible; return this; }
	}

	internal sealed class Menu : Java.Lang.Object, IMenu
	{
		public readonly List<MenuItem> Items = new List<MenuItem>();
		public IMenuItem FindItem(int id) => Items.FirstOrDefault(i => i.ItemId == id);
	}

	public class MenuInflater : Java.Lang.Object
	{
		internal MenuInflater() { }
		public void Inflate(int menuRes, IMenu menu) => Device.Current.Layouts.InflateMenu(menuRes, (Menu)menu);
	}
}

namespace Android.Util
{
	public enum ComplexUnitType { Sp = 2 }

	public static class Patterns
	{
		/// <summary>The e-mail address pattern of android.util.Patterns.</summary>
		public static readonly Java.Util.Regex.Pattern EmailAddress = Java.Util.Regex.Pattern.Compile(
			"[a-zA-Z0-9+._%\\-]{1,256}@[a-zA-Z0-9][a-zA-Z0-9\\-]{0,64}(\\.[a-zA-Z0-9][a-zA-Z0-9\\-]{0,25})+");
	}
}
