/*
 * Static helpers for the event detail screen, each taking its UI steps as delegates so the
 * platform views supply dialogs, thread hops and navigation. They read and change shared state in
 * AppData, TimekeepingData and PollServerUtility. Shift and break totals come from the timekeeping
 * action log, controls are gated by polling freshness and shift state, and odometer entries spread
 * to schedule items at the same time and place. Most flows show a dialog first and do their real
 * work inside the callback handed to it.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using Science.Robie;

namespace galbevan.mobile3.shared
{
	public static class SharedEventDetailView
	{
		public static void AgreeToShiftRecord(
			ActionType type,
			Action<bool> uponSaveAction,
			Action<string, string, string, Action<string>> showConfirmEditText,
			Action<ActionType, Action<bool>, string, string, ActionEvent> displaySignatureActivity,
			ActionEvent action)
		{
			Func<long, string> toTimeSpanString =
				(ticks) =>
				{
					var timeSpan = TimeSpan.FromTicks(ticks);
					// Whole hours, so totals of 24 hours or more keep their days: 25h10m shows as 25:10.
					return ((int)timeSpan.TotalHours).ToString("00") + timeSpan.ToString(@"\:mm");
				};

			// Seeds the fold with a synthetic FinishShift stamped now, so the time from the newest
			// logged action up to now counts as shift time; the two longs are the running shift
			// and break totals in ticks.
			var seedTotal =
				new Tuple<ActionEvent, long, long>(new ActionEvent {
					MessageDateTime = DateTime.UtcNow.Ticks,
					Type = ActionType.FinishShift
				}, 0L, 0L);

			// On a newest-first list, keeps every action down to and including the first
			// BeginShift met; with no BeginShift the whole list is kept, and an empty list leaves
			// the seed's zero totals.
			Func<List<ActionEvent>, List<ActionEvent>> sinceLatestBeginShift =
				(shiftReport) =>
				{
					return shiftReport.TakeWhile(A => A.Type != ActionType.BeginShift)
						.Concat(shiftReport.SkipWhile(A => A.Type != ActionType.BeginShift).Take(1)).ToList();
				};
			
			var newestFirstActions = TimekeepingData.TimeKeepingVM.ActionEventLog.OrderByDescending(A => A.MessageDateTime).ToList();
			var currentShiftActions = sinceLatestBeginShift(newestFirstActions);
			// Each step pairs the newer action A.Item1 with the next older action B and files the
			// gap by the newer action's type: before FinishShift or StartBreak it is shift time,
			// before EndBreak it is break time, before BeginShift it is not counted. Example, with
			// BeginShift 08:00, StartBreak 12:00, EndBreak 12:30 and now 16:00: 3h30 shift, then
			// 30m break, then 4h shift, giving 07:30 and 00:30.
			var totals =
				currentShiftActions.Aggregate(seedTotal, (A, B) => 
				{
					var nextTotal = B;
					if (A.Item1.Type == ActionType.FinishShift)
					{
						var shiftTotal = A.Item2 + (A.Item1.MessageDateTime - B.MessageDateTime);
						var breakTotal = A.Item3;
						return new Tuple<ActionEvent, long, long>(nextTotal, shiftTotal, breakTotal);
					}
					else if (A.Item1.Type == ActionType.BeginShift)
					{
						var shiftTotal = A.Item2;
						var breakTotal = A.Item3;
						return new Tuple<ActionEvent, long, long>(nextTotal, shiftTotal, breakTotal);
					}
					else if (A.Item1.Type == ActionType.StartBreak)
					{
						var shiftTotal = A.Item2 + (A.Item1.MessageDateTime - B.MessageDateTime);
						var breakTotal = A.Item3;
						return new Tuple<ActionEvent, long, long>(nextTotal, shiftTotal, breakTotal);
					}
					else if (A.Item1.Type == ActionType.EndBreak)
					{
						var shiftTotal = A.Item2;
						var breakTotal = A.Item3 + (A.Item1.MessageDateTime - B.MessageDateTime);
						return new Tuple<ActionEvent, long, long>(nextTotal, shiftTotal, breakTotal);
					}
					return null;
				});

			var agreement =
				"Shift total: " +
				toTimeSpanString(totals.Item2) +
				"\nBreak total: " +
				toTimeSpanString(totals.Item3);

			// The agreed text is passed on with any objections typed into the confirm dialog, and
			// the save outcome goes back unchanged to uponSaveAction.
			showConfirmEditText("Validate Shift",
			                    agreement,
			                    "Agree",
			                    (objections) =>
				{
					displaySignatureActivity(type,
						(isSuccess) =>
						{
							uponSaveAction(isSuccess);
						},
						agreement,
						objections,
						action);
				});
		}

		/// <summary>
		/// Runs controlsHandler at once unless polling looks stalled outside a future schedule;
		/// then the control's action waits until the driver continues past an error dialog and the
		/// recovery steps have run.
		/// </summary>
		public static void ControlsHandler(object sender,
		                                   EventArgs args,
		                                   Action serviceStopStart,
		                                   Action<object, EventArgs> controlsHandler,
		                                   Action<Action> runOnUiThread,
		                                   Action<string, string, string, Action> showMessage4)
		{
			// 1,200,000,000 ticks is 120 seconds, so more than two minutes since the last poll
			// ended counts as stalled.
			var isSignalHalted = (DateTime.UtcNow.Ticks - PollServerUtility.LastPollEndedAtTicks) > 1200000000L;
			if (isSignalHalted && !AppData.IsFutureSchedule)
			{
				var title = "ERROR: Trip Info not Sending to Database";
				var message = "Please go to the Home Menu and click the \"Refresh Login\" button.";
				runOnUiThread(() =>
				{
					showMessage4(
						title,
						message,
						"Continue",
						() =>
						{
							// Recovery order: report the stall, re-register polling, restart the
							// service, report the reset, and only then perform the held-back
							// action.
							SharedMessageViews.SystemSend($"{title}. (auto-generated message)");
							PollServerUtility.RegisterPollingUtility();
							serviceStopStart();
							SharedMessageViews.SystemSend("The mobile device's timer was reset. (auto-generated message)");
							controlsHandler(sender, args);
						});
				});
			}
			else
			{
				controlsHandler(sender, args);
			}
		}

		/// <summary>
		/// Same stall check and recovery as ControlsHandler, for long presses.
		/// </summary>
		public static void ControlsHandlerLongClick(object sender,
		                                            EventArgs args,
		                                            Action serviceStopStart,
		                                            Action<object, EventArgs> controlsHandler,
		                                            Action<Action> runOnUiThread,
		                                            Action<string, string, string, Action> showMessage4)
		{
			var isSignalHalted = (DateTime.UtcNow.Ticks - PollServerUtility.LastPollEndedAtTicks) > 1200000000L;
			if (isSignalHalted && !AppData.IsFutureSchedule)
			{
				var title = "ERROR: Trip Info not Sending to Database";
				var message = "Please go to the Home Menu and click the \"Refresh Login\" button.";
				runOnUiThread(() =>
				{
					showMessage4(
						title,
						message,
						"Continue",
						() =>
						{
							SharedMessageViews.SystemSend($"{title}. (auto-generated message)");
							PollServerUtility.RegisterPollingUtility();
							serviceStopStart();
							SharedMessageViews.SystemSend("The mobile device's timer was reset. (auto-generated message)");
							controlsHandler(sender, args);
						});
				});
			}
			else
			{
				controlsHandler(sender, args);
			}
		}

		/// <summary>
		/// The agreement is marked seen only on Confirm, then the detail list is rebuilt so the
		/// change shows.
		/// </summary>
		public static void PassengerAgreement(ScheduleViewModel VM,
		                                      Action<string, string, string, Action> showMessage4)
		{
			showMessage4("Review Passenger Agreement Before Signing",
			             SharedSignatureViews.Agreement(ActionType.PassengerSignature, VM),
			             "Confirm",
			             () =>
			             {
				             VM.SelectedEvent.PassengerAgreementSeen = true;
				             VM.UpdateEventDetailList();
			             });
		}

		public static void DriverAgreement(ScheduleViewModel VM,
		                                   Action<string, string, string, Action> showMessage4)
		{
			showMessage4("Review Driver Agreement Before Signing",
			             SharedSignatureViews.Agreement(ActionType.DriverSignature, VM),
			             "Confirm",
			             () =>
			             {
				             VM.SelectedEvent.DriverAgreementSeen = true;
				             VM.UpdateEventDetailList();
			             });
		}

		/// <summary>
		/// Checks run in a fixed order, so earlier rules win: shift begin and finish always pass;
		/// off shift only the always-allowed actions pass; a first schedule item with ServiceId
		/// int.MaxValue lets the rest through; break start and end pass; on break only the
		/// always-allowed actions pass. A refusal shows a message and returns false.
		/// </summary>
		public static bool IsTimekeepingAllowedAction(EventDetailItem item,
		                                              Action<string, string> showMessage)
		{
			if (AppData.IsFutureSchedule || !TimekeepingData.IsTimekeeping())
			{
				return true;
			}

			Func<bool> isAlwaysAllowedAction =
				() =>
			{
				var allowedActions = new[] {
					EventDetailItem.Action.Address,
					EventDetailItem.Action.DispatchMessage,
					EventDetailItem.Action.HomePhone,
					EventDetailItem.Action.MobilePhone,
					EventDetailItem.Action.PickUpPhone,
					EventDetailItem.Action.DropOffPhone,
					EventDetailItem.Action.StartBreak,
					EventDetailItem.Action.EndBreak
				};
				return allowedActions.Any(A => item.ItemAction == A);
			};

			var firstEvent = AppData.ScheduleVM.ScheduleCollection.FirstOrDefault();

			if (item.ItemAction == EventDetailItem.Action.BeginShift ||
				item.ItemAction == EventDetailItem.Action.FinishShift)
			{
				return true;
			}
			if (!TimekeepingData.IsOnShift && !isAlwaysAllowedAction())
			{
				showMessage("Not On Shift", "Please begin shift first.");
				return false;
			}
			// This comes after the off-shift check, so even here restricted actions still need a
			// begun shift.
			if (firstEvent != null && firstEvent.ServiceId == int.MaxValue)
			{
				return true;
			}
			if (item.ItemAction == EventDetailItem.Action.EndBreak ||
				item.ItemAction == EventDetailItem.Action.StartBreak)
			{
				return true;
			}
			if (TimekeepingData.IsOnBreak && !isAlwaysAllowedAction())
			{
				showMessage("On Break", "Please end break first.");
				return false;
			}

			return true;
		}

		/// <summary>
		/// The input delegate receives onOdometer as the callback for the entered text.
		/// </summary>
		public static void WrapOnOdometer(Action<string, Action<ScheduleViewModel, string, Action<string, string>>>
		                                      doOdometer,
		                                  ScheduleViewModel VM)
		{
			doOdometer("Enter odometer reading:", onOdometer);
		}

		/// <summary>
		/// True when both items share a scheduled time, the item's latitude is nonzero to a
		/// thousandth of a degree, and WorldLine.DistanceInMeters is under 50.
		/// </summary>
		public static bool IsSameTimePlace(ScheduleEvent item, ScheduleEvent selectedEvent)
		{
			Func<double, int> degreeToInt =
				(coord) =>
				{
					// Truncation maps latitudes within 0.001 degrees of zero to 0: 0.0009 gives
					// 0.9, cut to 0, so such an item never matches.
					return (int) (coord * 1000d);
				};
			
			var geometricsEngine = new GeometricsBLL();
			
			var itemWorld = geometricsEngine.ToWorld(item.Latitude, item.Longitude);
			var selectedEventWorld = geometricsEngine.ToWorld(selectedEvent.Latitude, selectedEvent.Longitude);

			var distanceMeters = new WorldLine(itemWorld, selectedEventWorld).DistanceInMeters();
			
			return item.SchTime == selectedEvent.SchTime &&
				degreeToInt(item.Latitude) != 0 && distanceMeters < 50;
		}

		/// <summary>
		/// Mutates every item of the schedule that is the selected event (compared by reference) or
		/// at its time and place, wherever it stands.
		/// </summary>
		public static void SameTimePlaceMutation(Action<ScheduleEvent> mutation)
		{
			// ToList snapshots the matches before any mutation runs, so a mutation that changes
			// time or position cannot alter which items are chosen.
			AppData.ScheduleVM
				.ScheduleCollection
				.Where(
					item => item == AppData.ScheduleVM.SelectedEvent ||
					IsSameTimePlace(item, AppData.ScheduleVM.SelectedEvent))
				.ToList()
				.ForEach(item => {
					mutation(item);
				});
		}

		/// <summary>
		/// Empty input is ignored silently; text that is not an Int32 shows an error; a valid
		/// reading goes to the selected event and every item at its time and place, then the detail
		/// list is rebuilt through AppData.ScheduleVM.
		/// </summary>
		private static void onOdometer(ScheduleViewModel VM, string inputString, Action<string, string> showMessage2)
		{
			if (!string.IsNullOrEmpty(inputString))
			{
				int odometer;
				var isSuccessfulParse = Int32.TryParse(inputString, out odometer);
				if (isSuccessfulParse)
				{
					SameTimePlaceMutation(item => {
						item.Odometer = odometer;
					});
					AppData.ScheduleVM.UpdateEventDetailList();
				}
				else
				{
					showMessage2("Invalid Odometer", "Please enter only numbers.");
				}
			}
		}

		public static void DispatchMessage(Action ifNotIsFuture)
		{
			if (!AppData.IsFutureSchedule)
			{
				ifNotIsFuture();
			}
		}

		/// <summary>
		/// The first action, paired with "At Door", sends CancelAtDoor; the second, paired with "No
		/// Show", sends CancelNoShow; both pass exitDetailView on to EventDetailCancelSend.
		/// </summary>
		public static void Cancel(Action exitDetailView,
		                          Action<Action, Action, string, string, string, string> mainAction,
		                          ScheduleViewModel VM,
		                          EventDetailItem item)
		{
			mainAction(() =>
			{
				VM.EventDetailCancelSend(exitDetailView, item, ActionType.CancelAtDoor);
			}, () =>
			{
				VM.EventDetailCancelSend(exitDetailView, item, ActionType.CancelNoShow);
			}, "Cancel Options:", "At Door", "No Show", "Disregard");
		}

		public static void Arrive(ScheduleViewModel VM,
		                          EventDetailItem item,
		                          Action<string, string, string, string, Action> onInvalidProximity,
		                          Action<string, string, string, Action> onInvalidGps)
		{
			Action arrive = () =>
			{
				if (VM.IsValidProximity)
				{
					VM.EventDetailActionArrive(item);
				}
				else
				{
					// The distance is rounded to one decimal, so 0.46 miles shows as 0.5; the
					// supplied callback marks the event arrived anyway.
					onInvalidProximity("Proximity Warning",
					         $"You are not close enough, {Math.Round(VM.CurrentDistanceMiles, 1)} miles away, to this pickup at {VM.SelectedEvent.Address} to mark it 'Arrived'. To ignore this message select 'Override'.",
					         "Cancel",
					         "Override",
					         () =>
					         {
						         VM.EventDetailActionArrive(item);
					         });
				}
			};
			// With invalid GPS the proximity check still runs, but only once the callback given to
			// onInvalidGps fires.
			if (!VM.GPSIsValid())
			{
				onInvalidGps("GPS Instructions", "Try settings", "Disregard", () => {
					arrive();
				});
			}
			else
			{
				arrive();
			}
		}
	}
}
