/*
 * Drives the username and password login screen. When a recent schedule login is still valid, it
 * skips the screen and resumes straight into the schedule. Controls and event handlers are created
 * on every resume and removed on pause. ViewEventHandler reacts to LoginViewModel changes: a
 * LoginObject change moves on to ScheduleLoginActivity, and an IsLoading change toggles the
 * loading view. LoginVM and ScheduleVM live in AppData, so other screens share the same instances.
 * The static keychain helpers turn the shared content provider's keychain path into delegates for
 * the shared login code.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using galbevan.mobile3.shared;
using Android.Graphics.Drawables;
using Android.Graphics;
using Android.Views;
using Android.Graphics.Drawables.Shapes;
using Microsoft.AppCenter.Crashes;
using galbevan.mobile3.android;
using System.ComponentModel;
using Android.Database;
using Android.Net;

namespace galbevan.mobile3.android
{
    [Activity(Label = "Login", Icon = "@drawable/app_icon")]
    public class LoginActivity : BaseActivity, IHandlers
    {
        /// <summary>
        /// Set by CreateControls, so these stay null until the first OnResume.
        /// </summary>
        public Button login_btn { get; private set; }
        public EditText username { get; private set; }
        public EditText password { get; private set; }
        public TextView txtVersion { get; private set; }

        /// <summary>
        /// Reads and writes AppData directly; the activity keeps no copy of its own.
        /// </summary>
        public LoginViewModel LoginVM
        {
            get { return AppData.LoginVM; }
            set { AppData.LoginVM = value; }
        }

        public ScheduleViewModel ScheduleVM
        {
            get { return AppData.ScheduleVM; }
            set { AppData.ScheduleVM = value; }
        }

        protected override void OnCreate(Bundle bundle)
        {
            try
            {
                base.OnCreate(bundle);

                SetContentView(Resource.Layout.login);
            }
            catch (Exception ex)
            {
                Insightful.Report(ex);
            }
        }

        protected override void OnResume()
        {
            try
            {
                base.OnResume();

                // Must run before username and txtVersion are used below, since they are null
                // until then.
                this.CreateControls();
                this.RegisterEvents();

                // A view model kept from before (its check already done) raises no UserName change.
                username.Text = LoginVM.UserName;
                txtVersion.Text = SharedLoginViews.VersionText();

                // A schedule login of today, under three hours old, resumes at the home screen
                // with the stored login and schedule, and the services start again.
                if (!SharedLoginViews.IsLoginExpired())
                {
                    // Set before the schedule calls so that the UserName and LoginObject changes
                    // they raise are ignored by ViewEventHandler. Without it those changes would
                    // push the user to ScheduleLoginActivity.
                    isAutoLogin = true;
                    // The shift items that the stored schedule got at its login are added again
                    // from the current shift state.
                    LoginVM.DriverSchedule.Events = LoginVM.DriverSchedule.Events.Where(ev => ev.EventType != ScheduleEventType.BeginShift && ev.EventType != ScheduleEventType.FinishShift).ToList();
                    // A future schedule resumes as it opened, without the services.
                    if (AppData.IsFutureSchedule)
                        SharedCalendarView.DriverSchedule(LoginVM, () => { StartActivity(typeof(HomeActivity)); Finish(); });
                    else
                        this.DriverSchedule(LoginVM, Helpers.IsLoading(this));
                }
            }
            catch (Exception ex)
            {
                Insightful.Report(ex);
            }
        }

        protected override void OnPause()
        {
            try
            {
                // Removing the handlers on pause stops a backgrounded instance from reacting to
                // view model changes; OnResume adds them again.
                this.UnRegisterEvents();

                base.OnPause();
            }
            catch (Exception ex)
            {
                Insightful.Report(ex);
            }
        }

        public void ViewEventHandler(object e, EventArgs args)
        {
            try
            {
                // Only property-change senders are handled, and the cast then expects args to be
                // PropertyChangedEventArgs.
                if (e is INotifyPropertyChanged)
                {
                    switch (((PropertyChangedEventArgs)args).PropertyName)
                    {
                        case "UserName":
                            if (isAutoLogin)
                                return;

                            // If the controls are not created yet, a new EditText is made so later
                            // writes have a target. That control is not part of the layout.
                            if (username != null)
                            {
                                if (LoginVM != null)
                                    username.Text = LoginVM.UserName;
                                else
                                {
                                    Insightful.Track("LoginActivityViewEventHandlerLoginVMNull");
                                    username.Text = "";
                                }
                            }
                            else
                            {
                                Insightful.Track("LoginActivityViewEventHandlerUsernameNull");
                                username = new EditText(this);
                            }

                            break;

                        case "LoginObject":

                            if (isAutoLogin)
                                return;

                            // A new login object means the credentials were accepted. The flow
                            // moves on to run and vehicle entry and this activity is finished, so
                            // Back does not return to it.
                            StartActivity(typeof(ScheduleLoginActivity));
                            Finish();

                            break;

                        case "IsLoading":
                            Helpers.IfIsLoading(LoginVM, this);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Insightful.Report(ex);
            }
        }

        /// <summary>
        /// The Proceed button starts a fresh LoginActivity and finishes this one.
        /// </summary>
        private void ShowRestartMessage(string title, string message)
        {
            this.ShowMessage4(title, message, "Proceed", () =>
            {
                using (var intent = new Intent(this, typeof(LoginActivity)))
                {
                    StartActivity(intent);
                }

                Finish();
            });
        }

        /// <summary>
        /// Passed to SharedLoginViews.Login so the view model takes the typed values at the moment
        /// the login runs.
        /// </summary>
        private void ApplyCredentials()
        {
            LoginVM.UserName = username.Text;
            LoginVM.Password = password.Text;
        }

        /// <summary>
        /// Nothing in this class sets isAutoLogin back to false, so once OnResume sets it, it holds
        /// for the life of this instance.
        /// </summary>
        bool isAutoLogin = false;
        int secretCount;

        /// <summary>
        /// Each call of the returned delegate inserts one keychain row with a fresh GUID id.
        /// Earlier rows stay, and QueryKeychain reads the last one.
        /// </summary>
        public static Action<string, string> PutKeychain(Activity act)
        {
            return (un, pw) =>
            {
                ContentValues contentValues = new ContentValues(3);
                contentValues.Put("id", Guid.NewGuid().ToString());
                contentValues.Put("username", un);
                contentValues.Put("password", pw);
                act.ContentResolver.Insert(Android.Net.Uri.WithAppendedPath(SharedContentProvider.CONTENT_URI, SharedContentProvider.KEYCHAIN_PATH), contentValues);
            };
        }

        /// <summary>
        /// The delete passes no selection, so every row under the keychain path is removed.
        /// Failures are reported, not thrown.
        /// </summary>
        public static Action DeleteKeychain(Activity act)
        {
            return () => {

                try {
                    //The actual queryURI to purge
                    Android.Net.Uri deleteUri = Android.Net.Uri.WithAppendedPath(SharedContentProvider.CONTENT_URI, SharedContentProvider.KEYCHAIN_PATH);

                    act.ContentResolver.Delete(deleteUri, null, null);
                }
                catch(Exception ex) {
                    Insightful.Report(ex);
                }
            };
        }

        /// <summary>
        /// Reads the username and password from the last row the provider returns. On an empty
        /// result MoveToLast finds no row and GetString throws; that is reported and the delegate
        /// returns null.
        /// </summary>
        public static Func<Keychain> QueryKeychain(Activity act)
        {
            return () =>
            {
                try
                {
                    var uri = Android.Net.Uri.WithAppendedPath(SharedContentProvider.CONTENT_URI, SharedContentProvider.KEYCHAIN_PATH);
                    using (var cursor = act.ContentResolver.Query(uri, null, null, null, null))
                    {
                        cursor.MoveToLast();
                        return new Keychain { Username = cursor.GetString(cursor.GetColumnIndex("username")), Password = cursor.GetString(cursor.GetColumnIndex("password")) };
                    }
                }
                catch (Exception ex)
                {
                    Insightful.Report(ex);
                    return null;
                }
            };
        }

        void RestartActivity()
        {
            Finish();
            this.StartActivity(Intent);
        }

        /// <summary>
        /// Only the login button is handled. The shared login gets the keychain writer, loading
        /// toggle, credential copier and message dialog as callbacks.
        /// </summary>
        public async void ControlsHandler(object sender, EventArgs args)
        {
            try
            {
                if (sender == login_btn)
                {
                    await SharedLoginViews.Login(PutKeychain(this), Helpers.IsLoading(this), LoginVM, ApplyCredentials, this.ShowMessage2);
                }
            }
            catch (Exception ex)
            {
                Insightful.Report(ex);
            }
        }

        public void ControlsHandlerLongClick(object sender, EventArgs args) { }

    }

}
