// Stand-ins for the libraries the app links besides Android itself: Google Play services location
// (Android.Gms.*), AndroidHUD, Xamarin.Media (camera), Xamarin.Controls (signature pad),
// DSoft.Messaging (a working publish/subscribe bus), Microsoft.AppCenter (writes to the device log),
// Science.Robie (great-circle distances through Xamarin.Essentials) and the resource class of
// Microsoft.Azure.Amqp that Resource.Designer.cs assigns.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Host;
using Android.OS;
using Android.Widget;

namespace Android.Gms.Common
{
	/// <summary>Why a connection failed; the stand-in client always connects.</summary>
	public class ConnectionResult : Java.Lang.Object
	{
		ConnectionResult() { }
	}

	public interface IGooglePlayServicesClientConnectionCallbacks : Android.Runtime.IJavaObject
	{
		void OnConnected(Bundle connectionHint);
	}

	public interface IGooglePlayServicesClientOnConnectionFailedListener : Android.Runtime.IJavaObject { }
}

namespace Android.Gms.Location
{
	public interface ILocationListener : Android.Runtime.IJavaObject
	{
		void OnLocationChanged(Android.Locations.Location location);
	}

	public class LocationRequest : Java.Lang.Object
	{
		public const int PriorityHighAccuracy = 100;
		/// <summary>Fixes come when the device is given one (gps), whatever the request asks.</summary>
		public LocationRequest SetPriority(int priority) => this;
		/// <summary>
		/// As with SetPriority, the interval is dropped here, whereas Play services uses it to pace
		/// location updates.
		/// </summary>
		public LocationRequest SetInterval(long millis) => this;
		public LocationRequest SetFastestInterval(long millis) => this;
	}

	/// <summary>The fused location client; fixes come from the device's gps command.</summary>
	public class LocationClient : Java.Lang.Object
	{
		readonly Android.Gms.Common.IGooglePlayServicesClientConnectionCallbacks callbacks;

		/// <summary>
		/// The context and the failure listener are ignored, so unlike Play services no connection
		/// failure is ever reported.
		/// </summary>
		public LocationClient(Context context, Android.Gms.Common.IGooglePlayServicesClientConnectionCallbacks connectionCallbacks,
			Android.Gms.Common.IGooglePlayServicesClientOnConnectionFailedListener connectionFailedListener)
		{
			callbacks = connectionCallbacks;
		}

		public bool IsConnected { get; private set; }
		bool IsConnecting;

		/// <summary>Connects; the callback's OnConnected follows on the UI thread.</summary>
		public void Connect()
		{
			if (IsConnected || IsConnecting) return;
			IsConnecting = true;
			UiLoop.Main.Post(() =>
			{
				if (!IsConnecting) return;
				IsConnecting = false;
				IsConnected = true;
				callbacks.OnConnected(null);
			});
		}

		public void Disconnect()
		{
			IsConnected = IsConnecting = false;
			Device.Current.RemoveLocationListeners(this, null);
		}

		public void RequestLocationUpdates(LocationRequest request, ILocationListener listener)
		{
			if (!IsConnected) throw new Java.Lang.Exception("Not connected. Call Connect() and wait for onConnected() to be called.");
			Device.Current.AddLocationListener(this, listener);
		}

		public void RemoveLocationUpdates(ILocationListener listener) => Device.Current.RemoveLocationListeners(this, listener);
	}
}

namespace Android.Gms.Maps.Model
{
	/// <summary>The app imports this namespace and uses nothing in it.</summary>
	public class LatLng : Java.Lang.Object
	{
		LatLng() { }
	}
}

namespace AndroidHUD
{
	public enum MaskType { None = 1, Clear = 2, Black = 3 }

	/// <summary>The loading overlay; the device prints its status while it shows.</summary>
	public class AndHUD
	{
		public static AndHUD Shared { get; } = new AndHUD();
		public Dialog CurrentDialog { get; private set; }
		internal string Status;
		internal Activity Owner;

		/// <summary>
		/// Only status and context take effect here, and progress, mask, timeout, click and cancel
		/// callbacks are ignored, so unlike AndHUD the overlay never dismisses itself when a
		/// timeout runs out.
		/// </summary>
		public void Show(Context context, string status = null, int progress = -1, MaskType maskType = MaskType.Black,
			TimeSpan? timeout = null, Action clickCallback = null, bool centered = true, Action cancelCallback = null)
		{
			OnUi(() =>
			{
				Status = status;
				Owner = context as Activity ?? Device.Current.CurrentActivity;
				CurrentDialog ??= new Dialog(context);
				CurrentDialog.Showing = true;
			});
		}

		public void Dismiss(Context context = null)
		{
			OnUi(() =>
			{
				if (CurrentDialog != null) CurrentDialog.Showing = false;
				CurrentDialog = null;
				Status = null;
				Owner = null;
			});
		}

		static void OnUi(Action a)
		{
			if (UiLoop.IsUiThread) a(); else UiLoop.Main.Post(a);
		}
	}

	public partial class Resource
	{
		public partial class Attribute
		{
			public static int ahBarColor, ahBarLength, ahBarWidth, ahCircleColor, ahDelayMillis, ahRadius, ahRimColor, ahRimWidth,
				ahSpinSpeed, ahText, ahTextColor, ahTextSize;
		}

		public partial class Drawable
		{
			public static int ic_errorstatus, ic_successstatus, roundedbg, roundedbgdark;
		}

		public partial class Id
		{
			public static int loadingImage, loadingProgressBar, loadingProgressWheel, textViewStatus;
		}

		public partial class Layout
		{
			public static int loading, loadingimage, loadingprogress;
		}

		public partial class String
		{
			public static int library_name;
		}

		public partial class Styleable
		{
			public static int[] ProgressWheel;
			public static int ProgressWheel_ahBarColor, ProgressWheel_ahBarLength, ProgressWheel_ahBarWidth, ProgressWheel_ahCircleColor,
				ProgressWheel_ahDelayMillis, ProgressWheel_ahRadius, ProgressWheel_ahRimColor, ProgressWheel_ahRimWidth,
				ProgressWheel_ahSpinSpeed, ProgressWheel_ahText, ProgressWheel_ahTextColor, ProgressWheel_ahTextSize;
		}
	}
}

namespace Microsoft.Azure.Amqp
{
	public partial class Resource
	{
		public partial class String
		{
			public static int ApplicationName;
		}
	}
}

namespace Xamarin.Media
{
	public class StoreCameraMediaOptions
	{
		public string Directory { get; set; }
		public string Name { get; set; }
	}

	public sealed class MediaFile
	{
		internal MediaFile(string path) { Path = path; }
		public string Path { get; }
	}

	/// <summary>The camera: its intent opens the device's camera, which returns the file given by the photo command.</summary>
	public class MediaPicker
	{
		internal const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
		internal const string ExtraPath = "path";

		public MediaPicker(Context context) { }
		/// <summary>
		/// Fixed at true in this stub, unlike Xamarin.Media, which asks the device whether it has a
		/// camera.
		/// </summary>
		public bool IsCameraAvailable => true;

		/// <summary>The photo is stored as Pictures/Directory/Name in the app's data folder.</summary>
		public Intent GetTakePhotoUI(StoreCameraMediaOptions options)
		{
			var dir = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "Pictures", options.Directory ?? "");
			var name = options.Name ?? "IMG_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".jpg";
			return new Intent(ActionImageCapture).PutExtra(ExtraPath, System.IO.Path.Combine(dir, name));
		}
	}

	public static class MediaPickerExtensions
	{
		public static Task<MediaFile> GetMediaFileExtraAsync(this Intent self, Context context)
		{
			var path = self.GetStringExtra(MediaPicker.ExtraPath);
			return path == null ? Task.FromException<MediaFile>(new ArgumentException("Intent holds no media file")) : Task.FromResult(new MediaFile(path));
		}
	}
}

namespace Xamarin.Controls
{
	/// <summary>The signature pad; the device's sign command draws a stroke on it.</summary>
	public class SignaturePadView : RelativeLayout
	{
		internal const int PadWidth = 600, PadHeight = 200;
		readonly List<(float x, float y)[]> strokes = new List<(float, float)[]>();

		public SignaturePadView(Context context) : base(context)
		{
			Caption = new TextView(context);
			SignaturePrompt = new TextView(context) { Text = "X" };
			AddView(Caption);
			AddView(SignaturePrompt);
		}

		public TextView Caption { get; }
		public TextView SignaturePrompt { get; }
		public Color BackgroundColor { get; set; } = Color.White;
		public Color StrokeColor { get; set; } = Color.Black;
		public float StrokeWidth { get; set; } = 2;
		public bool IsBlank => strokes.Count == 0;
		internal void AddStroke((float x, float y)[] points) => strokes.Add(points);

		/// <summary>The strokes drawn on the pad's background, PadWidth x PadHeight pixels.</summary>
		public Bitmap GetImage()
		{
			var bmp = new Bitmap(PadWidth, PadHeight);
			for (int i = 0; i < bmp.Pixels.Length; i += 4)
			{
				bmp.Pixels[i] = BackgroundColor.R; bmp.Pixels[i + 1] = BackgroundColor.G; bmp.Pixels[i + 2] = BackgroundColor.B; bmp.Pixels[i + 3] = BackgroundColor.A;
			}
			float r = Math.Max(StrokeWidth / 2, 0.5f);
			foreach (var s in strokes)
				for (int k = 0; k + 1 < s.Length; k++)
				{
					float dx = s[k + 1].x - s[k].x, dy = s[k + 1].y - s[k].y;
					int steps = (int)Math.Max(1, Math.Sqrt(dx * dx + dy * dy));
					for (int t = 0; t <= steps; t++)
						Dot(bmp, s[k].x + dx * t / steps, s[k].y + dy * t / steps, r);
				}
			return bmp;
		}

		void Dot(Bitmap bmp, float cx, float cy, float r)
		{
			for (int y = (int)(cy - r); y <= cy + r; y++)
				for (int x = (int)(cx - r); x <= cx + r; x++)
					if (x >= 0 && y >= 0 && x < bmp.Width && y < bmp.Height && (x - cx) * (x - cx) + (y - cy) * (y - cy) <= r * r)
					{
						int i = (y * bmp.Width + x) * 4;
						bmp.Pixels[i] = StrokeColor.R; bmp.Pixels[i + 1] = StrokeColor.G; bmp.Pixels[i + 2] = StrokeColor.B; bmp.Pixels[i + 3] = StrokeColor.A;
					}
		}
	}
}

namespace DSoft.Messaging
{
	public class MessageBusEvent
	{
		public string EventId { get; set; }
		public object[] Data { get; set; }
	}

	public class MessageBusEventHandler
	{
		public string EventId { get; set; }
		public Action<object, MessageBusEvent> EventAction { get; set; }
	}

	/// <summary>Handlers registered for an event id run, in order of registration, on the thread that posts it.</summary>
	public class MessageBus
	{
		public static MessageBus Default { get; } = new MessageBus();
		readonly List<MessageBusEventHandler> handlers = new List<MessageBusEventHandler>();

		public void Register(MessageBusEventHandler eventHandler)
		{
			lock (handlers) handlers.Add(eventHandler);
		}

		public void Clear(string eventId)
		{
			lock (handlers) handlers.RemoveAll(h => h.EventId == eventId);
		}

		public void Post(string eventId, object sender, object[] data)
		{
			MessageBusEventHandler[] matching;
			lock (handlers) matching = handlers.Where(h => h.EventId == eventId).ToArray();
			var evt = new MessageBusEvent { EventId = eventId, Data = data ?? new object[0] };
			foreach (var h in matching) h.EventAction?.Invoke(sender, evt);
		}
	}
}

namespace Microsoft.AppCenter
{
	public static class AppCenter
	{
		/// <summary>
		/// The app secret is ignored and no service starts or uploads anything, unlike App Center;
		/// only the service names reach the device log.
		/// </summary>
		public static void Start(string appSecret, params Type[] services) =>
			Device.WriteLog("appcenter: start " + string.Join(", ", services.Select(s => s.Name)));
	}
}

namespace Microsoft.AppCenter.Analytics
{
	public static class Analytics
	{
		public static void TrackEvent(string name, IDictionary<string, string> properties = null) =>
			Device.WriteLog("analytics: " + name + (properties == null || properties.Count == 0 ? "" : " " + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value))));
	}
}

namespace Microsoft.AppCenter.Crashes
{
	public static class Crashes
	{
		public static void TrackError(Exception exception, IDictionary<string, string> properties = null) =>
			Device.WriteLog("crashes: " + exception.GetType().Name + ": " + exception.Message
				+ (properties == null || properties.Count == 0 ? "" : " " + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value))));
	}
}

namespace Science.Robie
{
	public class WorldPoint
	{
		public WorldPoint(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
		public double Latitude { get; }
		public double Longitude { get; }
	}

	public class GeometricsBLL
	{
		public WorldPoint ToWorld(double latitude, double longitude) => new WorldPoint(latitude, longitude);
	}

	public class WorldLine
	{
		readonly WorldPoint from, to;
		public WorldLine(WorldPoint from, WorldPoint to) { this.from = from; this.to = to; }

		/// <summary>The great-circle distance, from Xamarin.Essentials.</summary>
		public double DistanceInMeters() =>
			Xamarin.Essentials.Location.CalculateDistance(from.Latitude, from.Longitude, to.Latitude, to.Longitude, Xamarin.Essentials.DistanceUnits.Kilometers) * 1000;
	}
}
