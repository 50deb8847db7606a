/*
 * Shows the detail rows of the selected schedule event and turns taps on them into event actions.
 * On resume it builds an EventDetailDataSource from a snapshot array of the schedule view model's
 * EventDetailList and colors the header by proximity. When the view model reports that list
 * changed, ViewEventHandler rebuilds the adapter on the UI thread. Taps and long presses go
 * through SharedEventDetailView first, which calls back into ListItemClickHandler or
 * ListItemLongClickHandler; these dispatch on the row's ItemAction to view-model calls, dialogs,
 * the signature screen or the message log. Most exits start the next activity and then Finish this
 * one.
 */
using System;
using System.Collections.Generic;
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
    [Activity(Label = "Event Detail", Icon = "@drawable/app_icon", ConfigurationChanges = Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.ScreenSize)]
    public partial class EventDetailActivity : BaseActivity, IHandlers
    {
        #region Vars

        /// <summary>
        /// Current adapter; the click handlers index its Items, so a tap always resolves against
        /// the rows last bound, not against the live view model list.
        /// </summary>
        EventDetailDataSource dataSource;

        #endregion

        #region Properties

        Action<Activity> _indicateError;
        /// <summary>
        /// Each read passes the delegate stored by OnCreateOptionsMenu through
        /// Helpers.MakeIndicateBogus; until the menu is created the stored field is still null.
        /// </summary>
        Action<Activity> IndicateError
        {
            get { return Helpers.MakeIndicateBogus(_indicateError); }
            set { _indicateError = value; }
        }

        public LinearLayout headerPanel { get; private set; }
        public ListView EventDetailList { get; private set; }

        /// <summary>
        /// Forwards to AppData.ScheduleVM, so this screen and the schedule list work on the same
        /// view model instance.
        /// </summary>
        public ScheduleViewModel VM 
        {
            get { return AppData.ScheduleVM; }
            set { AppData.ScheduleVM = value; }
        }
        #endregion

        #region Lifecycle

        /// <summary>
        /// Only the layout and the bridge are set up here; controls and event handlers are wired in
        /// OnResume, which runs on every return to the screen.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            try
            {
                base.OnCreate(bundle);
                SetContentView(Resource.Layout.EventDetail);
                this.CreateBridge();
            }
            catch (Exception ex)
            {
                // Exceptions in the lifecycle callbacks are reported and swallowed rather than
                // propagated, so a failure can leave the screen partly built.
                Insightful.Report(ex);
            }
        }

        protected override void OnResume()
        {
            try
            {
                base.OnResume();

                // CreateControls must run before the lines below, which read headerPanel and
                // EventDetailList; RegisterEvents is undone by UnRegisterEvents in OnPause,
                // keeping one registration per visible period.
                this.CreateControls();
                this.RegisterEvents();

                //Set the banner color
                headerPanel.SetBackgroundColor(ColorManager.ProximityColor(VM.CurrentProximity));

                //Set the detail list
                dataSource = new EventDetailDataSource(this.LayoutInflater, VM.EventDetailList.ToArray());
                // ToArray above copies the list, so later edits to VM.EventDetailList do not reach
                // this adapter until the "EventDetailList" notification swaps in a new one.
                EventDetailList.Adapter = dataSource;

                // Tells the list view to redraw from the adapter just bound.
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
                // Handlers are removed before base.OnPause, so no view model notification reaches
                // this activity while it is paused.
                this.UnRegisterEvents();
                base.OnPause();
            }
            catch (Exception ex)
            {
                Insightful.Report(ex);
            }
        }

        protected override void OnDestroy()
        {
            try
            {
                // Forces a full garbage collection before the base teardown runs.
                GC.Collect();
                base.OnDestroy();
            }
            catch (Exception ex)
            {
                Insightful.Report(ex);
            }
        }

        /// <summary>
        /// Opens SignatureActivity for the given signature kind and closes this screen. The action
        /// type is not put in the intent; instead ActivityBridge.FinishedLoading is given a
        /// callback that casts the loaded activity to SignatureActivity and sets its ActionType.
        /// </summary>
        void DisplaySignatureActivity(ActionType actionType)
        {
            try
            {
                // The callback is assigned before StartActivity because it is meant for the
                // activity that call creates.
                ActivityBridge.FinishedLoading = new Action<object>((object activity) =>
               {
                   var signatureActivity = (SignatureActivity)activity;
                   signatureActivity.ActionType = actionType;
               });



                StartActivity(new Intent(this, typeof(SignatureActivity)));
                // Finish removes the detail screen from the back stack, so back from the signature
                // screen does not land here.
                Finish();
            }
            catch (Exception ex)
            {
                Insightful.Report(ex);
            }
        }

        #endregion

        #region Event Handling

        public void ViewEventHandler(object e, EventArgs args)
        {
            try
            {
                // Only PropertyChangedEventArgs are handled; other event args and unlisted
                // property names pass through with no effect.
                var eventArgument = args as System.ComponentModel.PropertyChangedEventArgs;
                if (eventArgument != null)
                {
                    switch (eventArgument.PropertyName)
                    {
                        case "IndicateError":
                            IndicateError(this);
                            break;
                        case "NotificationMessage":
                            MyNotification.NotificationMessage(this, VM, false);
                            break;
                        case "ScheduleDifference":
                            MyNotification.ScheduleDifference(this, VM, false, false);
                            break;
                        case "IsLoading":
                            Helpers.IfIsLoading(VM, this);
                            break;
                        case "EventDetailList":
                            // The rows are rebuilt after each action on the event.
                            RunOnUiThread(() =>
                            {
                                // The header color is recomputed from VM.CurrentProximity along
                                // with the rows.
                                SetHeaderColor();
                                // As in OnResume, the new adapter holds a fresh array copy; the
                                // old adapter is replaced rather than refreshed.
                                dataSource = new EventDetailDataSource(this.LayoutInflater, VM.EventDetailList.ToArray());
                                EventDetailList.Adapter = dataSource;
                            });
                            break;
                    }
                }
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
                // Builds the error indicator from the action_info menu item and applies it at
                // once, so the icon reflects the current state as soon as the menu exists.
                MenuInflater.Inflate(Resource.Menu.topmenu, menu);
                IndicateError = Helpers.MakeIndicateError(menu.FindItem(Resource.Id.action_info));
                IndicateError(this);
                return base.OnCreateOptionsMenu(menu);
            }
            catch (Exception ex)
            {
                Insightful.Report(ex);
            }
            // Reached only after an exception; false tells Android not to show the menu.
            return false;
        }
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            try
            {
                // Every item is handed to the shared helper with no view model and reported as
                // handled.
                Helpers.OnOptionsItemSelected(this, item, null);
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
            try
            {
                // Back closes the detail without starting another screen, unlike
                // CloseEventDetailActivity, which opens a fresh schedule list.
                Finish();
                base.OnBackPressed();
            }
            catch (Exception ex)
            {
                Insightful.Report(ex);
            }
        }
        #endregion

        #region Controls

        /// <summary>
        /// A tap passes the halted-signal check first; a long press copies the address.
        /// </summary>
        public void ControlsHandler(object sender, EventArgs args)
        {
            try
            {
                // The shared code receives the platform pieces as delegates: the location service
                // restart, the row handler, a UI-thread runner and ShowMessage4 for prompts.
                SharedEventDetailView.ControlsHandler(sender, args, ServiceStopStart, ListItemClickHandler, RunOnUiThread, this.ShowMessage4);
            }
            catch (Exception ex)
            {
                Insightful.Report(ex);
            }
        }

        public void ControlsHandlerLongClick(object sender, EventArgs args)
        {
            try
            {
                // Same wiring for long presses, ending in ListItemLongClickHandler.
                SharedEventDetailView.ControlsHandlerLongClick(sender, args, ServiceStopStart, ListItemLongClickHandler, RunOnUiThread, this.ShowMessage4);
            }
            catch (Exception ex)
            {
                Insightful.Report(ex);
            }
        }

        /// <summary>
        /// Restarts location tracking, stop then start, both with Application.Context, which
        /// outlives this activity.
        /// </summary>
        void ServiceStopStart()
        {
            Location.AppLocations.ServiceStop(Application.Context);
            Location.AppLocations.ServiceStart(Application.Context);
        }

        /// <summary>
        /// Runs only for ListView senders; args must then be ItemClickEventArgs, and Position
        /// indexes the adapter's Items array, e.g. a tap on the third row gives Position 2 and
        /// Items[2].
        /// </summary>
        void ListItemClickHandler(object sender, EventArgs args)
        {
            if (sender is ListView)
            {
                var itemArg = (AdapterView.ItemClickEventArgs)args;
                var item = dataSource.Items[itemArg.Position];
                // The timekeeping check can reject the row; it is given ShowMessage2 for any
                // message, and a false result ends the click here.
                if (!SharedEventDetailView.IsTimekeepingAllowedAction(item, this.ShowMessage2))
                    return;

                switch (item.ItemAction)
                {
                    case EventDetailItem.Action.Arrive:
                        // OnArrive and NoCoordinates supply the override dialog and the
                        // no-location dialog that the shared arrive logic may call.
                        SharedEventDetailView.Arrive(VM, item, OnArrive, NoCoordinates);
                        break;
                    case EventDetailItem.Action.Perform:
                    case EventDetailItem.Action.AssistantPerform:
                        // CloseEventDetailActivity is handed to the view model as its way back to
                        // the schedule list.
                        VM.EventDetailActionPerform(CloseEventDetailActivity, item);
                        break;
                    case EventDetailItem.Action.PassengerAgreement:
                        SharedEventDetailView.PassengerAgreement(VM, this.ShowMessage4);
                        break;
                    case EventDetailItem.Action.DriverAgreement:
                        SharedEventDetailView.DriverAgreement(VM, this.ShowMessage4);
                        break;
                    case EventDetailItem.Action.Sig:
                        DisplaySignatureActivity(ActionType.PassengerSignature);
                        break;
                    case EventDetailItem.Action.DriverSig:
                        DisplaySignatureActivity(ActionType.DriverSignature);
                        break;
                    case EventDetailItem.Action.Odometer:
                        // The title argument is ignored; EnterShiftOdometer prompts for the
                        // reading and forwards it, with VM and ShowMessage2, to the onOdometer
                        // callback the shared code supplies.
                        SharedEventDetailView.WrapOnOdometer((title, onOdometer) =>
                        {
                            this.EnterShiftOdometer(odometer => onOdometer(VM, odometer, this.ShowMessage2));
                        }, VM);
                        break;
                    case EventDetailItem.Action.Cancel:
                        // Both the dialog builder Cancel and the exit CloseEventDetailActivity are
                        // passed to the shared cancel flow.
                        SharedEventDetailView.Cancel(CloseEventDetailActivity, Cancel, VM, item);
                        break;
                    case EventDetailItem.Action.MakeNext:
                        VM.EventDetailActionMakeNext(item);
                        break;
                    case EventDetailItem.Action.Address:
                        this.PerformMap(VM);
                        break;
                    case EventDetailItem.Action.HomePhone:
                    case EventDetailItem.Action.MobilePhone:
                    case EventDetailItem.Action.PickUpPhone:
                    case EventDetailItem.Action.DropOffPhone:
                        // Phone rows dial their SubLable, the value GetView shows under the label
                        // in the text layout.
                        this.PerformPhone(item.SubLable);
                        break;
                    case EventDetailItem.Action.DispatchMessage:
                        SharedEventDetailView.DispatchMessage(ShowMessageLog);
                        break;
                    // The schedule's shift and break items: the detail closes once the action is
                    // saved, and finishing the shift goes on to the signature.
                    case EventDetailItem.Action.BeginShift:
                        TimekeepingData.TimeKeepingVM.ToggleShift(null, this.EnterShiftOdometer, this.ShowMessage4, CloseEventDetailActivity, AgreeToShiftRecord);
                        break;
                    case EventDetailItem.Action.FinishShift:
                        TimekeepingData.TimeKeepingVM.ToggleShift(null, this.EnterShiftOdometer, this.ShowMessage4, null, AgreeToShiftRecord);
                        break;
                    case EventDetailItem.Action.StartBreak:
                    case EventDetailItem.Action.EndBreak:
                        // Starting and ending a break call the same ToggleBreak, which is also
                        // given CloseEventDetailActivity.
                        TimekeepingData.TimeKeepingVM.ToggleBreak(null, this.ShowMessage4, CloseEventDetailActivity);
                        break;
                }
            }
        }

        /// <summary>
        /// Matches the callback shape ToggleShift expects and fills in this screen's edit-text
        /// confirmation dialog and signature launcher.
        /// </summary>
        void AgreeToShiftRecord(ActionType type, Action<bool> uponSaveAction, ActionEvent action)
        {
            SharedEventDetailView.AgreeToShiftRecord(type, uponSaveAction, this.ShowConfirmEditText, this.DisplaySignatureActivity, action);
        }

        void SetHeaderColor()
        {
            headerPanel.SetBackgroundColor(ColorManager.ProximityColor(VM.CurrentProximity));
        }

        /// <summary>
        /// Long presses act only on the Address row, copying the map address; every other row
        /// ignores them.
        /// </summary>
        void ListItemLongClickHandler(object sender, EventArgs args)
        {
            if (sender is ListView)
            {
                var itemArg = (AdapterView.ItemLongClickEventArgs)args;
                var item = dataSource.Items[itemArg.Position];
                var selectedAction = item.ItemAction;
                if (selectedAction == EventDetailItem.Action.Address)
                    this.PerformMapCopy(VM);
            }
        }         

        /// <summary>
        /// Opens a new ScheduleListActivity and finishes this one; this is the exit passed to the
        /// actions that change the event.
        /// </summary>
        void CloseEventDetailActivity()
        {
            StartActivity(typeof(ScheduleListActivity));
            Finish();
        }

        void ShowMessageLog()
        {
            // IsDetailMessage and PrePendMessage are handed to MessageLogActivity;
            // VM.SelectedEvent must be set, as ScheduleListActivity does before opening this
            // screen.
            var pageValues = new Dictionary<string, object>()
                {
                    { "IsDetailMessage", true},
                    { "PrePendMessage", VM.SelectedEvent.Name}
                };
            this.NavigateActivity<MessageLogActivity>(pageValues, false);
            Finish();
        }

        void Cancel(Action cancelAtDoor, Action cancelNoShow, string cancelOptions, string atDoor, string noShow, string disregard)
        {
            // The disregard choice has an empty action, so choosing it runs nothing.
            this.ShowMessage(cancelOptions, string.Empty, atDoor, () => { cancelAtDoor(); }, noShow, () => { cancelNoShow(); }, disregard, () => { });
        }

        void OnArrive(string warning, string formatted, string cancel, string overrideTxt, Action arrive)
        {
            // Only the override button runs arrive; the cancel button runs nothing.
            this.ShowMessage6(warning, formatted, overrideTxt, () => { arrive(); }, cancel, () => { });
        }

        void NoCoordinates(string title, string okay, string dismiss, Action dismissed)
        {
            this.ShowMessage6(title, "Ensure your settings' locating method uses GPS, WiFi, and mobile networks. Try power cycling your device too. Continue to settings now.", okay, () =>
            {
                // Opens the system location settings as a new task; the intent object is disposed
                // once StartActivity returns.
                using (Intent intent = new Intent(@"android.settings.LOCATION_SOURCE_SETTINGS"))
                {
                    intent.AddFlags(ActivityFlags.NewTask);
                    StartActivity(intent);
                }
            }, dismiss, () => { dismissed(); });
        }

        #endregion
    }
    #region Adapters/Extensions

    /// <summary>
    /// Binds a fixed EventDetailItem array to the list; the activity creates a new instance
    /// whenever the rows change instead of refreshing Items.
    /// </summary>
    public class EventDetailDataSource : BaseAdapter<EventDetailItem>
    {
        LayoutInflater inflator;
        public EventDetailItem[] Items { get; set; }

        public EventDetailDataSource(LayoutInflater inflator, EventDetailItem[] data)
        {
            this.inflator = inflator;
            this.Items = data;
        }

        /// <summary>
        /// Every row reports id 0; rows are located by position in Items instead.
        /// </summary>
        public override long GetItemId(int position)
        {
            return 0;
        }

        public override Android.Views.View GetView(int position, Android.Views.View convertView, Android.Views.ViewGroup parent)
        {
            try
            {
                var view = convertView; // re-use an existing view, if one is available
                var item = Items[position]; //aka row

                // Plain rows and phone rows use the two-line text layout with SubLable; every
                // other action uses the image layout with an icon. Both branches inflate a new
                // view, so the convertView taken above is always replaced.
                if (item.ItemAction == EventDetailItem.Action.None
                    || item.ItemAction == EventDetailItem.Action.HomePhone
                    || item.ItemAction == EventDetailItem.Action.MobilePhone
                    || item.ItemAction == EventDetailItem.Action.PickUpPhone
                    || item.ItemAction == EventDetailItem.Action.DropOffPhone)
                {
                    view = inflator.Inflate(Resource.Layout.EventDetailTextItem, null);
                    view.FindViewById<TextView>(Resource.Id.headerTextView).Text = item.Lable;
                    view.FindViewById<TextView>(Resource.Id.subHeaderTextView).Text = item.SubLable;
                }
                else
                {
                    view = inflator.Inflate(Resource.Layout.EventDetailImageItem, null);
                    view.FindViewById<TextView>(Resource.Id.headerTextView).Text = item.Lable;

                    // GalbeVanResourceId returns 0 for an icon type it does not map, and then the
                    // layout's own image is left as it is.
                    var id = this.GalbeVanResourceId(item.IconImageType);
                    if (id != 0)
                        view.FindViewById<ImageView>(Resource.Id.imageView_AgencyLogo).SetImageResource(id);
                }
            
            return view;
            }
            catch (Exception ex)
            {
                Insightful.Report(ex);
            }
            return null;
        }

        public override int Count
        {
            get
            {
                try
                {
                    return this.Items.Count();
                }
                catch (Exception ex)
                {
                    Insightful.Report(ex);
                }
                return -1;
            }
        }
        public override EventDetailItem this[int index] 
        {
            get
            {
                try
                {
                    return Items[index];
                }
                catch (Exception ex)
                {
                    Insightful.Report(ex);
                }
                return null;
            }
        }
    }
    

    public static class ActivityExtensions
    {
        /// <summary>
        /// Maps an icon type to its drawable; the sender is unused and only ties the method to the
        /// adapter. Any unmapped type, including one added later, gives 0.
        /// </summary>
        public static int GalbeVanResourceId(this EventDetailDataSource sender, EventDetailItem.IconType type)
        {
            var returning = 0;
            switch(type)
            {
                case EventDetailItem.IconType.Cancel:
                    returning = Resource.Drawable.cancel_button;
                    break;
                case EventDetailItem.IconType.CheckMark:
                    returning = Resource.Drawable.checkmark;
                    break;
                case EventDetailItem.IconType.DispatchMessage:
                    returning = Resource.Drawable.dispatchmessage;
                    break;
                case EventDetailItem.IconType.MakeNext:
                    returning = Resource.Drawable.make_next;
                    break;
                case EventDetailItem.IconType.Map:
                    returning = Resource.Drawable.map;
                    break;
                case EventDetailItem.IconType.Oxygen:
                    returning = Resource.Drawable.oxygen;
                    break;
                case EventDetailItem.IconType.Phone:
                    returning = Resource.Drawable.Phone;
                    break;
                case EventDetailItem.IconType.SMS:
                    returning = Resource.Drawable.SMS;
                    break;
                case EventDetailItem.IconType.Signature:
                    returning = Resource.Drawable.signature;
                    break;
            }
            return returning;
        }

    }

    public static class EditTextExtension
    {
        /// <summary>
        /// Parses the box text as a 32-bit integer and returns Int32.MinValue when parsing fails,
        /// e.g. "42" gives 42, " 7 " gives 7, and "", "4.5" or "99999999999" give Int32.MinValue.
        /// Callers must treat MinValue as no valid entry.
        /// </summary>
        public static int ToInteger(this EditText txt)
        {
            int output;
            if (Int32.TryParse(txt.Text, out output))
                return output;
            return Int32.MinValue;
        }
    }
    #endregion
}
