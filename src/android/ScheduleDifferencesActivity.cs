/*
 * Lists the changes held in the schedule view model's ScheduleDifference, and tapping any row
 * moves to the schedule list. OnResume chooses between a syncing message and the data. When Added,
 * Changed and Removed are all null, it shows a wait message and sets dataInProgress. On a later
 * resume with data present, it clears the message and drops the cached adapter so DataSource
 * rebuilds from the new difference. The back button does nothing here, and handlers are registered
 * on resume and unregistered on pause.
 */
using System;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Gms.Common;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using galbevan.mobile3.shared;
using Newtonsoft.Json;


namespace galbevan.mobile3.android
{
	[Activity(Label = "Schedule Changes", Icon = "@drawable/app_icon", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
	public class ScheduleDifferencesActivity : BaseActivity, IHandlers
	{
		#region Binding
		/// <summary>
		/// A null value means the adapter is rebuilt on the next read of DataSource.
		/// </summary>
		private HolderAdapter<TripChangeType, ScheduleDifferrenceViewHolder> dataSource;

		private HolderAdapter<TripChangeType, ScheduleDifferrenceViewHolder> DataSource
		{
			get
			{
				// The adapter is built once and then cached; OnResume drops it once the awaited
				// difference has arrived.
				if (dataSource == null)
				{
					// A null difference gives an empty list; otherwise ToTripChangeTypeList turns
					// the difference into one row per change.
					var items = VM.ScheduleDifference == null ?
					new TripChangeType[0] :
					VM.ScheduleDifference.ToTripChangeTypeList().ToArray();

					dataSource = new HolderAdapter<TripChangeType, ScheduleDifferrenceViewHolder>(this.LayoutInflater, items);
				}
				return dataSource;
			}
			set
			{
				dataSource = value;
			}
		}
		#endregion
		#region Controls
		public ListView lstScheduleChanges { get; private set; }
		public TextView header_tv { get; private set; }

		/// <summary>
		/// Records that the wait message was shown, so the next resume with data knows to clear the
		/// message and discard the adapter built while the data was empty.
		/// </summary>
		private bool dataInProgress = false;
		#endregion

		#region Properties
		#region Backing Fluff
		private Action<Activity> _indicateError;

		#endregion Backing Fluff

		#region IndicateError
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
		#endregion IndicateError

		public ScheduleViewModel VM
		{
			get
			{
				return AppData.ScheduleVM;
			}
			set
			{
				AppData.ScheduleVM = value;
			}
		}
		#endregion Properties

		protected override void OnCreate(Bundle bundle)
		{
			try
			{
				base.OnCreate(bundle);
				SetContentView(Resource.Layout.schedule_difference_list_view);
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

				if (VM.ScheduleDifference == null)
				{
					// Guarantees a non-null difference so the checks below can read its members.
					VM.ScheduleDifference = new TripComparison();
				}

				// All three being null means no data has arrived yet. If only some of them are
				// null, the data counts as arrived.
				if (VM.ScheduleDifference.Added == null &&
					VM.ScheduleDifference.Changed == null &&
					VM.ScheduleDifference.Removed == null)
				{
					dataInProgress = true;
					header_tv.Text = "Data is syncing... Please wait.";
				}
				else if (dataInProgress)
				{
					// Runs only when the wait message was shown earlier. If data was already
					// present at the first resume, the cached adapter is kept. For example, the
					// first resume caches an empty adapter, and a later resume with data sets
					// DataSource to null to force a rebuild with the real rows.
					dataInProgress = false;
					header_tv.Text = "";
					DataSource = null;
				}

				// The getter builds the adapter here when the field was just cleared or never set.
				lstScheduleChanges.Adapter = DataSource;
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

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			try
			{
				MenuInflater.Inflate(Resource.Menu.generic_menu, menu);

				IndicateError = Helpers.MakeIndicateError(
				menu.FindItem(Resource.Id.menu_item_error));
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
				// Common options are handled in Helpers class; enable common functionality by passing a null action
				Helpers.OnOptionsItemSelected(this, item, null);
				return true;
			}
			catch (Exception ex)
			{

				Insightful.Report(ex);
			}
			return false;
		}

		/// <summary>
		/// The empty override means the back button does nothing on this screen.
		/// </summary>
		public override void OnBackPressed()
		{
		}

		#region IHandlers
		public void ControlsHandler(object sender, EventArgs args)
		{
			try
			{
				// Any row tap, whichever row it is, opens the schedule list and finishes this
				// screen.
				if (sender is ListView)
				{
					//navigate to scheduleScreen

					StartActivity(typeof(ScheduleListActivity));
					Finish();
				}
			}
			catch (Exception ex)
			{

				Insightful.Report(ex);
			}
		}

		public void ControlsHandlerLongClick(object sender, EventArgs args)
		{

		}

		#endregion IHandlers
	}
}
