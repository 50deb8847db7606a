/*
 * Lists the schedule's events by binding a HolderAdapter of ScheduleListViewHolder rows to a
 * snapshot array of the shared schedule view model's ScheduleCollection. The adapter is built in
 * OnResume and rebuilt on the UI thread when the view model reports that ScheduleCollection
 * changed; other notifications go to the base handler. Tapping a row stores it as VM.SelectedEvent
 * and opens EventDetailActivity, which reads the same view model. Each row shows the estimated
 * time when present, else the scheduled time, colored by event, with the address, an optional
 * second address line, city and state.
 */
using System;
using System.Linq;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using galbevan.mobile3.shared;

namespace galbevan.mobile3.android
{
    [Activity(Label = "Schedule", Icon = "@drawable/app_icon", ConfigurationChanges = Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.ScreenSize)]
    public partial class ScheduleListActivity : BaseActivity, IHandlers
    {
        #region Vars

        /// <summary>
        /// Holds an array copy of the collection; taps index it by position.
        /// </summary>
        HolderAdapter<ScheduleEvent, ScheduleListViewHolder> dataSource;

        #endregion

        #region Properties

        Action<Activity> _indicateError;
        Action<Activity> IndicateError
        {
            get { return Helpers.MakeIndicateBogus(_indicateError); }
            set { _indicateError = value; }
        }

        public ListView lstSchedules { get; private set; }

        public ScheduleViewModel VM
        {
            get { return AppData.ScheduleVM; }
            set { AppData.ScheduleVM = value; }
        }

        #endregion

        #region Lifecycle

        protected override void OnCreate(Bundle bundle)
        {
            try
            {
                base.OnCreate(bundle);
                SetContentView(Resource.Layout.ScheduleList);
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

                // A missing view model or collection gives an empty list instead of an exception.
                var collection = ((VM == null || VM.ScheduleCollection == null) ? new ScheduleEvent[0] : VM.ScheduleCollection.ToArray());
                dataSource = new HolderAdapter<ScheduleEvent, ScheduleListViewHolder>(this.LayoutInflater, collection);
                lstSchedules.Adapter = dataSource;

                dataSource.NotifyDataSetChanged();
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
        #endregion

        #region Event Handling

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            try
            {
                MenuInflater.Inflate(Resource.Menu.topmenu, menu);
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
                // Unlike the detail and home screens, this one passes its view model to the shared
                // menu handler.
                Helpers.OnOptionsItemSelected(this, item, VM);
                return true;
            }
            catch (Exception ex)
            {
                Insightful.Report(ex);
            }
            return false;
        }
        public override void OnBackPressed()
        {
            //override this because the scheduler doesn't like it when
            //you hit the device back button and jump back to login screen
            //do nothing
        }

        /// <summary>
        /// The new modifier hides the base ViewEventHandler rather than overriding it, so this
        /// version runs only when called through this class's type; notifications it does not match
        /// are passed to the base one.
        /// </summary>
        public new void ViewEventHandler(object e, EventArgs args)
        {
            try
            {
                var eventArgument = args as System.ComponentModel.PropertyChangedEventArgs;
                if (eventArgument != null && eventArgument.PropertyName == "ScheduleCollection")
                {
                    RunOnUiThread(() =>
                    {
                        // The new adapter takes a fresh array copy, as in OnResume.
                        dataSource = new HolderAdapter<ScheduleEvent, ScheduleListViewHolder>(this.LayoutInflater, VM.ScheduleCollection.ToArray());
                        lstSchedules.Adapter = dataSource;
                    });
                }
                else if (eventArgument != null && eventArgument.PropertyName == "IndicateError")
                    IndicateError(this);
                else
                    base.ViewEventHandler(e, args);
            }
            catch (Exception ex)
            {
                Insightful.Report(ex);
            }
        }
        #endregion

        #region Controls

        public void ControlsHandler(object sender, EventArgs args)
        {
            try
            {
                var senderList = sender as ListView;
                if (senderList != null)
                {
                    var itemArg = (AdapterView.ItemClickEventArgs)args;
                    // SelectedEvent is set before EventDetailActivity starts, since the detail
                    // screen reads it, e.g. for PrePendMessage; this screen is not finished here.
                    VM.SelectedEvent = dataSource[itemArg.Position];
                    StartActivity(typeof(EventDetailActivity));
                }
            }
            catch (Exception ex)
            {
                Insightful.Report(ex);
            }
        }
        /// <summary>
        /// Long clicks do nothing on the schedule list.
        /// </summary>
        public void ControlsHandlerLongClick(object sender, EventArgs args)
        {

        }
        #endregion
    }

    #region EventListViewHolder

    public class ScheduleListViewHolder : ViewHolder<ScheduleEvent>
    {
        public TextView txtScheduleTime { get; private set; }
        public TextView txtEventName { get; private set; }
        
        public TextView txtAddress { get; private set; }
        public TextView txtAddress1 { get; private set; }
        public TextView EventCity { get; private set; }
        public TextView EventState { get; private set; }

        /// <summary>
        /// Populate relies on the text view properties being assigned by this CreateControls call
        /// on the inflated cell.
        /// </summary>
        public override void Init(View view)
        {
                this.CreateControls(view);
        }
        public override void Populate(ScheduleEvent item)
        {
            try
            {
                // The estimated time wins when non-empty, e.g. EstTime "" with SchTime "9:15"
                // shows "9:15", while EstTime "9:20" shows "9:20".
                txtScheduleTime.Text = !String.IsNullOrEmpty(item.EstTime) ? item.EstTime : item.SchTime;
                var timeColor = ColorManager.EventNameToColor(item);
                txtScheduleTime.SetTextColor(timeColor);

                txtEventName.Text = item.EventName;
                txtAddress.Text = item.Address;

                // The second address line is shown only for a non-blank value; otherwise it is set
                // to Gone so it takes no space.
                if (!String.IsNullOrWhiteSpace(item.Address1) && txtAddress1 != null)
                {
                    txtAddress1.Text = item.Address1;
                    txtAddress1.Visibility = ViewStates.Visible;
                }
                else
                    txtAddress1.Visibility = ViewStates.Gone;
                EventCity.Text = item.City;
                EventState.Text = item.State;
            }
            catch (Exception ex)
            {
                Insightful.Report(ex);
            }
        }

        /// <summary>
        /// Layout inflated for each schedule row.
        /// </summary>
        public override int CellResourceId
        {
            get { return Resource.Layout.ListItemForEventListView; }
        }
    }
    #endregion

}
