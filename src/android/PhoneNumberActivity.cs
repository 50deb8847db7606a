/*
 * Shows the login view model's phone numbers as a list and dials the number on the tapped row.
 * OnCreate only sets the layout. Each OnResume creates the controls, registers handlers and
 * rebuilds the adapter from a snapshot of VM.PhoneNumbers, and OnPause unregisters the handlers.
 * ViewEventHandler reacts to view-model property changes by refreshing the error indicator or
 * showing notifications built from the schedule view model. Each non-empty lifecycle and handler
 * method reports exceptions to Insightful instead of letting them escape.
 */
using Android.App;
using Android.Gms.Common;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Telephony;
using Android.Views;
using Android.Widget;
using galbevan.mobile3.shared;
using System;
using System.Linq;

namespace galbevan.mobile3.android
{
    [Activity(Label = "Phone Numbers", Icon = "@drawable/app_icon", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class PhoneNumberActivity : BaseActivity, IHandlers
    {
        #region Controls
        public ListView phoneList { get; private set; }

        /// <summary>
        /// Rebuilt on every resume, so the rows show VM.PhoneNumbers as it was at the last resume;
        /// later changes to that list appear only after the next resume.
        /// </summary>
        HolderAdapter<PhoneNumber, PhoneNumberViewHolder> dataSource;
        #endregion

        #region Properties
        #region Backing Fluff
        private Action<Activity> _indicateError;
        #endregion

        #region Shared IndicateError boilerplate
        /// <summary>
        /// Reads return MakeIndicateBogus applied to the stored action, while writes store the raw
        /// action. Before OnCreateOptionsMenu assigns it, the stored action is null.
        /// </summary>
        private Action<Activity> IndicateError
        {
            get
            {
                return _indicateError.MakeIndicateBogus();
            }
            set
            {
                _indicateError = value;
            }
        }
        #endregion

        /// <summary>
        /// Proxies the app-wide AppData.LoginVM, so assigning here replaces the login view model
        /// for all code that reads AppData.LoginVM.
        /// </summary>
        public LoginViewModel VM
        {
            get { return AppData.LoginVM; }
            set { AppData.LoginVM = value; }
        }

        public ScheduleViewModel ScheduleVM
        {
            get { return AppData.ScheduleVM; }
            set { AppData.ScheduleVM = value; }
        }
        #endregion


        protected override void OnCreate(Bundle bundle)
        {
            try
            {
                base.OnCreate(bundle);
                SetContentView(Resource.Layout.phone_list_view);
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

                // ToArray copies the list into the adapter. Row positions match VM.PhoneNumbers
                // only while that list is unchanged, and ControlsHandler relies on that match.
                dataSource = new HolderAdapter<PhoneNumber, PhoneNumberViewHolder>(this.LayoutInflater, VM.PhoneNumbers.ToArray());

                phoneList.Adapter = dataSource;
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
                // Undoes the RegisterEvents call made in OnResume, keeping the pair balanced
                // across repeated resume and pause cycles.
                this.UnRegisterEvents();
                base.OnPause();
            }
            catch (Exception ex)
            {

                Insightful.Report(ex);
            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            try
            {
                MenuInflater.Inflate(Resource.Menu.generic_menu, menu);

                // The error indicator needs the menu item, so it can only be built here. It is
                // invoked once right away so the indicator is set as the menu appears.
                IndicateError = Helpers.MakeIndicateError(
                menu.FindItem(Resource.Id.menu_item_error));
                IndicateError(this);

                return base.OnCreateOptionsMenu(menu);
            }
            catch (Exception ex)
            {

                Insightful.Report(ex);
            }
            // Reached only after an exception. Returning false from OnCreateOptionsMenu means
            // Android does not show the menu.
            return false;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            try
            {
                // Common options are handled in Helpers class; enable common functionality by passing a null action
                Helpers.OnOptionsItemSelected(this, item, null);
                // Every item is reported as handled, whether or not Helpers acted on it.
                return true;
            }
            catch (Exception ex)
            {

                Insightful.Report(ex);
            }
            return false;
        }

        #region IHandlers
        public override void OnBackPressed()
        {
            try
            {
                // Finish runs before the base back handling, and both end this activity.
                this.Finish();
                base.OnBackPressed();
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
                // Only PropertyChangedEventArgs are acted on; other argument types and unlisted
                // property names are ignored.
                if (args is System.ComponentModel.PropertyChangedEventArgs)
                {
                    switch (((System.ComponentModel.PropertyChangedEventArgs)args).PropertyName)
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
                    }
                }
            }
            catch (Exception ex)
            {

                Insightful.Report(ex);
            }

        }

        public void ControlsHandler(object sender, EventArgs args)
        {
            try
            {
                if (sender is ListView)
                {
                    // Any ListView sender is assumed to send ItemClickEventArgs, and the position
                    // indexes VM.PhoneNumbers directly. For example, tapping the third row dials
                    // VM.PhoneNumbers[2].Phone. A failed cast or index is caught and reported.
                    var position = ((AdapterView.ItemClickEventArgs)args).Position;
                    var phoneNumber = VM.PhoneNumbers[position];

                    this.PerformCall(phoneNumber.Phone);
                }
            }
            catch (Exception ex)
            {

                Insightful.Report(ex);
            }
        }

        /// <summary>
        /// Long clicks do nothing on this screen.
        /// </summary>
        public void ControlsHandlerLongClick(object sender, EventArgs args)
        {

        }

        #endregion
    }
}
