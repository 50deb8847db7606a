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

        EventDetailDataSource dataSource;

        #endregion

        #region Properties

        Action<Activity> _indicateError;
        Action<Activity> IndicateError
        {
            get { return Helpers.MakeIndicateBogus(_indicateError); }
            set { _indicateError = value; }
        }

        public LinearLayout headerPanel { get; private set; }
        public ListView EventDetailList { get; private set; }

        public ScheduleViewModel VM 
        {
            get { return AppData.ScheduleVM; }
            set { AppData.ScheduleVM = value; }
        }
        #endregion

        #region Lifecycle

        protected override void OnResume()
        {
            try
            {
                base.OnResume();

                this.CreateControls();
                this.RegisterEvents();

                //Set the banner color
                headerPanel.SetBackgroundColor(ColorManager.ProximityColor(VM.CurrentProximity));

                //Set the detail list
                dataSource = new EventDetailDataSource(this.LayoutInflater, VM.EventDetailList.ToArray());
                EventDetailList.Adapter = dataSource;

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

        protected override void OnDestroy()
        {
            try
            {
                GC.Collect();
                base.OnDestroy();
            }
            catch (Exception ex)
            {
                Insightful.Report(ex);
            }
        }

        void DisplaySignatureActivity(ActionType actionType)
        {
            try
            {
                ActivityBridge.FinishedLoading = new Action<object>((object activity) =>
               {
                   var signatures = (SignatureActivity)activity;
                   signatures.ActionType = actionType;
               });



                StartActivity(new Intent(this, typeof(SignatureActivity)));
                Finish();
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

        void SetHeaderColor()
        {
            headerPanel.SetBackgroundColor(ColorManager.ProximityColor(VM.CurrentProximity));
        }

        void ListItemLongClickHandler(object sent, EventArgs arged)
        {
            if (sent is ListView)
            {
                var itemArg = (AdapterView.ItemLongClickEventArgs)arged;
                var item = dataSource.Items[itemArg.Position];
                var selectedAction = item.ItemAction;
                if (selectedAction == EventDetailItem.Action.Address)
                    this.PerformMapCopy(VM);
            }
        }         

        void CloseEventDetailActivity()
        {
            StartActivity(typeof(ScheduleListActivity));
            Finish();
        }

        void ShowMessageLog()
        {
            var withMacros = new Dictionary<string, object>()
                {
                    { "IsDetailMessage", true},
                    { "PrePendMessage", VM.SelectedEvent.Name}
                };
            this.NavigateActivity<MessageLogActivity>(withMacros, false);
            Finish();
        }

        void Cancel(Action cancelAtDoor, Action cancelNoShow, string cancelOptions, string atDoor, string noShow, string disregard)
        {
            this.ShowMessage(cancelOptions, string.Empty, atDoor, () => { cancelAtDoor(); }, noShow, () => { cancelNoShow(); }, disregard, () => { });
        }

        void OnArrive(string warning, string formatted, string cancel, string overrideTxt, Action arrive)
        {
            this.ShowMessage6(warning, formatted, overrideTxt, () => { arrive(); }, cancel, () => { });
        }

        void NoCoordinates(string title, string okay, string dismiss, Action dismissed)
        {
            this.ShowMessage6(title, "Ensure your settings' locating method uses GPS, WiFi, and mobile networks. Try power cycling your device too. Continue to settings now.", okay, () =>
            {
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

    public class EventDetailDataSource : BaseAdapter<EventDetailItem>
    {
        LayoutInflater inflator;
        public EventDetailItem[] Items { get; set; }

        public EventDetailDataSource(LayoutInflater inflator, EventDetailItem[] data)
        {
            this.inflator = inflator;
            this.Items = data;
        }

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
