/*
 * Connects an ITimeKeepingView to shift and break timekeeping. ControlsHandler checks the top
 * schedule item and routes button presses to ToggleShift or ToggleBreak. Both debounce clicks and
 * call addActionType, which builds an ActionEvent and saves it, either directly or, for
 * FinishShift, through the agreeToShiftRecord callback. On success, addActionType updates the
 * TimekeepingData flags, prepends the event to the stored ActionEventLog and edits
 * AppData.ScheduleVM.ScheduleCollection. OnResumeThen and OnPauseThen start and dispose a
 * one-second timer that refreshes the view's clocks.
 */
using System;
using System.Threading;
using galbevan.mobile3.shared;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using DSoft.Messaging;
using System.Threading.Tasks;

namespace galbevan.mobile3.shared
{
	public class TimekeepingViewModel : BaseViewModel
	{
		/// <summary>
		/// Disposes the view's clock timer; any exception is reported instead of thrown.
		/// </summary>
		public static void OnPauseThen(ITimeKeepingView view)
		{
			try {
					view.VM.killClocks(view);
			} catch (System.Exception ex) {
				Insightful.Report (ex);
			}
		}

		/// <summary>
		/// Refreshes the view, then starts a new clock timer through updateClocks.
		/// </summary>
		public static void OnResumeThen(ITimeKeepingView view)
		{
			view.UpdateView();
			view.VM.updateClocks(view);
		}

		private ObservableCollection<ActionEvent> actionEventLog;
		/// <summary>
		/// Reads through AppData.GetStored, with the current field as the fallback. Inserting into
		/// the collection does not call the setter, which is why addActionType reassigns the
		/// property after its Insert.
		/// </summary>
		public ObservableCollection<ActionEvent> ActionEventLog {
			get {
				actionEventLog = AppData.GetStored<ObservableCollection<ActionEvent>>("ActionEventLog", actionEventLog);
				return actionEventLog;
			}
			set {
				actionEventLog = AppData.SetStored<ObservableCollection<ActionEvent>>("ActionEventLog", value);
			}
		}

		/// <summary>
		/// Collection changes refresh the data source. Only three property names reach view
		/// methods; other names are ignored.
		/// </summary>
		public static void ViewEventHandler(ITimeKeepingView view, object e, EventArgs args)
		{
			try {
					if (args is NotifyCollectionChangedEventArgs) {
						view.UpdateDataSource();
					}

					if (args is PropertyChangedEventArgs) {
						var eventArgs  = args as PropertyChangedEventArgs;
						switch (eventArgs.PropertyName) {
						case "IndicateError":
							{
								view.ShowIfPollError();
								break;
							}
						case "NotificationMessage":
							{
								view.NotificationMessageView(view.ScheduleVM);
								break;
							}
						case "ScheduleDifference":
							{
								view.ScheduleDifferenceView(view.ScheduleVM);
								break;
							}
						} 
					}
			} catch (System.Exception ex) {
				Insightful.Report (ex);
			}
		}

		/// <summary>
		/// async void, so errors cannot reach the caller; the catch reports them. Any press is
		/// refused while the top schedule item has an ArriveDateTime.
		/// </summary>
		public static async void ControlsHandler(ITimeKeepingView view, object sender, EventArgs args)
		{
			try {
					var first = view.ScheduleVM.ScheduleCollection.FirstOrDefault();
					if(first != null && !string.IsNullOrWhiteSpace(first.ArriveDateTime)) {
						view.ShowViewMessage("Not Allowed", "Please finish the current item on your schedule.");
						return;
					}

					// Computed before the toggle, so the warning reflects the state at the moment
					// of the press.
					var isBreakPending = TimekeepingData.IsOnBreak && first != null && first.EventType != ScheduleEventType.EndBreak && TimekeepingData.IsOnShift;
					Action showBreakPending = () => view.ShowViewMessage("Possible Error", "The top item of your schedule should be an end break, and is not.");

					if (view.IsBeginShiftButton(sender, args)) {
						if (TimekeepingData.IsOnBreak) {
							view.ShowViewMessage("On Break", "Please end your break first.");
							return;
						}
						await view.VM.ToggleShift(view, view.ViewEnterShiftOdometer, view.ShowViewMessage4, () => { return; }, view.AgreeToShift);
						if (isBreakPending) {
							showBreakPending();
						}
					} else if (view.IsStartBreakButton(sender, args)) {
						// A top item whose ServiceId is int.MaxValue blocks starting a break.
						if (first != null && first.ServiceId == int.MaxValue) {
							view.ShowViewMessage("Break Not Allowed", "Please perform the pull-out first.");
							return;
						}
						await view.VM.ToggleBreak(view, view.ShowViewMessage4);
						if (isBreakPending) {
							showBreakPending();
						}
					}
			} catch (System.Exception ex) {
				Insightful.Report (ex);
			}
		}

		/// <summary>
		/// Mutates and returns the same instance, writing 0.0 for both coordinates when no position
		/// is known.
		/// </summary>
		public static ActionEvent PopulateActionEventCoordinates(ActionEvent action)
		{
			if (CoordinateUtility.CurrentPosition == null) {
				action.Latitude = 0.0;
				action.Longitude = 0.0;
			} else {
				action.Latitude = CoordinateUtility.CurrentPosition.Latitude;
				action.Longitude = CoordinateUtility.CurrentPosition.Longitude;
			}

			return action;
		}

		/// <summary>
		/// Uses the schedule's own action for this type when TimekeepingActionFromSchedule returns
		/// one; on success that top schedule item is then removed. An odometer that fails to parse,
		/// such as "12a", shows a message and returns before anything is saved or changed. The "0"
		/// passed when no odometer is required parses to 0.
		/// </summary>
		private async Task addActionType(bool wasOnType, ITimeKeepingView view, ActionType type, Action<string, string, string, Action> showMessage4, Action showMessage = null, Action<ActionType, Action <bool>, ActionEvent> agreeToShiftRecord = null, string odometer = null)
		{
			var action = AppData.ScheduleVM.TimekeepingActionFromSchedule(type);
			var isFromSchedule = action != null;
			if (!isFromSchedule) {
				action = new ActionEvent();
			}
			action.MessageDateTime = DateTime.UtcNow.Ticks;
			action.Type = type;
			action = PopulateActionEventCoordinates (action);

			if (odometer != null) {
				int val;
				var didParse = int.TryParse (odometer, out val);
				if (didParse) {
					action.Odometer = val;
				} else {
					showMessage4 ("Please Retry", "The odometer value was invalid.", "Okay", () => { return;});
					return;
				}
			}

			Action<bool> uponSaveAction = isSuccess => {
				var logEntry = string.Empty;
				Action<string> logSaveFailed = (string body) => showMessage4("Saving Failed", "Dispatch will not recieve your last time keeping action.", "Okay", () => { return;});
				if (isSuccess) {
					if (type == ActionType.EndBreak) {
						TimekeepingData.IsOnBreak = false;
					}
					else if (type == ActionType.StartBreak) {
						TimekeepingData.IsOnBreak = true;
					}
					else if (type == ActionType.BeginShift) {
						TimekeepingData.IsOnShift = true;
					}
					else if (type == ActionType.FinishShift){
						TimekeepingData.IsOnShift = false;
						// If finishing the shift leaves exactly one item, Begin Shift and Finish
						// Shift placeholders are appended after it.
						if(AppData.ScheduleVM.ScheduleCollection != null && AppData.ScheduleVM.ScheduleCollection.Count == 1) {
							AppData.ScheduleVM.ScheduleCollection.Add(new ScheduleEvent { 
								EventName = "Begin Shift",
								EventType = ScheduleEventType.BeginShift
							});
							AppData.ScheduleVM.ScheduleCollection.Add(new ScheduleEvent { 
								EventName = "Finish Shift",
								EventType = ScheduleEventType.FinishShift
							});
						}
					}

					// Newest entry first in the log.
					ActionEventLog.Insert(0, action);
					if (view != null) {
						view.UpdateDataSource();
					}
					ActionEventLog = ActionEventLog;

					if (isFromSchedule) {
						AppData.ScheduleVM.ScheduleCollection = AppData.ScheduleVM.ScheduleCollection.Skip(1).ToList();
					} else if (type == ActionType.StartBreak) {
						var lat = CoordinateUtility.CurrentPosition != null ? CoordinateUtility.CurrentPosition.Latitude : 0.0;
						var lon = CoordinateUtility.CurrentPosition != null ? CoordinateUtility.CurrentPosition.Longitude : 0.0;
						AppData.ScheduleVM.ScheduleCollection.Insert(0, new ScheduleEvent {
							EventName = "End Break",
							SchTime = string.Format("{0:h:mm tt}", DateTime.Now),
							EstTime = string.Format("{0:h:mm tt}", DateTime.Now),
							EventType = ScheduleEventType.EndBreak,
							Latitude = lat,
							Longitude = lon
						});
					} else if (type == ActionType.FinishShift) {
						var lat = CoordinateUtility.CurrentPosition != null ? CoordinateUtility.CurrentPosition.Latitude : 0.0;
						var lon = CoordinateUtility.CurrentPosition != null ? CoordinateUtility.CurrentPosition.Longitude : 0.0;
						// This Begin Shift item is what HandleTimerTick keeps across polls as the
						// first shift item.
						if(AppData.ScheduleVM.ScheduleCollection.Any()) {
							AppData.ScheduleVM.ScheduleCollection.Insert(0, new ScheduleEvent {
								EventName = "Begin Shift",
								SchTime = string.Format("{0:h:mm tt}", DateTime.Now),
								EstTime = string.Format("{0:h:mm tt}", DateTime.Now),
								EventType = ScheduleEventType.BeginShift,
								Latitude = lat,
								Longitude = lon
							});
						}
					}

					if (showMessage != null) {
						showMessage ();
					}
				} else {
					if (type == ActionType.BeginShift || type == ActionType.FinishShift) {
						logEntry = "Shift action reverted.";
						logSaveFailed (logEntry);
					} else {
						logEntry = "Break action reverted.";
						logSaveFailed (logEntry);
					}
				}

				// Because && binds tighter than ||, BeginShift always refreshes the clocks and
				// view, while FinishShift refreshes only when the shift flag changed; the break
				// check below follows the same pattern.
				if (view != null && (type == ActionType.BeginShift || type == ActionType.FinishShift && wasOnType != TimekeepingData.IsOnShift)) {
					updateClocksDelegate (view);
					view.UpdateView();
					return;
				}
				if (view != null && (type == ActionType.StartBreak || type == ActionType.EndBreak && wasOnType != TimekeepingData.IsOnBreak)) {
					updateClocksDelegate(view);
					view.UpdateView();
				}
			};

			var isSuccess = false;
			// FinishShift hands both the save and the callback to agreeToShiftRecord, so isSuccess
			// stays false here.
			if (type == ActionType.FinishShift) {
				agreeToShiftRecord(type, uponSaveAction, action);
			} else {
				isSuccess = await ActionMessageRespositorySQL.SaveActionMessage (action);
				uponSaveAction (isSuccess);
			}
		}

		public async Task ToggleShift(ITimeKeepingView view, Action<Action<string>> enterShiftOdometer, Action<string, string, string, Action> showMessage4, Action showMessage = null, Action<ActionType, Action<bool>, ActionEvent> agreeToShiftRecord = null)
		{
			// Closing a shift while on break starts ToggleBreak first. Neither call is awaited, so
			// ToggleShift can complete before either save.
			Action<string> toggleShift = (odometerString) => {
				if (isPastMinTimeBetweenClicks()) {
					var wasOnShift = TimekeepingData.IsOnShift;
					if (TimekeepingData.IsOnShift) {
						if (TimekeepingData.IsOnBreak) {
							ToggleBreak(view, view.ShowViewMessage4);
						}

						addActionType(wasOnShift, view, ActionType.FinishShift, showMessage4, showMessage, agreeToShiftRecord, odometerString);
					} else {
						// Set before the save, so the start time changes even if saving fails.
						TimekeepingData.ShiftBeganTime = DateTime.UtcNow;
						addActionType(wasOnShift, view, ActionType.BeginShift, showMessage4, showMessage, null, odometerString);
					}
				} else {
					view.ShowViewMessage4 ("Multiple Button Presses", "Please wait more than 5 seconds.", "Okay", () => { return;});
				}
			};

			if (TimekeepingData.TimeKeepingRequireOdometer) {
				enterShiftOdometer ((odometer) => {
					toggleShift (odometer);
				});
			} else {
				// Without a required odometer, "0" is passed so addActionType records an odometer
				// of 0.
				toggleShift ("0");
			}
		}

		public async Task ToggleBreak(ITimeKeepingView view, Action<string, string, string, Action> showMessage4, Action showMessage = null)
		{
			if (isPastMinTimeBetweenClicks()) {
				var wasOnBreak = TimekeepingData.IsOnBreak;
				if (TimekeepingData.IsOnBreak) {
					await addActionType(wasOnBreak, view, ActionType.EndBreak, showMessage4, showMessage);
				} else {
					TimekeepingData.BreakBeganTime = DateTime.UtcNow;
					await addActionType(wasOnBreak, view, ActionType.StartBreak, showMessage4, showMessage);
				}
			} else {
				showMessage4 ("Multiple Button Presses", "Please wait more than 5 seconds.", "Okay", () => { return;});
			}
		}

		/// <summary>
		/// The click time is updated even when the click is rejected, so rapid presses keep
		/// extending the wait. With a 5-second minimum, clicks at 0 s, 3 s and 7 s reject both
		/// later ones, because 7 − 3 = 4.
		/// </summary>
		bool isPastMinTimeBetweenClicks()
		{
			var now = DateTime.UtcNow;
			var isPast = now - TimekeepingData.TimeOfLastClick > TimekeepingData.MinTimeBetweenClick;
			TimekeepingData.TimeOfLastClick = now;
			return isPast;
		}

		/// <summary>
		/// Refreshes once right away, then every 1000 ms after an initial 1000 ms delay, passing
		/// the view as timer state.
		/// </summary>
		void updateClocks(ITimeKeepingView view)
		{
			updateClocksDelegate (view);
			view.TimerDelegate = new TimerCallback (updateClocksDelegate);
			view.Timer = new Timer (view.TimerDelegate, view, 1000, 1000);
		}

		void killClocks(ITimeKeepingView view)
		{
			if (view.Timer != null) {
				view.Timer.Dispose ();
				view.Timer = null;
			}
			if (view.TimerDelegate != null) {
				view.TimerDelegate = null;
			}
		}

		/// <summary>
		/// Matches the TimerCallback signature, so the view arrives as an object and is cast back.
		/// </summary>
		static void updateClocksDelegate(Object view)
		{
			((ITimeKeepingView)view).UpdateClocks ();
		} 
	}
}
