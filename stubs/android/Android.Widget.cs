// Stand-in for Android.Widget: text views, buttons, images, layouts, lists and spinners with their
// adapters, radio groups, the date picker and toasts.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Host;
using Android.Text;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public enum ToastLength { Short = 0, Long = 1 }

	public class TextView : View
	{
		public TextView(Context context) : base(context) { }
		public TextView(Context context, IAttributeSet attrs) : base(context) { }

		string text = "";
		public string Text { get => text; set { CheckThread(); text = value ?? ""; } }
		public string Hint { get; set; }
		public InputTypes InputType { get; set; }
		public Color TextColor { get; private set; } = Color.Black;
		public float TextSize { get; set; } = 14;
		public Typeface Typeface { get; private set; }

		public void SetTextColor(Color color) { CheckThread(); TextColor = color; }
		public void SetTypeface(Typeface tf, TypefaceStyle style) { Typeface = tf; }
		public void SetTextSize(ComplexUnitType unit, float size) { TextSize = size; }
	}

	public class EditText : TextView
	{
		public EditText(Context context) : base(context) { }
		public EditText(Context context, IAttributeSet attrs) : base(context) { }
	}

	public class Button : TextView
	{
		public Button(Context context) : base(context) { }
		public Button(Context context, IAttributeSet attrs) : base(context) { }
	}

	public abstract class CompoundButton : Button
	{
		protected CompoundButton(Context context) : base(context) { }
		public bool Checked { get; set; }
	}

	public class CheckBox : CompoundButton
	{
		public CheckBox(Context context) : base(context) { }
		public CheckBox(Context context, IAttributeSet attrs) : base(context) { }
	}

	public class RadioButton : CompoundButton
	{
		public RadioButton(Context context) : base(context) { }
		public RadioButton(Context context, IAttributeSet attrs) : base(context) { }
	}

	public class ImageView : View
	{
		public ImageView(Context context) : base(context) { }
		public ImageView(Context context, IAttributeSet attrs) : base(context) { }

		/// <summary>What the view shows: a bitmap, or the name of a drawable resource.</summary>
		public Bitmap ImageBitmap { get; private set; }
		internal string ImageName;

		public void SetImageBitmap(Bitmap bm) { CheckThread(); ImageBitmap = bm; ImageName = null; }
		public void SetImageResource(int resId) { CheckThread(); ImageBitmap = null; ImageName = Device.Current.Res.DrawableName(resId); }
	}

	public class ImageButton : ImageView
	{
		public ImageButton(Context context) : base(context) { }
		public ImageButton(Context context, IAttributeSet attrs) : base(context) { }
	}

	public class FrameLayout : ViewGroup
	{
		public FrameLayout(Context context) : base(context) { }
		public FrameLayout(Context context, IAttributeSet attrs) : base(context) { }
	}

	public class LinearLayout : ViewGroup
	{
		public LinearLayout(Context context) : base(context) { }
		public LinearLayout(Context context, IAttributeSet attrs) : base(context) { }
	}

	public class RelativeLayout : ViewGroup
	{
		public RelativeLayout(Context context) : base(context) { }
		public RelativeLayout(Context context, IAttributeSet attrs) : base(context) { }
	}

	public class ScrollView : FrameLayout
	{
		public ScrollView(Context context) : base(context) { }
		public ScrollView(Context context, IAttributeSet attrs) : base(context) { }
	}

	public class RadioGroup : LinearLayout
	{
		public RadioGroup(Context context) : base(context) { }
		public RadioGroup(Context context, IAttributeSet attrs) : base(context) { }

		public class CheckedChangeEventArgs : EventArgs
		{
			public CheckedChangeEventArgs(int checkedId) { CheckedId = checkedId; }
			public int CheckedId { get; }
		}

		public event EventHandler<CheckedChangeEventArgs> CheckedChange;
		public int CheckedRadioButtonId { get; private set; } = -1;

		public void Check(int id)
		{
			if (id == CheckedRadioButtonId) return;
			foreach (var rb in Children.OfType<RadioButton>()) rb.Checked = rb.Id == id;
			CheckedRadioButtonId = id;
			CheckedChange?.Invoke(this, new CheckedChangeEventArgs(id));
		}
	}

	public class DatePicker : FrameLayout
	{
		public DatePicker(Context context) : base(context) { }
		public int Year { get; private set; }
		/// <summary>Month from 0, as in Java's Calendar.</summary>
		public int Month { get; private set; }
		public int DayOfMonth { get; private set; }
		/// <summary>Milliseconds since 1970-01-01.</summary>
		public long MinDate { get; set; }
		public long MaxDate { get; set; }
		public DateTime DateTime => new DateTime(Year, Month + 1, DayOfMonth);

		/// <summary>Out-of-range months and days roll over, as Java's lenient Calendar does.</summary>
		public void UpdateDate(int year, int month, int dayOfMonth)
		{
			var d = new DateTime(year, 1, 1).AddMonths(month).AddDays(dayOfMonth - 1);
			Year = d.Year; Month = d.Month - 1; DayOfMonth = d.Day;
		}
	}

	public interface IAdapter : Android.Runtime.IJavaObject
	{
		int Count { get; }
		Java.Lang.Object GetItem(int position);
		long GetItemId(int position);
		View GetView(int position, View convertView, ViewGroup parent);
	}

	public interface IListAdapter : IAdapter { }
	public interface ISpinnerAdapter : IAdapter { }

	public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
	{
		public abstract int Count { get; }
		public abstract Java.Lang.Object GetItem(int position);
		public abstract long GetItemId(int position);
		public abstract View GetView(int position, View convertView, ViewGroup parent);
		/// <summary>The device asks the adapter for its rows each time it prints the screen.</summary>
		public void NotifyDataSetChanged() { }
	}

	public abstract class BaseAdapter<T> : BaseAdapter
	{
		public abstract T this[int position] { get; }
		public override Java.Lang.Object GetItem(int position) => this[position] as Java.Lang.Object ?? (this[position] is string s ? s : null);
	}

	public class ArrayAdapter : BaseAdapter
	{
		internal readonly Context Context;
		internal readonly int Resource;
		internal readonly List<object> Objects;
		int dropDownResource;

		public ArrayAdapter(Context context, int resource) : this(context, resource, new List<object>()) { }
		internal ArrayAdapter(Context context, int resource, List<object> objects) { Context = context; Resource = resource; Objects = objects; }

		public static ArrayAdapter CreateFromResource(Context context, int textArrayResId, int textViewResId) =>
			new ArrayAdapter(context, textViewResId, context.Resources.GetStringArray(textArrayResId).Cast<object>().ToList());

		public void SetDropDownViewResource(int resource) { dropDownResource = resource; }
		public override int Count => Objects.Count;
		public override Java.Lang.Object GetItem(int position) => Objects[position] as Java.Lang.Object ?? Objects[position]?.ToString();
		public override long GetItemId(int position) => position;
		public void Clear() => Objects.Clear();

		/// <summary>A row is the adapter's layout (a TextView, or a layout holding one) showing the item's text.</summary>
		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			var view = convertView ?? (Device.Current.Res.Name("Layout", Resource) != null
				? LayoutInflater.From(Context).Inflate(Resource, parent, false)
				: new TextView(Context));
			var text = view as TextView ?? Device.FindAll<TextView>(view).FirstOrDefault();
			if (text != null) text.Text = Objects[position]?.ToString();
			return view;
		}
	}

	public class ArrayAdapter<T> : ArrayAdapter
	{
		public ArrayAdapter(Context context, int textViewResourceId) : base(context, textViewResourceId) { }
		public ArrayAdapter(Context context, int textViewResourceId, T[] objects) : base(context, textViewResourceId, objects.Cast<object>().ToList()) { }
		public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects) : base(context, textViewResourceId, objects.Cast<object>().ToList()) { }
		public void Add(T item) => Objects.Add(item);
		public void AddAll(ICollection<T> items) => Objects.AddRange(items.Cast<object>());
		public new T GetItem(int position) => (T)Objects[position];
	}

	public abstract class AdapterView : ViewGroup
	{
		protected AdapterView(Context context) : base(context) { }

		public class ItemClickEventArgs : EventArgs
		{
			public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
			public AdapterView Parent { get; }
			public View View { get; }
			public int Position { get; }
			public long Id { get; }
		}

		public class ItemLongClickEventArgs : ItemClickEventArgs
		{
			public ItemLongClickEventArgs(bool handled, AdapterView parent, View view, int position, long id) : base(parent, view, position, id) { Handled = handled; }
			public bool Handled { get; set; }
		}

		public class ItemSelectedEventArgs : ItemClickEventArgs
		{
			public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id) : base(parent, view, position, id) { }
		}

		public event EventHandler<ItemClickEventArgs> ItemClick;
		public event EventHandler<ItemLongClickEventArgs> ItemLongClick;
		public event EventHandler<ItemSelectedEventArgs> ItemSelected;

		internal IAdapter RawAdapter;
		public int SelectedItemPosition { get; internal set; } = -1;
		public Java.Lang.Object SelectedItem => SelectedItemPosition >= 0 && RawAdapter != null ? RawAdapter.GetItem(SelectedItemPosition) : null;
		public int Count => RawAdapter?.Count ?? 0;

		internal View RowView(int position) => RawAdapter.GetView(position, null, this);

		public bool PerformItemClick(View view, int position, long id)
		{
			if (ItemClick == null) return false;
			ItemClick(this, new ItemClickEventArgs(this, view, position, id));
			return true;
		}

		internal bool PerformItemLongClick(int position)
		{
			var e = new ItemLongClickEventArgs(true, this, RowView(position), position, RawAdapter.GetItemId(position));
			ItemLongClick?.Invoke(this, e);
			return ItemLongClick != null && e.Handled;
		}

		/// <summary>Selects a position; listeners hear of it when it changes.</summary>
		public void SetSelection(int position)
		{
			if (position == SelectedItemPosition) return;
			SelectedItemPosition = position;
			if (position >= 0) ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, RowView(position), position, RawAdapter.GetItemId(position)));
		}
	}

	public class ListView : AdapterView
	{
		public ListView(Context context) : base(context) { }
		public ListView(Context context, IAttributeSet attrs) : base(context) { }
		public IListAdapter Adapter { get => (IListAdapter)RawAdapter; set { CheckThread(); RawAdapter = value; } }
	}

	public class Spinner : AdapterView
	{
		public Spinner(Context context) : base(context) { }
		public Spinner(Context context, IAttributeSet attrs) : base(context) { }

		/// <summary>
		/// As on Android, a new adapter selects its first item on the next layout pass (posted to
		/// the UI thread), so listeners added meanwhile hear of it too.
		/// </summary>
		public ISpinnerAdapter Adapter
		{
			get => (ISpinnerAdapter)RawAdapter;
			set
			{
				CheckThread();
				RawAdapter = value;
				SelectedItemPosition = -1;
				UiLoop.Main.Post(() => { if (RawAdapter == value && SelectedItemPosition < 0 && value.Count > 0) SetSelection(0); });
			}
		}
	}

	public class Toast : Java.Lang.Object
	{
		readonly string text;
		Toast(string text) { this.text = text; }
		public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);
		public static Toast MakeText(Context context, int resId, ToastLength duration) => new Toast(context.Resources.GetString(resId));

		public void Show()
		{
			if (!UiLoop.IsUiThread) throw new Java.Lang.Exception("Can't toast on a thread that has not called Looper.prepare()");
			Device.Current.Write("toast: " + text);
		}
	}
}
