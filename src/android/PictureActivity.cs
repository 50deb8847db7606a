/*
 * Captures a driver or vehicle photo with the camera, shows it, and uploads it. Clicking an add
 * button records the picture type and launches the camera through MediaPicker. OnActivityResult
 * decodes the saved file, scales it to 1200 pixels wide, rotates it per its EXIF orientation and
 * swaps it into the static bitmap. The bitmap, its cached Base64 string and the picture type are
 * static, so they outlive a single activity instance, and OnResume redisplays the bitmap. Saving
 * passes the lazily encoded string to SharedPictureView.Upload with ResetImage as a callback,
 * while view-model property changes route through ViewEventHandler to menu and notification
 * helpers.
 */
using System;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;

using Android.App;
using Android.Graphics;
using Android.Widget;
using Android.OS;
using Android.Content;
using Android.Views;
using Android.Media;

using Xamarin.Media;

using galbevan.mobile3.shared;

namespace galbevan.mobile3.android
{
/// <summary>
/// <seealso cref="BaseActivity"/>
///
/// </summary>
    [Activity(Label = "Picture Capture", Icon = "@drawable/app_icon", ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation | global::Android.Content.PM.ConfigChanges.ScreenSize)]
    public class PictureActivity : BaseActivity, IHandlers
    {
        /// <summary>
        /// Set just before the camera launches and read at save time, so the upload uses the type
        /// of the last add button clicked.
        /// </summary>
        static PictureType pictureType;
        public Button addDriverPicture { get; private set; }
        
        public Button addVehiclePicture { get; private set; }

        public Button savePicture { get; private set; }

        /// <summary>
        /// Null means no picture; when a new capture replaces it, the old bitmap is disposed.
        /// </summary>
        static Bitmap imageBitmap;
        /// <summary>
        /// Cache for imageString; null means it must be re-encoded from imageBitmap on the next
        /// read.
        /// </summary>
        static string _imageString;
        public ImageView imageView { get; private set; }
        private Action<Activity> _indicateError;
        /// <summary>
        /// Each read passes the stored action through Helpers.MakeIndicateBogus; the setter stores
        /// the action as given.
        /// </summary>
        private Action<Activity> IndicateError { get { return Helpers.MakeIndicateBogus(_indicateError); } set { _indicateError = value; } }

        /// <summary>
        /// Gets or sets the view model.
        /// </summary>
        /// <value>The VM.</value>
        public ScheduleViewModel VM { get { return AppData.ScheduleVM; } set { AppData.ScheduleVM = value; } }
        /// <summary>
        /// Lazily encodes the bitmap as PNG bytes and then Base64, caching the result; assigning
        /// null discards the cache so the next read re-encodes.
        /// </summary>
        static string imageString
        {
            get
            {
                // With no bitmap, the getter returns whatever is cached, which is null after
                // ResetImage.
                if (imageBitmap != null && _imageString == null)
                    using (var stream = new System.IO.MemoryStream())
                    {
                        // PNG is lossless, so Android ignores the quality value of 75 here.
                        imageBitmap.Compress(Bitmap.CompressFormat.Png, 75, stream);
                        byte[] b = stream.ToArray();
                        _imageString = Convert.ToBase64String(b);
                    }
                return _imageString;
            }
            set { _imageString = value; }
        }
        /// <summary>
        /// When the activity is created.
        /// </summary>
        /// <param name="bundle"></param>
        protected override void OnCreate(Bundle bundle)
        {
            try
            {
                base.OnCreate(bundle);
                SetContentView(Resource.Layout.Picture);
            }
            catch (Exception ex) { Insightful.Report(ex); }
        }
        /// <summary>
        /// When the activity resume.
        /// </summary>
        protected override void OnResume()
        {
            try
            {
                base.OnResume();
                // Controls and events are set up on every resume, paired with UnRegisterEvents in
                // OnPause.
                this.CreateControls();
                this.RegisterEvents();
                imageView = FindViewById<ImageView>(Resource.Id.imageView1);
                // Redisplays the static picture, for example after returning from the camera or
                // after the activity is recreated.
                if (imageBitmap != null)
                    imageView.SetImageBitmap(imageBitmap);
            }
            catch (Exception ex) { Insightful.Report(ex); }
        }
        /// <summary>
        /// When the activity pause.
        /// </summary>
        protected override void OnPause()
        {
            try
            {
                this.UnRegisterEvents();
                base.OnPause();
            }
            catch (Exception ex) { Insightful.Report(ex); }
        }
        private void CapturePhoto()
        {
            try
            {
                MediaPicker mediaPicker = new MediaPicker(global::Android.App.Application.Context);

                if (!mediaPicker.IsCameraAvailable)
                {
                    this.ShowMessage2("Taking photo", "Camera is not available.");
                }
                else
                {
                    try
                    {

                        // Fixed directory and file name options for the photo the camera app
                        // saves.
                        var store = new Xamarin.Media.StoreCameraMediaOptions
                        {
                            Directory = "Sample",
                            Name = "test.jpg",
                        };

                        var intent = mediaPicker.GetTakePhotoUI(store);


                        // Request code 1; OnActivityResult does not check the code, so every
                        // result is handled the same way.
                        StartActivityForResult(intent, 1);



                    }
                    catch (Exception exc)
                    {
                        Console.WriteLine(exc.Message);
                    }
                }

            }
            catch (Exception exc)
            {
                Console.WriteLine(exc.Message);
            }
        }
        /// <summary>
        /// When the activity result.
        /// </summary>
        /// <param name="requestCode">Request code.</param>
        /// <param name="resultCode">Result code.</param>
        /// <param name="data">Data.</param>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            // Cancelling leaves the current picture and its cached string untouched.
            if (resultCode == Result.Canceled)
            {
                this.ShowMessage2("Cancelled", "Please try again if needed.");
                return;
            }
            // The continuation runs on the UI synchronization context so imageView can be updated;
            // a failed lookup throws at t.Result and is caught below.
            data.GetMediaFileExtraAsync(this).ContinueWith(t =>
            {
                try
                {
                    BitmapFactory.Options options = new BitmapFactory.Options();
                    using (Bitmap decodedBitmap = BitmapFactory.DecodeFile(t.Result.Path, options))
                    {
                        ExifInterface exif = new ExifInterface(t.Result.Path);
                        string orientation = exif.GetAttribute(ExifInterface.TagOrientation);
                        // Keeps the aspect ratio with integer arithmetic: a 3264x2448 photo
                        // becomes 1200 by 1200*2448/3264 = 900.
                        Bitmap bitmap = Bitmap.CreateScaledBitmap(decodedBitmap, 1200, (1200 * decodedBitmap.Height) / decodedBitmap.Width, false);
                        Matrix matrix = new Matrix();
                        // The EXIF tag is a string, so it is compared with the numeric value of
                        // the enum; any other value leaves the matrix as identity.
                        if (orientation == ((int)Orientation.Rotate90).ToString())
                        {
                            matrix.PostRotate(90);
                        }
                        else if (orientation == ((int)Orientation.Rotate270).ToString())
                        {
                            matrix.PostRotate(270);
                        }
                        // The old bitmap is held until the new one is shown, so the view never
                        // displays a disposed bitmap.
                        var previous = imageBitmap;
                        imageBitmap = Bitmap.CreateBitmap(bitmap, 0, 0, bitmap.Width, bitmap.Height, matrix, true);
                        // Drops the cached Base64 so the next read encodes the new picture.
                        imageString = null;
                        imageView.SetImageBitmap(imageBitmap);
                        // CreateBitmap can return the same instance when no rotation is applied,
                        // so the scaled bitmap is disposed only when it is a separate object.
                        if (bitmap != imageBitmap)
                            bitmap.Dispose();
                        previous?.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    Insightful.Report(ex);
                    this.ShowMessage2("Taking photo", "The picture could not be read.");
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }


        /// <summary>
        /// When the options menu is created.
        /// </summary>
        /// <param name="menu">Menu.</param>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            try
            {
                MenuInflater.Inflate(Resource.Menu.actionbarmenu, menu);
                // Wraps the menu's error item, then invokes it once so the icon reflects the
                // current state immediately.
                IndicateError = Helpers.MakeIndicateError(menu.FindItem(Resource.Id.actionIndicateError));
                IndicateError(this);
                return base.OnCreateOptionsMenu(menu);
            }
            catch (Exception ex) { Insightful.Report(ex); }
            // Reached only when inflation or setup threw.
            return false;
        }
        /// <summary>
        /// When the user select a option menu.
        /// </summary>
        /// <param name="item">The menu item that was selected.</param>
        /// <returns></returns>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            try
            {
                Helpers.OnOptionsItemSelected(this, item);
                // Every selection is reported as handled.
                return true;
            }
            catch (Exception ex) { Insightful.Report(ex); }
            return false;
        }
        /// <summary>
        /// Implements the <see cref="IHandlers"/> interface.
        ///  </summary>
        public void ViewEventHandler(object e, EventArgs args)
        {
            try
            {
                // Only property-change notifications are acted on, and unknown property names fall
                // through the switch.
                if (args is System.ComponentModel.PropertyChangedEventArgs)
                {
                    var ev = (System.ComponentModel.PropertyChangedEventArgs)args;
                    switch (ev.PropertyName)
                    {
                        case "IndicateError":
                            IndicateError(this);
                            break;
                        case "NotificationMessage":
                            MyNotification.NotificationMessage(this, VM);
                            break;
                        case "ScheduleDifference":
                            MyNotification.ScheduleDifference(this, VM);
                            break;
                        case "IsLoading":
                            Helpers.IfIsLoading(VM, this);
                            break;
                    }
                }

            }
            catch (Exception ex) { Insightful.Report(ex); }
        }
        /// <summary>
        /// Implements the <see cref="IHandlers"/> interface: the add buttons take a driver or a
        /// vehicle picture, save uploads the one shown.
        /// </summary>
        public async void ControlsHandler(object sender, EventArgs args)
        {
            try
            {
                // The sender is matched by reference against the button properties.
                if (sender == addDriverPicture)
                {
                    pictureType = PictureType.Driver;
                    CapturePhoto();
                }
                else if (sender == addVehiclePicture)
                {
                    pictureType = PictureType.Vehicle;
                    CapturePhoto();
                }
                else if (sender == savePicture)
                {
                    // Uploads the current string, null if nothing was captured, with the
                    // remembered type. Since the method is async void, the surrounding try is what
                    // catches failures after the await.
                    await SharedPictureView.Upload(imageString, pictureType, VM, this.ShowMessage2, ResetImage);
                }
            }
            catch (Exception ex) { Insightful.Report(ex); }
        }
        // Implements the IHandlers long click handler
        public void ControlsHandlerLongClick(object sender, EventArgs args)
        {
        }
        void ResetImage()
        {
            // Marshalled to the UI thread because the view is touched. Restores the placeholder
            // icon and clears both the bitmap and its cached string so a later save has nothing
            // stale to send.
            RunOnUiThread(() =>{ imageView.SetImageResource(global::Android.Resource.Drawable.ActionAddPicture); imageBitmap = null; imageString = null; });
        }
    }
}
