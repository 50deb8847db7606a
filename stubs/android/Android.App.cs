// Stand-in for Android.App: Application, Activity, Service, dialogs (AlertDialog, DatePickerDialog,
// DialogFragment), the action bar and notifications. The device (Android.Host) drives their
// lifecycles.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Host;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.App
{
	public enum Result { Canceled = 0, Ok = -1 }
	public enum StartCommandResult { Sticky = 1 }
	[Flags] public enum StartCommandFlags { Redelivery = 1, Retry = 2 }
	[Flags] public enum PendingIntentFlags { UpdateCurrent = 0x08000000 }

	public class Application : Context
	{
		internal Application() { }
		public Application(IntPtr javaReference, JniHandleOwnership transfer) { }

		/// <summary>The running app's Application object.</summary>
		public static Context Context { get; internal set; }

		public virtual void OnCreate() { }
	}

	public class Activity : Context
	{
		internal ActivityRecord Record;
		internal ViewGroup Content;
		internal Android.Views.Menu OptionsMenu;
		internal readonly List<Dialog> Dialogs = new List<Dialog>();
		internal bool IsDestroyed;
		ActionBar actionBar;
		FragmentManager fragmentManager;

		public Intent Intent { get; set; }
		public bool IsFinishing { get; internal set; }
		public string Title { get; set; }
		public ActionBar ActionBar => actionBar ??= new ActionBar();
		public FragmentManager FragmentManager => fragmentManager ??= new FragmentManager(this);
		public LayoutInflater LayoutInflater => new LayoutInflater(this);
		public MenuInflater MenuInflater => new MenuInflater();

		protected internal virtual void OnCreate(Bundle savedInstanceState) { }
		protected internal virtual void OnResume() { }
		protected internal virtual void OnPause() { }
		protected internal virtual void OnDestroy() { }
		protected internal virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
		public virtual void OnBackPressed() => Finish();
		public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
		public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

		/// <summary>The options menu is built again through OnCreateOptionsMenu, on the UI thread.</summary>
		public void InvalidateOptionsMenu() => RunOnUiThread(() => { if (!IsDestroyed) CreateOptionsMenu(); });

		/// <summary>Builds the options menu through OnCreateOptionsMenu; none is shown if it returns false.</summary>
		internal void CreateOptionsMenu()
		{
			var menu = new Android.Views.Menu();
			OptionsMenu = OnCreateOptionsMenu(menu) ? menu : null;
		}

		public void SetContentView(int layoutResID)
		{
			Content = new ContentFrame(this);
			Content.AddView(LayoutInflater.Inflate(layoutResID, null));
		}

		public void AddContentView(View view, ViewGroup.LayoutParams @params)
		{
			Content ??= new ContentFrame(this);
			Content.AddView(view);
		}

		public View FindViewById(int id) => Content?.FindViewById(id);
		public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

		/// <summary>Runs the action at once on the UI thread, else posts it there.</summary>
		public void RunOnUiThread(Action action)
		{
			if (UiLoop.IsUiThread) action();
			else UiLoop.Main.Post(action);
		}

		public void Finish() => Host.Finish(this);
		public void StartActivityForResult(Intent intent, int requestCode) => Host.StartActivity(this, intent, requestCode);
	}

	/// <summary>The window's root view that holds an activity's content.</summary>
	internal sealed class ContentFrame : FrameLayout
	{
		public ContentFrame(Activity owner) : base(owner) { Owner = owner; }
		public readonly Activity Owner;
	}

	public abstract class Service : Context
	{
		public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
		public abstract IBinder OnBind(Intent intent);
		/// <summary>Called when the user swipes the app away; the device has no command for that.</summary>
		public virtual void OnTaskRemoved(Intent rootIntent) { }
	}

	public class ActionBar : Java.Lang.Object
	{
		internal Drawable Background;
		public void SetBackgroundDrawable(Drawable d) { Background = d; }
	}

	public class Dialog : Java.Lang.Object
	{
		public Dialog(Context context) { Context = context; }
		public Context Context { get; }
		public bool IsShowing => Showing;
		internal bool Showing;
		internal string TitleText;
		internal bool Cancelable = true;
		internal Activity Owner;

		public void SetTitle(string title) { TitleText = title; }
		public void SetCancelable(bool flag) { Cancelable = flag; }

		/// <summary>Shows the dialog over its activity; as on Android, only from the UI thread.</summary>
		public void Show()
		{
			if (IsShowing) return;
			if (!UiLoop.IsUiThread) throw new Java.Lang.Exception("Can't create handler inside thread that has not called Looper.prepare()");
			// A context that is not an activity borrows the device's current activity here,
			// whereas Android refuses to add a dialog window for a context that is not an
			// activity.
			Owner = Context as Activity ?? Device.Current.CurrentActivity;
			if (Owner == null || Owner.IsDestroyed) throw new Java.Lang.Exception("Unable to add window -- token is not valid; is your activity running?");
			Showing = true;
			Owner.Dialogs.Add(this);
		}

		internal void Dismiss()
		{
			Showing = false;
			Owner?.Dialogs.Remove(this);
		}
	}

	public class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs(int which) { Which = which; }
		public int Which { get; }
	}

	public class AlertDialog : Dialog
	{
		internal string MessageText;
		internal View InputView;
		/// <summary>Buttons by Android's ids: -1 positive, -2 negative, -3 neutral (printed in that order).</summary>
		internal readonly SortedDictionary<int, (string text, EventHandler<DialogClickEventArgs> handler)> Buttons =
			new SortedDictionary<int, (string, EventHandler<DialogClickEventArgs>)>(Comparer<int>.Create((a, b) => b.CompareTo(a)));
		internal string[] Items;
		internal EventHandler<DialogClickEventArgs> ItemsHandler;

		internal AlertDialog(Context context) : base(context) { }

		public void SetMessage(string message) { MessageText = message; }
		public void SetView(View view) { InputView = view; }
		public void SetButton(string text, EventHandler<DialogClickEventArgs> handler) => Buttons[-1] = (text, handler);
		public void SetButton2(string text, EventHandler<DialogClickEventArgs> handler) => Buttons[-2] = (text, handler);
		public void SetButton3(string text, EventHandler<DialogClickEventArgs> handler) => Buttons[-3] = (text, handler);

		public class Builder : Java.Lang.Object
		{
			readonly AlertDialog dialog;
			public Builder(Context context) { dialog = new AlertDialog(context); }
			public Builder SetTitle(string title) { dialog.SetTitle(title); return this; }
			public Builder SetView(View view) { dialog.SetView(view); return this; }
			public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.SetButton(text, handler); return this; }
			public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.SetButton2(text, handler); return this; }
			public Builder SetItems(Java.Lang.ICharSequence[] items, EventHandler<DialogClickEventArgs> handler)
			{
				dialog.Items = Array.ConvertAll(items, i => i.ToString());
				dialog.ItemsHandler = handler;
				return this;
			}
			/// <summary>
			/// Create hands back the one dialog this builder fills, so later Set calls on the
			/// builder still change it; Android's Create makes a new dialog on each call.
			/// </summary>
			public AlertDialog Create() => dialog;
			public AlertDialog Show() { dialog.Show(); return dialog; }
		}
	}

	public class DatePickerDialog : AlertDialog
	{
		public interface IOnDateSetListener
		{
			void OnDateSet(DatePicker view, int year, int month, int dayOfMonth);
		}

		public DatePickerDialog(Context context, IOnDateSetListener listener, int year, int month, int dayOfMonth) : base(context)
		{
			DatePicker = new DatePicker(context);
			DatePicker.UpdateDate(year, month, dayOfMonth);
			SetButton("OK", (s, e) => listener.OnDateSet(DatePicker, DatePicker.Year, DatePicker.Month, DatePicker.DayOfMonth));
			SetButton2("Cancel", (s, e) => { });
		}

		public DatePicker DatePicker { get; }
	}

	public class DialogFragment : Java.Lang.Object
	{
		public Activity Activity { get; private set; }
		public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Activity);

		/// <summary>
		/// The tag is ignored and the dialog is shown at once, unlike Android, which adds the
		/// fragment through a transaction and shows its dialog later.
		/// </summary>
		public void Show(FragmentManager manager, string tag)
		{
			Activity = manager.Owner;
			OnCreateDialog(null).Show();
		}
	}

	public class FragmentManager : Java.Lang.Object
	{
		internal FragmentManager(Activity owner) { Owner = owner; }
		internal readonly Activity Owner;
	}

	public class PendingIntent : Java.Lang.Object
	{
		PendingIntent(Intent intent) { Intent = intent; }
		internal Intent Intent { get; }
		/// <summary>
		/// The request code and flags are ignored and each call wraps a new object around the
		/// intent, whereas Android hands back a matching existing pending intent, and UpdateCurrent
		/// replaces its extras.
		/// </summary>
		public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(intent);
	}

	public class Notification : Java.Lang.Object
	{
		internal string Title, Text;
		internal PendingIntent ContentIntent;
		internal bool AutoCancel;
		internal Android.Net.Uri Sound;

		public class Builder : Java.Lang.Object
		{
			readonly Notification n = new Notification();
			public Builder(Context context) { }
			public Builder SetContentTitle(string title) { n.Title = title; return this; }
			public Builder SetContentText(string text) { n.Text = text; return this; }
			public Builder SetContentIntent(PendingIntent intent) { n.ContentIntent = intent; return this; }
			/// <summary>
			/// The icon is dropped, unlike Android, which keeps it to show the notification in the
			/// status bar.
			/// </summary>
			public Builder SetSmallIcon(int icon) { return this; }
			public Builder SetAutoCancel(bool autoCancel) { n.AutoCancel = autoCancel; return this; }
			public Builder SetSound(Android.Net.Uri sound) { n.Sound = sound; return this; }
			public Notification Build() => n;
		}
	}

	/// <summary>The status bar: notifications in the order posted; one posted again with the same id replaces it.</summary>
	public class NotificationManager : Java.Lang.Object
	{
		internal readonly List<(int id, Notification n)> Shown = new List<(int, Notification)>();

		public void Notify(int id, Notification notification)
		{
			lock (Shown)
			{
				Shown.RemoveAll(x => x.id == id);
				Shown.Add((id, notification));
			}
			Device.Current.Write("notification: " + notification.Title + ": " + notification.Text + (notification.Sound != null ? " (sound)" : ""));
		}

		public void CancelAll() { lock (Shown) Shown.Clear(); }
	}
}
