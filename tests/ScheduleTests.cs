/*
 * Drives the app through AppHost's simulated device against an in-process DispatchServer. It
 * checks the home screen, schedule list, event detail actions and signature capture, then tests
 * the view-model and shared-view rules behind them directly. Most journeys start from Run102, tap
 * through screens by resource id or row label, and read back the textual screen dump each call
 * returns. Sync raises timer ticks by hand to force the next upload, and ServerHas reads the
 * server's recorded actions under a lock on its state. Several tests set static state such as
 * TimekeepingData, AppData flags and CoordinateUtility.CurrentPosition, so the order of setting
 * and resetting inside a test matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using galbevan.mobile3.android;
using galbevan.mobile3.shared;
using Xunit;
using DispatchServer = galbevan.mobile3.server.DispatchServer;
using A = galbevan.mobile3.shared.EventDetailItem.Action;

namespace galbevan.mobile3.tests
{
	/// <summary>J7 home, J8 schedule list, J9 event detail actions, J10 signature, and the rules they rest on.</summary>
	public class ScheduleTests
	{
		/// <summary>Schedule login to run 102 (no time keeping).</summary>
		static AppHost Run102()
		{
			var host = new AppHost();
			host.TodaysSchedule("102", "14", "mlopez", "route456");
			// Prod answers the prompt the schedule login leaves open; callers then start from the
			// home screen.
			host.Device.Press("Prod");
			return host;
		}

		/// <summary>Taps the event detail row with this label.</summary>
		static string Row(AppHost host, string label)
		{
			// Matches a whole screen line made of two spaces, a row index, a colon and the label.
			// Regex.Escape is needed because labels such as the phone row contain '|', and
			// Multiline makes ^ and $ bind to each line. Example: a line "  3: Arrive" gives index
			// 3, which is then tapped in EventDetailList.
			var match = Regex.Match(host.Device.Screen(), @"^  (\d+): " + Regex.Escape(label) + "$", RegexOptions.Multiline);
			Assert.True(match.Success, "no row " + label + "\n" + host.Device.Screen());
			return host.Device.Item("EventDetailList", int.Parse(match.Groups[1].Value));
		}

		/// <summary>Raises the timer's ticks up to the next sync, as the timer service does, and waits until done holds.</summary>
		static void Sync(AppHost host, Func<bool> done)
		{
			host.Device.Wait(0);
			// Counts the ticks to the next multiple of 50, where the tick handler syncs. With the
			// counter at 37 this raises 13 ticks, and at 0 or 50 a full 50.
			var ticks = 50 - PollServerUtility.TimerCounter % 50;
			for (var i = 0; i < ticks; i++)
				SharedTimerLogic.OnTick<object>(null);
			// Polls every 0.1 s for at most 100 rounds, about 10 seconds, and the final assert
			// turns a timeout into a failure.
			for (var i = 0; i < 100 && !done(); i++)
				host.Device.Wait(0.1);
			Assert.True(done());
		}

		static bool ServerHas(ActionType type, int serviceId)
		{
			// Locks the same server-state object that PollServerAppliesEventsStoredDuringTheSync
			// holds to stall the server mid-request. Types are compared by name because the server
			// and the app each have their own ActionType enum.
			lock (DispatchServer.State)
				return DispatchServer.State.Actions.Any(a => a.Type.ToString() == type.ToString() && a.ServiceId == serviceId);
		}

		[Fact]
		public void J7_HomeButtonsOpenTheirScreensAndMenuReturnsHome()
		{
			using (var host = new AppHost())
			{
				host.TodaysSchedule();
				host.Device.Press("Prod");
				// Each home button must open its screen, and the home menu must bring the app back
				// before the next button is tried.
				foreach (var (button, screen) in new[] { ("showSchedule_btn", "ScheduleListActivity"), ("showMessages_btn", "MessageLogActivity"),
					("showPhoneNumbers_btn", "PhoneNumberActivity"), ("showPictures_btn", "PictureActivity"), ("showTimekeeping_btn", "TimekeepingActivity") })
				{
					Assert.StartsWith("== " + screen, host.Device.Tap(button));
					Assert.StartsWith("== HomeActivity", host.Device.Menu("homemenu"));
				}
				// The inspection button opens no screen, so it is checked through the store link
				// written to the device log.
				host.Device.Tap("inspection_btn");
				Assert.Contains(host.Device.Log, l => l.Contains("market://details?id=galbevan.mobile3.medicheck"));
			}
		}

		[Fact]
		public void J8_ScheduleListShowsRowsOpensEventsAndRedrawsAfterSync()
		{
			using (var host = Run102())
			{
				// Run 102 lists six rows, and item 2 is Evelyn Hart's event.
				var list = host.Device.Tap("showSchedule_btn");
				Assert.Contains("0: 7:30 AM | Dmitri Volkov | 1900 N 5th St | Springfield | IL", list);
				Assert.Contains("(6 rows)", list);
				Assert.Contains("0: Event | Evelyn Hart", host.Device.Item("lstSchedules", 2));
				// Make Next moves this event to the top, so Back shows its 9:00 AM row first, and
				// the DriverReOrder for 2003 checked after the sync comes from here.
				Row(host, "Make Next");
				Assert.Contains("0: 9:00 AM | Evelyn Hart", host.Device.Back());

				// Unscheduling service 2005 on the server removes two rows, including Frank
				// Ibarra's, once the next sync redraws the list.
				lock (DispatchServer.State)
					DispatchServer.State.PerformScheduleAction(new server.TestSchAction { SVClientId = 7, ServiceId = 2005, ActionType = server.TestActionType.Unschedule });
				Sync(host, () => host.Device.Screen().Contains("(4 rows)"));
				Assert.DoesNotContain("Frank Ibarra", host.Device.Screen());
				Assert.True(ServerHas(ActionType.DriverReOrder, 2003));
			}
		}

		[Fact]
		public void J9_EventActionsChangeTheScheduleAndReachTheServer()
		{
			using (var host = Run102())
			{
				// With no current position, Arrive first shows GPS instructions; Disregard leads
				// to a proximity warning, and Override records the arrival anyway.
				CoordinateUtility.CurrentPosition = null;
				host.Device.Tap("showSchedule_btn");
				host.Device.Item("lstSchedules", 0);
				Assert.Contains("\"GPS Instructions\"", Row(host, "Arrive"));
				Assert.Contains("\"Proximity Warning\"", host.Device.Press("Disregard"));
				Assert.Contains("Arrived | ", host.Device.Press("Override"));
				// Perform returns to the schedule list with Dmitri Volkov's row now at 8:10 AM.
				var list = Row(host, "Perform");
				Assert.Contains("0: 8:10 AM | Dmitri Volkov", list);

				host.Device.Item("lstSchedules", 1);
				// Tapping this phone row brings up a warning about the number, which Okay
				// dismisses.
				Assert.Contains("\"Phone number looks wrong\"", Row(host, "Home Phone | 217-555-O185"));
				host.Device.Press("Okay");
				// Make Next brings Evelyn Hart's event forward so it offers Arrive; cancelling at
				// the door then removes her rows, leaving three.
				Assert.Contains("Arrive", Row(host, "Make Next"));
				Row(host, "Cancel");
				list = host.Device.Press("At Door");
				Assert.Contains("(3 rows)", list);
				Assert.DoesNotContain("Evelyn Hart", list);

				host.Device.Item("lstSchedules", 1);
				// The dispatch message screen opens with the passenger's name filled in.
				Assert.Contains("[txtMessage] EditText \"Frank Ibarra\"", Row(host, "Dispatch Message"));

				// Waits for the cancel to reach the server. The earlier arrive, perform and
				// reorder must have gone with it, and nothing may remain queued locally.
				Sync(host, () => ServerHas(ActionType.CancelAtDoor, 2003));
				Assert.True(ServerHas(ActionType.Arrive, 2001) && ServerHas(ActionType.Perform, 2001) && ServerHas(ActionType.DriverReOrder, 2003));
				Assert.Empty(ActionMessageRespositorySQL.GetAll().Result.SelectMany(m => m.ActionEventList));
			}
		}

		[Fact]
		public void J10_SignatureSavesAndReturnsToTheEvent()
		{
			using (var host = Run102())
			{
				host.Device.Tap("showSchedule_btn");
				host.Device.Item("lstSchedules", 2);
				Row(host, "Make Next");
				// Unlike J9, a position is set before Arrive, and the test goes on without
				// answering any GPS dialog.
				host.Device.Gps(39.774, -89.649);
				Row(host, "Arrive");
				// After arrival the agreement row shows the passenger agreement text, and Confirm
				// lets the signature row appear.
				Assert.Contains("\"I consent to transport with my oxygen equipment secured by the driver.\"", Row(host, "Passenger Agreement"));
				host.Device.Press("Confirm");
				Assert.StartsWith("== SignatureActivity \"SIGN AGREEMENT\"", Row(host, "Passenger Signature"));
				// Saving an empty pad is refused with a message. Only after Sign does save return
				// to the event, whose signature row is then gone.
				Assert.Contains("\"Please sign your name. The signature is missing.\"", host.Device.Menu("save"));
				host.Device.Press("Okay");
				host.Device.Sign();
				var detail = host.Device.Menu("save");
				Assert.StartsWith("== EventDetailActivity", detail);
				Assert.DoesNotContain("Passenger Signature", detail);
				Assert.True(AppData.ScheduleVM.SelectedEvent.SignatureCaptured);
				Sync(host, () => ServerHas(ActionType.PassengerSignature, 2003));
				server.ActionEvent saved;
				// Single() also checks that exactly one passenger signature reached the server.
				lock (DispatchServer.State)
					saved = DispatchServer.State.Actions.Single(a => a.Type == server.ActionType.PassengerSignature);
				Assert.StartsWith("I consent", saved.DriverMessage);
				// The uploaded signature is base64, and its first four decoded bytes must be the
				// PNG file signature.
				Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, Convert.FromBase64String(saved.Signature).Take(4));
			}
		}

		[Fact]
		public void DetailRowsFollowTheEventsState()
		{
			// The host is not started, and the view model below is built directly.
			using (new AppHost(false))
			{
				// The pickup requires an odometer reading and both signatures, so its rows grow as
				// its state fills in; the drop-off shares its TripGUID.
				var pickup = new ScheduleEvent { EventName = "Ann", EventType = ScheduleEventType.PickUp, ServiceId = 1, TripGUID = "t", Address = "1 Main St", HomePhone = "217-555-0001", RequiresOdometer = true, RequiresSignature = true, RequiresDriverSignature = true };
				var dropoff = new ScheduleEvent { EventName = "Ann", EventType = ScheduleEventType.DropOff, ServiceId = 2, TripGUID = "t" };
				var finish = new ScheduleEvent { EventName = "Finish Shift", EventType = ScheduleEventType.FinishShift };
				var vm = new ScheduleViewModel { DriverSchedule = new RunInfo { AllowDriverMove = true, Events = new List<ScheduleEvent> { pickup, dropoff, finish } } };
				// Selects the event and joins the actions of its actionable rows. Label-only rows
				// with action None are left out, so each string lists actions in display order.
				Func<ScheduleEvent, string> rows = e =>
				{
					vm.SelectedEvent = e;
					return string.Join(",", vm.EventDetailList.Where(i => i.ItemAction != A.None).Select(i => i.ItemAction));
				};

				Assert.Equal("Address,HomePhone,Arrive,Cancel,DispatchMessage", rows(pickup));
				// Once arrived, the odometer and both agreement rows appear and Perform replaces
				// Arrive.
				pickup.ArriveDateTime = "8:01";
				Assert.Equal("Address,HomePhone,Odometer,PassengerAgreement,DriverAgreement,Perform,Cancel,DispatchMessage", rows(pickup));
				// With both agreements seen and an odometer entered, the agreement rows give way
				// to the two signature rows, and the odometer row shows the reading.
				pickup.PassengerAgreementSeen = pickup.DriverAgreementSeen = true;
				pickup.Odometer = 4321;
				Assert.Equal("Address,HomePhone,Odometer,Sig,DriverSig,Perform,Cancel,DispatchMessage", rows(pickup));
				Assert.Contains(vm.EventDetailList, i => i.Lable == "Odometer: 4321");
				// With both signatures captured and the device in assistant mode, the signature
				// rows go and AssistantPerform replaces Perform.
				pickup.SignatureCaptured = pickup.DriverSigCaptured = true;
				AppData.IsAssistant = true;
				Assert.Equal("Address,HomePhone,Odometer,AssistantPerform,Cancel,DispatchMessage", rows(pickup));
				// The drop-off, with no HomePhone set, offers MakeNext where the pickup, first in
				// the list, offered Arrive.
				Assert.Equal("Address,MakeNext,DispatchMessage", rows(dropoff));
				// A future schedule keeps only the informational actions.
				AppData.IsFutureSchedule = true;
				Assert.Equal("Address,HomePhone,DispatchMessage", rows(pickup));
				AppData.IsFutureSchedule = false;
				// With the finish event the only one in the collection, FinishShift is its only
				// row.
				vm.ScheduleCollection = new List<ScheduleEvent> { finish };
				Assert.Equal("FinishShift", rows(finish));
			}
		}

		[Fact]
		public void TimekeepingGateAllowsActionsByShiftAndBreak()
		{
			using (new AppHost(false))
			{
				var shown = new List<string>();
				// Wraps the gate for one action and records any refusal dialog as "title: body" in
				// shown.
				Func<A, bool> allowed = a => SharedEventDetailView.IsTimekeepingAllowedAction(new EventDetailItem { ItemAction = a }, (title, body) => shown.Add(title + ": " + body));
				AppData.ScheduleVM = new ScheduleViewModel { DriverSchedule = new RunInfo { Events = new List<ScheduleEvent> { new ScheduleEvent { ServiceId = 1 } } } };
				TimekeepingData.IsOnShift = TimekeepingData.IsOnBreak = false;

				// With no settings, time keeping is off and every action passes.
				TimekeepingData.Settings = new List<Setting>();
				Assert.True(allowed(A.Arrive));
				// With AllowTimeKeeping on and the driver off shift, shift actions and non-event
				// rows such as Address pass, while Arrive is refused with exactly one dialog.
				TimekeepingData.Settings = new List<Setting> { new Setting { Type = "AllowTimeKeeping", Value = "true" } };
				Assert.True(allowed(A.BeginShift));
				Assert.True(allowed(A.Address));
				Assert.False(allowed(A.Arrive));
				Assert.Equal("Not On Shift: Please begin shift first.", shown.Single());

				// On break, break and messaging actions still pass, but Perform is refused with a
				// second dialog.
				TimekeepingData.IsOnShift = true;
				Assert.True(allowed(A.Perform));
				TimekeepingData.IsOnBreak = true;
				Assert.True(allowed(A.EndBreak));
				Assert.True(allowed(A.DispatchMessage));
				Assert.False(allowed(A.Perform));
				Assert.Equal("On Break: Please end break first.", shown.Last());
				// With the first event's ServiceId set to int.MaxValue, Perform passes despite the
				// break. A future schedule likewise lets it pass off shift, and neither case adds
				// a dialog.
				AppData.ScheduleVM.ScheduleCollection[0].ServiceId = int.MaxValue;
				Assert.True(allowed(A.Perform));
				TimekeepingData.IsOnShift = false;
				AppData.IsFutureSchedule = true;
				Assert.True(allowed(A.Perform));
				Assert.Equal(2, shown.Count);
				// Static time-keeping state is reset so later tests start with time keeping off.
				TimekeepingData.IsOnBreak = false;
				TimekeepingData.Settings = new List<Setting>();
			}
		}

		[Fact]
		public void OdometerIsCopiedToEveryEventAtTheSameTimeAndPlace()
		{
			using (new AppHost(false))
			{
				// Builds pickups that differ only in place and scheduled time.
				Func<double, double, string, ScheduleEvent> at = (lat, lon, time) => new ScheduleEvent { EventType = ScheduleEventType.PickUp, Latitude = lat, Longitude = lon, SchTime = time };
				var selected = at(39.8, -89.6, "8:00");
				var near = at(39.8001, -89.6001, "8:00");
				var later = at(39.8, -89.6, "8:30");
				var afterGap = at(39.8, -89.6, "8:00");
				// later comes first, before the selected event; near sits about 0.0001 degrees off
				// in each axis at the same time.
				AppData.ScheduleVM = new ScheduleViewModel { DriverSchedule = new RunInfo { Events = new List<ScheduleEvent> { later, selected, near, afterGap } } };
				AppData.ScheduleVM.SelectedEvent = selected;
				var shown = new List<string>();
				Action<string> enter = text => SharedEventDetailView.WrapOnOdometer((title, onOdometer) => onOdometer(AppData.ScheduleVM, text, (t, b) => shown.Add(t)), AppData.ScheduleVM);

				// A non-numeric entry shows "Invalid Odometer", and the empty and valid entries
				// add no further dialog.
				enter("12x");
				Assert.Equal(new[] { "Invalid Odometer" }, shown);
				enter("");
				enter("4321");
				// 4321 reaches the selected event and every other event at the same time and
				// place, including near, while later, at 8:30, keeps 0.
				Assert.Equal(new[] { 0, 4321, 4321, 4321 }, AppData.ScheduleVM.ScheduleCollection.Select(e => e.Odometer));
				Assert.Single(shown);
				// Two events at identical coordinates (0.0005, 0) and the same time still do not
				// count as the same place.
				Assert.False(SharedEventDetailView.IsSameTimePlace(at(0.0005, 0, "8:00"), at(0.0005, 0, "8:00")));
			}
		}

		[Fact]
		public void PollServerAppliesEventsStoredDuringTheSync()
		{
			using (var host = Run102())
			{
				// The timer service is unhooked so the only poll is the one started here.
				host.Device.Services.OfType<GoogleTimerService>().ToList().ForEach(s => s.UnHookTimer());
				Func<ActionType, int, Task<bool>> save = (type, id) => ActionMessageRespositorySQL.SaveActionMessage(new ActionEvent { Type = type, ServiceId = id, MessageDateTime = DateTime.UtcNow.Ticks });
				Assert.True(save(ActionType.Arrive, 2001).Result);
				var before = new List<List<ActionEvent>>();
				// PollServer replaces PrePollActions when it reads the stored actions, so a
				// changed reference shows the poll has taken its batch.
				TroubleshootData.PrePollActions = before;
				Task<ActionMessageResponse> poll;
				// Holding the server state's lock keeps the request from being answered while four
				// more actions are stored, so they land during the sync.
				Monitor.Enter(DispatchServer.State);
				try
				{
					poll = Task.Run(() => AppData.ScheduleVM.PollServer());
					Assert.True(SpinWait.SpinUntil(() => TroubleshootData.PrePollActions != before, 10000));
					foreach (var (type, id) in new[] { (ActionType.Perform, 2001), (ActionType.Arrive, 2003), (ActionType.CancelNoShow, 2005), (ActionType.DriverReOrder, 2004) })
						Assert.True(save(type, id).Result);
				}
				finally
				{
					Monitor.Exit(DispatchServer.State);
				}
				// The returned schedule already reflects the late actions: 2001 (performed) and
				// 2005 (no-show) are gone, 2004 is moved to the front, and 2003 carries its
				// arrival.
				var schedules = poll.Result.Schedules;
				Assert.Equal(new[] { 2004, 2002, 2003 }, schedules.Select(e => e.ServiceId));
				Assert.False(string.IsNullOrEmpty(schedules.Last().ArriveDateTime));
				// The four late actions stay stored for the next sync.
				Assert.Equal(4, ActionMessageRespositorySQL.GetAll().Result.SelectMany(m => m.ActionEventList).Count());
			}
		}

		[Fact]
		public void SignatureCaptionAndAgreementText()
		{
			using (new AppHost(false))
			{
				var vm = new ScheduleViewModel { DriverSchedule = new RunInfo { DriverSigMessage = "I drove.", Events = new List<ScheduleEvent>() } };
				vm.SelectedEvent = new ScheduleEvent { EventType = ScheduleEventType.PickUp, PassengerAgreement = "I ride." };
				// A pickup with a passenger agreement is captioned SIGN AGREEMENT, and the driver
				// signature uses PLEASE SIGN.
				Assert.Equal("SIGN AGREEMENT", SharedSignatureViews.SignatureCaptionText(ActionType.PassengerSignature, vm));
				Assert.Equal("PLEASE SIGN", SharedSignatureViews.SignatureCaptionText(ActionType.DriverSignature, vm));
				Assert.Equal("I ride.", SharedSignatureViews.Agreement(ActionType.PassengerSignature, vm));
				Assert.Equal("I drove.", SharedSignatureViews.Agreement(ActionType.DriverSignature, vm));

				// With no passenger agreement and an empty driver message, the passenger caption
				// falls back to PLEASE SIGN and both agreements to the same stock text.
				vm.SelectedEvent.PassengerAgreement = null;
				vm.DriverSchedule.DriverSigMessage = "";
				Assert.Equal("PLEASE SIGN", SharedSignatureViews.SignatureCaptionText(ActionType.PassengerSignature, vm));
				Assert.All(new[] { ActionType.PassengerSignature, ActionType.DriverSignature },
					t => Assert.Equal("No accessible agreement. Please sign to indicate your presence.", SharedSignatureViews.Agreement(t, vm)));
			}
		}
	}
}
