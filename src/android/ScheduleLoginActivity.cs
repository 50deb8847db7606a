/*
 * Drives the second login step. The driver picks a destination from a spinner and enters a run and
 * a vehicle. The spinner position is mapped through login_options_source to a key kept in
 * loginDestination. That key hides the run field for vehicle inspection and decides what the login
 * button does. A run login picks a service endpoint, validates the run, caches today's Julian date
 * and loads today's schedule. An inspection login opens the inspection app, and a future schedule
 * asks for a date and opens that schedule.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using galbevan.mobile3.shared;
using galbevan.mobile3.android;
using System.ComponentModel;
using Android.Views;

namespace galbevan.mobile3.android
{
    /// <summary>
    /// Listing Orientation as a handled change stops Android from recreating the activity on that
    /// change, so loginDestination and _isAlreadyLoggedIn are kept.
    /// </summary>
    [Activity(Label = "Login Portal", Icon = "@drawable/app_icon", ConfigurationChanges = ConfigChanges.Orientation)]
    public class ScheduleLoginActivity : BaseActivity, IHandlers
    {
        public Button scheduleLogin_btn { get; private set; }
        public EditText run { get; private set; }
        public EditText vehicle { get; private set; }
        public TextView runLabel { get; private set; }
        public TextView vehicleLabel { get; private set; }
        ArrayAdapter<string> scheduleLoginDestinationArrayAdapter;
        /// <summary>
        /// Reset on every resume. After a run passes validation it records whether AppData already
        /// held login info. It is then passed to the schedule and date-approval calls.
        /// </summary>
        bool _isAlreadyLoggedIn;
        /// <summary>
        /// Null until the spinner raises its first ItemSelected. While it is null, no case of the
        /// login switch matches and the button does nothing.
        /// </summary>
        string loginDestination = null;

        public LoginViewModel LoginVM
        {
            get { return AppData.LoginVM; }
            set { AppData.LoginVM = value; }
        }

        protected override void OnCreate(Bundle bundle)
        {
            try
            {
                base.OnCreate(bundle);

                SetContentView(Resource.Layout.scheduleLogin);

                this.CreateBridge();

                var mSpinner = FindViewById<Spinner>(Resource.Id.loginSpinner);

                mSpinner.ItemSelected += loginDestination_ItemSelected;

                // The visible labels come from one of two arrays, chosen by whether vehicle
                // inspection is enabled. The keys are always read from login_options_source by
                // position, so both label arrays must list their entries in that source array's
                // order.
                var mArrayAdapter = ArrayAdapter.CreateFromResource(this, !AppData.IsVehicleInspectionEnabled ? Resource.Array.login_options : Resource.Array.login_options_with_vehicle_inspection, Android.Resource.Layout.SimpleSpinnerItem);

                mArrayAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);

                mSpinner.Adapter = mArrayAdapter;
            }
            catch (Exception ex)
            {
                Insightful.Report(ex);
            }
        }

        void loginDestination_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            // The selected position indexes the key array directly; for example, the third visible
            // entry maps to the third key.
            var array = Resources.GetStringArray(Resource.Array.login_options_source);

            loginDestination = array[e.Position];

            var runLayout = FindViewById<LinearLayout>(Resource.Id.runLayout);

            switch (loginDestination)
            {
                // Inspection needs only a vehicle, so the run row is collapsed with Gone, which
                // also frees its space.
                case "inspect_vehicle":
                    runLayout.Visibility = ViewStates.Gone;
                    runLayout.RequestLayout();
                    break;

                default:
                    var vehicleLayout = FindViewById<LinearLayout>(Resource.Id.vehicleLayout);
                    runLayout.Visibility = ViewStates.Visible;
                    runLayout.RequestLayout();
                    break;
            }
        }

        protected override void OnResume()
        {
            try
            {
                base.OnResume();

                this.CreateControls();
                this.RegisterEvents();

                // Labels and the logged-in flag are reset each time the screen returns to the
                // foreground.
                runLabel.Text = "Run";
                vehicleLabel.Text = "Vehicle";

                _isAlreadyLoggedIn = false;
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
                // Of all property changes, only IsLoading is acted on here.
                if (args is PropertyChangedEventArgs)
                {
                    switch (((PropertyChangedEventArgs)args).PropertyName)
                    {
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

        public async void ControlsHandler(object sender, EventArgs args)
        {
            try
            {
                if (sender == scheduleLogin_btn)
                {
                    switch (loginDestination)
                    {
                        #region
                        case "login_run":
                            // The site's short name selects its service URL, and the run API path
                            // is appended to it. When no site matches, the literal "uns" is used
                            // as the base.
                            var siteKvp = await AppData.SiteRepo.GetSiteByShortName(LoginVM.Site);
                            AppData.ApiRoot = (siteKvp == null ? "uns" : siteKvp.Value.ServiceUrl) + ApiServices.Run;

                            // Each button sets ServicesTest and then ApiRoot. Prod clears
                            // ServicesTest and keeps the site-derived root; the other three set
                            // ServicesTest and replace the root with a fixed address. Because each
                            // lambda assigns ServicesTest just before reading it, each conditional
                            // always takes the same branch.
                            this.ShowMessage10("Choose Endpoint", "Please choose an endpoint.", "Prod", () =>
                            {
                                AppData.ServicesTest = false;
                                AppData.ApiRoot = (AppData.ServicesTest ?
                        "https://test-services.example/MediDrive5/Service1/RunMobileService.svc/" : AppData.ApiRoot);
                            }
                       , "Test", () =>
                       {
                           AppData.ServicesTest = true;
                           AppData.ApiRoot = (AppData.ServicesTest ?
                   "https://test-services.example/MediDrive5/Service1/RunMobileService.svc/" : AppData.ApiRoot);
                       }
                       , "Prod2", () =>
                       {
                           AppData.ServicesTest = true;
                           AppData.ApiRoot = (AppData.ServicesTest ?
                   "https://mobile-services.district.example/MediDrive5/Service1/RunMobileService.svc/" : AppData.ApiRoot);
                       }
                       , "Test2", () =>
                       {
                           AppData.ServicesTest = true;
                           AppData.ApiRoot = (AppData.ServicesTest ?
                   "https://mobile-services.district.example/MediDrive5_Test/Service1/RunMobileService.svc/" : AppData.ApiRoot);
                       }
                            );

                            // A false result ends this case without logging in. The check gets the
                            // typed run and the logged-in flag from before this attempt.
                            if (!LoginUtility.CurrentRun.ApplyPropertiesFromRunInputs(isAlreadyLoggedIn: _isAlreadyLoggedIn, run: run.Text))
                                break;

                            LoginVM.RunNumber = run.Text;

                            // Recorded only after the run passes validation, so a rejected run
                            // leaves the flag false.
                            _isAlreadyLoggedIn = AppData.LoginInfo != null;

                            // Today's Julian date is fetched once and cached in AppData; later run
                            // logins reuse it.
                            if (AppData.JulianDate == null)
                            {
                                var jd = new ScheduleJulianDate();

                                await jd.GetJulianDateForToday();

                                if (jd != null)
                                {
                                    AppData.JulianDate = new XJulianDate {
                                        JulianDays = jd.JulianDays,
                                        Day = jd.Day,
                                        Month = jd.Month
                                    };
                                }
                            }

                            // The session log is written only when DoLoginToScheduleActivity
                            // reports a connected device. The route title is the display run
                            // number followed by " Route".
                            if (await this.DoLoginToScheduleActivity(loginDestination, args, $"{LoginVM.DisplayRunNumber()} Route"))
                            {
                                var session = new SessionLogAdd {
                                    RunNumber = LoginVM.RunNumber,
                                    UserName = LoginVM.UserName
                                };

                                await session.AddSessionLog(isRunLogin: true);
                            }

                            break;
                        #endregion
                        #region
                        case "inspect_vehicle":
                            // OpenInspectionApp is handed over as the callback, so the app is
                            // opened by the shared code once its checks on vehicle and run pass.
                            SharedLoginViews.InspectionLogin(OpenInspectionApp, LoginVM, Helpers.IsLoading(this), vehicle.Text, run.Text, this.ShowMessage2);
                            break;
                            #endregion
                        case "future_schedule":
                            // ShowDatePicker is passed as a callback for the shared code to call
                            // after it has applied the run and vehicle.
                            SharedLoginViews.UpdateBeforeFutureSchedule(LoginVM, run.Text, vehicle.Text, this.ShowMessage2, ShowDatePicker);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Insightful.Report(ex);
            }
        }

        private void ShowDatePicker()
        {
            // On a picked date, ApproveDate gets connectivity as a lambda, so it is read when
            // approval runs, not when the picker opens. On approval, DriverSchedule loads the
            // schedule, then loading is turned off and the home screen opens.
            var frag = DatePickerFragment.NewInstance(delegate (DateTime time)
            {
                // The future schedule opens the home screen without starting the services.
                SharedCalendarView.ApproveDate(_isAlreadyLoggedIn, Helpers.IsLoading(this), LoginVM, (vm, isLoading) =>
                    SharedCalendarView.DriverSchedule(vm, () =>
                    {
                        isLoading(false);
                        StartActivity(typeof(HomeActivity));
                        Finish();
                    }), time, () => AppData.IsConnected, this.ShowMessage2);
            });

            frag.Show(FragmentManager, DatePickerFragment.TAG);
        }

        /// <summary>
        /// Runs today's schedule for the run and vehicle on this screen. True when the request
        /// could go out, that is when the device is connected.
        /// </summary>
        Task<bool> DoLoginToScheduleActivity(string destination, EventArgs args, string routeTitle)
        {
            // TodaysSchedule is started but not awaited, and its outcome comes back through
            // callbacks. The returned flag is AppData.IsConnected at call time, not whether the
            // schedule loaded.
            SharedLoginViews.TodaysSchedule(_isAlreadyLoggedIn, Helpers.IsLoading(this), (vm, isLoading) => this.DriverSchedule(vm, isLoading), false, LoginVM, vehicle.Text, run.Text, this.ShowMessage2);
            return Task.FromResult(AppData.IsConnected);
        }

        /// <summary>
        /// Opens the inspection app as the home screen does: its launch intent, else its store
        /// page.
        /// </summary>
        void OpenInspectionApp()
        {
            string appPackage = "galbevan.mobile3.medicheck";
            // When OpenApp returns false, the store page for the same package opens through a
            // market URI.
            if (!HomeActivity.OpenApp(this, appPackage))
            {
                StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse("market://details?id=" + appPackage)));
            }
        }

        public void ControlsHandlerLongClick(object sender, EventArgs args) { }
    }
}
