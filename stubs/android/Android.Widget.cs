// Stand-in for Android.Widget: text views, buttons, images, layouts, lists and spinners with their
// adapters, the date picker and toasts.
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

		string text = "";
		public string Text { get => text; set { CheckThread(); text = value ?? ""; } }
		public string Hint { get; set; }
		public InputTypes InputType { get; set; }
		/// <summary>The colour last given to SetTextColor.</summary>
		public Color TextColor { get; private set; } = Color.Black;

		public void SetTextColor(Color color) { CheckThread(); TextColor = color; }
		/// <summary>
		/// Ignored in this stub; on Android it changes the typeface the text is drawn in.
		/// </summary>
		public void SetTypeface(Typeface tf, TypefaceStyle style) { }
		/// <summary>
		/// Ignored in this stub; on Android it changes the size of the drawn text.
		/// </summary>
		public void SetTextSize(ComplexUnitType unit, float size) { }
	}

	public class EditText : TextView
	{
		public EditText(Context context) : base(context) { }
	}

	public class Button : TextView
	{
		public Button(Context context) : base(context) { }
	}

	public class RadioButton : Button
	{
		public RadioButton(Context context) : base(context) { }
	}

	public class ImageView : View
	{
		public ImageView(Context context) : base(context) { }

		/// <summary>What the view shows: a bitmap, or the name of a drawable resource.</summary>
		public Bitmap ImageBitmap { get; private set; }
		internal string ImageName;

		public void SetImageBitmap(Bitmap bm) { CheckThread(); ImageBitmap = bm; ImageName = null; }
		public void SetImageResource(int resId) { CheckThread(); ImageBitmap = null; ImageName = Device.Current.Res.Name("Drawable", resId); }
	}

	public class ImageButton : ImageView
	{
		public ImageButton(Context context) : base(context) { }
	}

	public class FrameLayout : ViewGroup
	{
		public FrameLayout(Context context) : base(context) { }
	}

	public class LinearLayout : ViewGroup
	{
		public LinearLayout(Context context) : base(context) { }
	}

	public class RelativeLayout : ViewGroup
	{
		public RelativeLayout(Context context) : base(context) { }
	}

	public class ScrollView : FrameLayout
	{
		public ScrollView(Context context) : base(context) { }
	}

	public class RadioGroup : LinearLayout
	{
		public RadioGroup(Context context) : base(context) { }
#pragma warning disable CS0067 // the app hooks it; no layout of the app holds a radio group
		public event EventHandler<CheckedChangeEventArgs> CheckedChange;
#pragma warning restore CS0067

		public class CheckedChangeEventArgs : EventArgs { }
	}

	public class DatePicker : FrameLayout
	{
		public DatePicker(Context context) : base(context) { }
		internal int Year, Month, DayOfMonth;
		/// <summary>Milliseconds since 1970-01-01.</summary>
		public long MinDate { get; set; }
		internal DateTime DateTime => new DateTime(Year, Month + 1, DayOfMonth);

		/// <summary>Month from 0; out-of-range months and days roll over, as Java's lenient Calendar does.</summary>
		internal void UpdateDate(int year, int month, int dayOfMonth)
		{
			// MinDate does not bound the date in this stub, whereas Android's date picker raises
			// an earlier date to its minimum.
			var d = new DateTime(year, 1, 1).AddMonths(month).AddDays(dayOfMonth - 1);
			Year = d.Year; Month = d.Month - 1; DayOfMonth = d.Day;
		}
	}

	public interface IAdapter : Android.Runtime.IJavaObject
	{
		int Count { get; }
		long GetItemId(int position);
		View GetView(int position, View convertView, ViewGroup parent);
	}

	public interface IListAdapter : IAdapter { }
	public interface ISpinnerAdapter : IAdapter { }

	public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
	{
		public abstract int Count { get; }
		public abstract long GetItemId(int position);
		public abstract View GetView(int position, View convertView, ViewGroup parent);
		/// <summary>The device asks the adapter for its rows each time it prints the screen.</summary>
		public void NotifyDataSetChanged() { }
	}

	public abstract class BaseAdapter<T> : BaseAdapter
	{
		public abstract T this[int position] { get; }
	}

	public class ArrayAdapter : BaseAdapter
	{
		readonly Context context;
		readonly int resource;
		readonly List<object> objects;

		internal ArrayAdapter(Context context, int resource, IEnumerable<object> objects)
		{
			this.context = context; this.resource = resource; this.objects = objects.ToList();
		}

		public static ArrayAdapter CreateFromResource(Context context, int textArrayResId, int textViewResId) =>
			new ArrayAdapter(context, textViewResId, context.Resources.GetStringArray(textArrayResId));

		/// <summary>
		/// Ignored in this stub, so drop-down rows use the same layout as the closed spinner; on
		/// Android they use this layout.
		/// </summary>
		public void SetDropDownViewResource(int resource) { }
		public override int Count => objects.Count;
		public override long GetItemId(int position) => position;

		/// <summary>A row is the adapter's layout (a TextView, or a layout holding one) showing the item's text.</summary>
		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			var view = convertView ?? Device.Current.Layouts.Inflate(context, resource);
			// Where the layout is not itself a TextView, this stub uses the first TextView inside
			// it, whereas Android's ArrayAdapter throws unless told which TextView to use.
			var text = view as TextView ?? Device.FindAll<TextView>(view).FirstOrDefault();
			if (text != null) text.Text = objects[position]?.ToString();
			return view;
		}
	}

	public class ArrayAdapter<T> : ArrayAdapter
	{
		public ArrayAdapter(Context context, int textViewResourceId, T[] objects) : base(context, textViewResourceId, objects.Cast<object>()) { }
	}

	public abstract class AdapterView : ViewGroup
	{
		protected AdapterView(Context context) : base(context) { }

		public class ItemClickEventArgs : EventArgs
		{
			internal ItemClickEventArgs(int position) { Position = position; }
			public int Position { get; }
		}

		public class ItemLongClickEventArgs : ItemClickEventArgs
		{
			internal ItemLongClickEventArgs(int position) : base(position) { }
		}

		public class ItemSelectedEventArgs : ItemClickEventArgs
		{
			internal ItemSelectedEventArgs(int position) : base(position) { }
		}

		public event EventHandler<ItemClickEventArgs> ItemClick;
		public event EventHandler<ItemLongClickEventArgs> ItemLongClick;
		public event EventHandler<ItemSelectedEventArgs> ItemSelected;

		internal IAdapter RawAdapter;
		internal int SelectedItemPosition = -1;
		internal int Count => RawAdapter?.Count ?? 0;
		internal View RowView(int position) => RawAdapter.GetView(position, null, this);
		internal void PerformItemClick(int position) => ItemClick?.Invoke(this, new ItemClickEventArgs(position));
		internal void PerformItemLongClick(int position) => ItemLongClick?.Invoke(this, new ItemLongClickEventArgs(position));

		/// <summary>Selects a position; listeners hear of it when it changes.</summary>
		public void SetSelection(int position)
		{
			if (position == SelectedItemPosition) return;
			SelectedItemPosition = position;
			ItemSelected?.Invoke(this, new ItemSelectedEventArgs(position));
		}
	}

	public class ListView : AdapterView
	{
		public ListView(Context context) : base(context) { }
		public IListAdapter Adapter { get => (IListAdapter)RawAdapter; set { CheckThread(); RawAdapter = value; } }
	}

	public class Spinner : AdapterView
	{
		public Spinner(Context context) : base(context) { }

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
		/// <summary>
		/// The context and the duration are ignored here; on Android the duration sets how long the
		/// toast stays on screen.
		/// </summary>
		public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

		/// <summary>Writes "toast: TEXT" to the device log; as on Android, only from the UI thread.</summary>
		public void Show()
		{
			if (!UiLoop.IsUiThread) throw new Java.Lang.Exception("Can't toast on a thread that has not called Looper.prepare()");
			Device.Current.Write("toast: " + text);
		}
	}
}
