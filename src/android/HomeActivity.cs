/*
 * Shows the driver, vehicle and run names and adjusts the menu buttons to the app state on every
 * resume: the inspection button is removed when inspections are off, and messages, timekeeping,
 * logout-login and inspection are disabled while AppData.IsFutureSchedule is set. View model
 * notifications arrive through ViewEventHandler and become error indicators, notifications or
 * loading state. Logging out takes effect in OnPause, which clears the app data when isLoggingOut
 * is set. It can also launch another installed app by package name, falling back to that app's
 * store page.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;

using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Content.PM;
using galbevan.mobile3.shared;
using Android.Content;
using System.Runtime.CompilerServices;

namespace galbevan.mobile3.android
{
    [Activity(Label = "Home", Icon = "@drawable/app_icon", ConfigurationChanges = ConfigChanges.KeyboardHidden | ConfigChanges.ScreenSize)]
    public partial class HomeActivity : BaseActivity, IHandlers
    {
        #region Vars

        /// <summary>
        /// When true, the next OnPause clears the app data; OnResume sets it back to false on every
        /// return to this screen.
        /// </summary>
        bool isLoggingOut;

        #endregion



        #region Properties

        public IMenuItem warning { get; private set; }
        public Button inspection_btn { get; private set; }
        public Button showSchedule_btn { get; private set; }
        public Button showMessages_btn { get; private set; }
        public Button showPhoneNumbers_btn { get; private set; }
        public Button showPictures_btn { get; private set; }
        public Button logout_btn { get; private set; }
        public Button logout_login_btn { get; private set; }
        public Button showTimekeeping_btn { get; private set; }

        Action<Activity> _indicateError;
        /// <summary>
        /// Same pattern as the detail screen: the stored menu delegate is passed through
        /// Helpers.MakeIndicateBogus on every read.
        /// </summary>
        Action<Activity> IndicateError
        {
            get { return Helpers.MakeIndicateBogus(_indicateError); }
            set { _indicateError = value; }
        }

        /// <summary>
        /// Both forward to AppData, so the view models are shared with the other screens rather
        /// than owned here.
        /// </summary>
        public ScheduleViewModel ScheduleVM
        {
            get { return AppData.ScheduleVM; }
            set { AppData.ScheduleVM = value; }
        }
        public LoginViewModel LoginVM
        {
            get { return AppData.LoginVM; }
            set { AppData.LoginVM = value; }
        }

        #endregion


        #region Lifecycle

        protected override void OnCreate(Bundle bundle)
        {
            try
            {
                base.OnCreate(bundle);
                SetContentView(Resource.Layout.HomeScreen);
                this.CreateBridge();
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
                this.CreateControls();
                this.RegisterEvents();
                

                // Detaches a button from its parent only when isHide is true; a null button or one
                // already detached (no parent) is skipped, so a repeat call does nothing.
                Action<Button, bool> removeButton = (button, isHide) =>
                {
                    if (button != null)
                    {
                        var parent = (ViewGroup)button.Parent;
                        if (isHide && parent != null)
                            parent.RemoveView(button);
                    }
                };

                // Sets Enabled to the opposite of isDisable, so passing false re-enables a button
                // disabled on an earlier resume.
                Action<Button, bool> disableButton = (button, isDisable) =>
                {
                    if (button != null)
                        button.Enabled = !isDisable;
                };
                
                //Nothing to inspect
                if (!AppData.IsVehicleInspectionEnabled)
                {
                    // Inspection is removed when the feature is off, but only disabled, not
                    // removed, while IsFutureSchedule is set.
                    removeButton(inspection_btn, true);
                }
                //offline, not inspected
                else if (AppData.IsFutureSchedule)
                {
                    disableButton(inspection_btn, true);
                }


                //Not offline, enable controls
                disableButton(this.showMessages_btn, AppData.IsFutureSchedule);
                disableButton(showTimekeeping_btn, AppData.IsFutureSchedule);
                disableButton(this.logout_login_btn, AppData.IsFutureSchedule);
                // Timekeeping is disabled first and then removed entirely when
                // TimekeepingData.IsTimekeeping() is false.
                removeButton(showTimekeeping_btn, !TimekeepingData.IsTimekeeping());
                
                var tvUserName = FindViewById<TextView>(Resource.Id.tvUserName);
                tvUserName.Text = "Driver: " + LoginVM.UserName;
                var tvVehicle = FindViewById<TextView>(Resource.Id.tvVehicle);
                // LoginVM.DriverSchedule must be set; if it is null the exception is reported and
                // the rest of OnResume, including the isLoggingOut reset, is skipped.
                tvVehicle.Text = "Vehicle: " + LoginVM.DriverSchedule.VehicleName;
                var tvRun = FindViewById<TextView>(Resource.Id.tvRun);
                tvRun.Text = "Run: " + LoginVM.DriverSchedule.RunName;

                isLoggingOut = false; //in case they click back from messages
            }
            catch (Exception ex)
            {
                Insightful.Report(ex);
            }

        }

        protected override void OnPause()
        {
            // base.OnPause runs first and outside the try, unlike the other lifecycle methods in
            // these screens.
            base.OnPause();
            try
            {
                this.UnRegisterEvents();

                // Data is cleared only after UnRegisterEvents, when this screen no longer receives
                // view model events.
                if (isLoggingOut)
                    AppData.ClearAppData(false);
            }
            catch (Exception ex)
            {
                Insightful.Report(ex);
            }
        }

        /// <summary>
        /// The empty override keeps the back button from leaving the home screen.
        /// </summary>
        public override void OnBackPressed()
        {
            //do nothing
        }

        #endregion

        #region Bridge Events

        public void ViewEventHandler(object e, EventArgs args)
        {

            try
            {
                var eventArgument = args as System.ComponentModel.PropertyChangedEventArgs;
                if (eventArgument != null)
                {
                    switch (eventArgument.PropertyName)
                    {
                        case "IndicateError":
                            IndicateError(this);
                            break;
                        case "NotificationMessage":
                            MyNotification.NotificationMessage(this, ScheduleVM, false);
                            break;
                        case "ScheduleDifference":
                            MyNotification.ScheduleDifference(this, ScheduleVM, false, false);
                            break;
                        case "IsLoading":
                            // Loading state is read from LoginVM here, while the other cases use
                            // ScheduleVM.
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
        #endregion

        #region Event Handling

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            try
            {
                MenuInflater.Inflate(Resource.Menu.homemenu, menu);
                IndicateError = Helpers.MakeIndicateError(menu.FindItem(Resource.Id.action_info));
                IndicateError(this);
                return base.OnCreateOptionsMenu(menu);
            }
            catch (Exception ex)
            {
                Insightful.Report(ex);
            }
            return false;
        }
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            try
            {
                Helpers.OnOptionsItemSelected(this, item, null);
                return true;
            }
            catch (Exception ex)
            {
                Insightful.Report(ex);
            }
            return false;
        }
        #endregion

        #region Controls

        #region Open Medicheck
        static bool openApp(Context context, string packageName)
        {
            try
            {
                Intent intent = context.PackageManager.GetLaunchIntentForPackage(packageName);
                if (intent == null)
                    return false;

                intent.AddCategory(Intent.CategoryLauncher);
                Dictionary<string, object> galbevanInspect = new Dictionary<string, object>()
                {
                    {"UserName", AppData.LoginVM.UserName},
                    {"Password", AppData.LoginVM.Password }
                };
                var output = JsonConvert.SerializeObject(galbevanInspect);

                intent.PutExtra("galbevaninspect", output);

                context.StartActivity(intent);
                return true;
            }
            catch (Exception ex)
            {
                Insightful.Report(ex);
                return false;
            }
        }

        /// <summary>
        /// Launches another installed app by package name with an "activity" extra naming
        /// ScheduleLoginActivity and a new random GUID string as oneTimeLoginToken on each call.
        /// Returns false when the package has no launch intent; only NameNotFoundException is
        /// caught, so other failures propagate.
        /// </summary>
        public static bool OpenApp(Context context, string packageName)
        {
            try
            {
                Intent intent = context.PackageManager.GetLaunchIntentForPackage(packageName);
                if (intent == null)
                    return false;
                intent.PutExtra("activity", "ScheduleLoginActivity");
                intent.PutExtra("oneTimeLoginToken", System.Guid.NewGuid().ToString());

                context.StartActivity(intent);
                return true;
            }
            catch (PackageManager.NameNotFoundException)
            {
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Long clicks are ignored on this screen.
        /// </summary>
        public void ControlsHandlerLongClick(object sender, EventArgs args)
        {
        }

        /// <summary>
        /// Tries to open the app named by appPackage; if that fails it opens the store page with
        /// the market: scheme and, if that start throws, with the web store address instead.
        /// </summary>
        void goProAppMedicheck()
        {
            string appPackage = "galbevan.mobile3.medicheck";
            bool openedProApp = OpenApp(this, appPackage);
            if (!openedProApp)
            {
                try
                {
                    StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse("market://details?id=" + appPackage)));
                }
                catch (Exception)
                {
                    StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse("http://play.google.com/store/apps/details?id=" + appPackage)));
                }
            }
        }

        /// <summary>
        /// Shows a prompt whose Proceed button opens LoginActivity and closes this screen; the
        /// intent is disposed after StartActivity.
        /// </summary>
        void DoInspection(string title, string message)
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
        #endregion

    }
}
