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
using Android.Util;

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
		public View(Context context, IAttributeSet attrs) : this(context) { }

		ViewStates visibility;
		bool enabled = true;
		internal string ElementName;
		internal string IdName;
		internal Drawable Background;

		public Context Context { get; }
		public int Id { get; set; }
		public Java.Lang.Object Tag { get; set; }
		public IViewParent Parent { get; internal set; }
		public ViewGroup.LayoutParams LayoutParameters { get; set; }
		public ViewStates Visibility { get => visibility; set { CheckThread(); visibility = value; } }
		public virtual bool Enabled { get => enabled; set { CheckThread(); enabled = value; } }
		public bool Clickable { get; set; } = true;
		public float Alpha { get; set; } = 1f;

		public event EventHandler Click;
		public event EventHandler<LongClickEventArgs> LongClick;

		public class LongClickEventArgs : EventArgs
		{
			public LongClickEventArgs(bool handled) { Handled = handled; }
			public bool Handled { get; set; }
		}

		public bool PerformClick()
		{
			if (Click == null) return false;
			Click(this, EventArgs.Empty);
			return true;
		}

		public bool PerformLongClick()
		{
			if (LongClick == null) return false;
			var e = new LongClickEventArgs(true);
			LongClick(this, e);
			return e.Handled;
		}

		public void SetBackgroundColor(Color color) { CheckThread(); Background = new ColorDrawable(color); }
		public void SetBackgroundDrawable(Drawable d) { CheckThread(); Background = d; }
		public void RequestLayout() { }
		public void Invalidate() { }

		public virtual View FindViewById(int id) => id != 0 && Id == id ? this : null;
		public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

		/// <summary>The activity whose window holds this view, or null while it is not attached.</summary>
		internal Activity AttachedTo
		{
			get
			{
				View v = this;
				while (v.Parent is View p) v = p;
				return (v as ContentFrame)?.Owner;
			}
		}

		/// <summary>Android refuses changes to an attached view from any thread but the UI thread.</summary>
		protected void CheckThread()
		{
			if (!UiLoop.IsUiThread && AttachedTo != null) throw new CalledFromWrongThreadException();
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
		public ViewGroup(Context context, IAttributeSet attrs) : base(context) { }

		internal readonly List<View> Children = new List<View>();

		public class LayoutParams : Java.Lang.Object
		{
			public const int MatchParent = -1;
			public const int FillParent = -1;
			public const int WrapContent = -2;
			public LayoutParams(int width, int height) { Width = width; Height = height; }
			public int Width { get; set; }
			public int Height { get; set; }
		}

		public int ChildCount => Children.Count;
		public View GetChildAt(int index) => index >= 0 && index < Children.Count ? Children[index] : null;
		public void AddView(View child) => AddView(child, -1);
		public void AddView(View child, LayoutParams @params) { child.LayoutParameters = @params; AddView(child, -1); }

		public void AddView(View child, int index)
		{
			CheckThread();
			if (child.Parent != null) throw new Java.Lang.Exception("The specified child already has a parent. You must call removeView() on the child's parent first.");
			child.Parent = this;
			if (index < 0) Children.Add(child); else Children.Insert(index, child);
		}

		public void RemoveView(View view)
		{
			CheckThread();
			if (Children.Remove(view)) view.Parent = null;
		}

		public void RemoveAllViews()
		{
			CheckThread();
			foreach (var c in Children) c.Parent = null;
			Children.Clear();
		}

		public override View FindViewById(int id) => base.FindViewById(id) ?? Children.Select(c => c.FindViewById(id)).FirstOrDefault(v => v != null);
	}

	public class LayoutInflater : Java.Lang.Object
	{
		internal LayoutInflater(Context context) { Context = context; }
		public Context Context { get; }
		public static LayoutInflater From(Context context) => new LayoutInflater(context);

		public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

		public View Inflate(int resource, ViewGroup root, bool attachToRoot)
		{
			var view = Device.Current.Layouts.Inflate(Context, resource);
			if (root != null && attachToRoot)
			{
				root.AddView(view);
				return root;
			}
			return view;
		}
	}

	public interface IMenuItem : Android.Runtime.IJavaObject
	{
		int ItemId { get; }
		string Title { get; }
		bool IsVisible { get; }
		bool IsEnabled { get; }
		IMenuItem SetVisible(bool visible);
		IMenuItem SetEnabled(bool enabled);
		IMenuItem SetTitle(string title);
	}

	public interface IMenu : Android.Runtime.IJavaObject
	{
		int Size();
		IMenuItem GetItem(int index);
		IMenuItem FindItem(int id);
		IMenuItem Add(int groupId, int itemId, int order, string title);
		void Clear();
	}

	internal sealed class MenuItem : Java.Lang.Object, IMenuItem
	{
		public int ItemId { get; set; }
		public string Name { get; set; }
		public string Title { get; set; }
		public bool IsVisible { get; set; } = true;
		public bool IsEnabled { get; set; } = true;
		public IMenuItem SetVisible(bool visible) { IsVisible = visible; return this; }
		public IMenuItem SetEnabled(bool enabled) { IsEnabled = enabled; return this; }
		public IMenuItem SetTitle(string title) { Title = title; return this; }
	}

	internal sealed class Menu : Java.Lang.Object, IMenu
	{
		public readonly List<MenuItem> Items = new List<MenuItem>();
		public int Size() => Items.Count;
		public IMenuItem GetItem(int index) => Items[index];
		public IMenuItem FindItem(int id) => Items.FirstOrDefault(i => i.ItemId == id);
		public void Clear() => Items.Clear();

		public IMenuItem Add(int groupId, int itemId, int order, string title)
		{
			var item = new MenuItem { ItemId = itemId, Title = title, Name = Device.Current?.Res.Name("Id", itemId) };
			Items.Add(item);
			return item;
		}
	}

	public class MenuInflater : Java.Lang.Object
	{
		readonly Context context;
		internal MenuInflater(Context context) { this.context = context; }
		public void Inflate(int menuRes, IMenu menu) => Device.Current.Layouts.InflateMenu(menuRes, (Menu)menu);
	}
}

namespace Android.Util
{
	public interface IAttributeSet : Android.Runtime.IJavaObject { }

	public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2, Pt = 3, In = 4, Mm = 5 }

	public static class Patterns
	{
		/// <summary>The e-mail address pattern of android.util.Patterns.</summary>
		public static readonly Java.Util.Regex.Pattern EmailAddress = Java.Util.Regex.Pattern.Compile(
			"[a-zA-Z0-9\\+\\.\\_\\%\\-\\+]{1,256}\\@[a-zA-Z0-9][a-zA-Z0-9\\-]{0,64}(\\.[a-zA-Z0-9][a-zA-Z0-9\\-]{0,25})+");

		/// <summary>The phone number pattern of android.util.Patterns.</summary>
		public static readonly Java.Util.Regex.Pattern Phone = Java.Util.Regex.Pattern.Compile(
			"(\\+[0-9]+[\\- \\.]*)?(\\([0-9]+\\)[\\- \\.]*)?([0-9][0-9\\- \\.]+[0-9])");
	}
}
