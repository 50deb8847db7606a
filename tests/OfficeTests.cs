/*
 * Drives the messaging, phone-number, picture and time-keeping screens through a simulated device
 * against the in-process dispatch server, and checks what the server received. The last tests call
 * the shared logic directly, with lambdas standing in for dialogs, to pin down validation, picture
 * object ids, shift totals, the 5-second press guard and time formats. Time-keeping tests set
 * static TimekeepingData fields and reset them when done, because that state outlives a single
 * test.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using galbevan.mobile3.shared;
using galbevan.mobile3.shared.tests;
using Xunit;

namespace galbevan.mobile3.tests
{
	/// <summary>J11 messages, J12 phone numbers, J13 pictures, J14 time keeping, and the rules they rest on.</summary>
	public class OfficeTests
	{
		static galbevan.mobile3.server.ServerState Server => galbevan.mobile3.server.DispatchServer.State;

		/// <summary>
		/// Signs in to today's schedule and answers the endpoint chooser if it appears, so every UI
		/// test starts from the home screen.
		/// </summary>
		static void Home(AppHost host)
		{
			host.TodaysSchedule();
			if (host.Device.Screen().Contains("Choose Endpoint"))
				host.Device.Press("Prod");
			Assert.Contains("HomeActivity", host.Device.Screen());
		}

		/// <summary>
		/// Writes a 40-pixel-wide RGB PNG with a repeating byte pattern (40×30×3 = 3600 bytes at
		/// the default height); the height is part of the file name, so photos of two sizes can
		/// coexist.
		/// </summary>
		static string Png(string dir, int height = 30)
		{
			var pixels = Enumerable.Range(0, 40 * height * 3).Select(i => (byte)(i * 7)).ToArray();
			var file = Path.Combine(dir, "photo" + height + ".png");
			using (var stream = File.Create(file))
				new StbImageWriteSharp.ImageWriter().WritePng(pixels, 40, height, StbImageWriteSharp.ColorComponents.RedGreenBlue, stream);
			return file;
		}

		/// <summary>
		/// Polls up to 40 times at 0.25 s, about 10 seconds, and then checks once more so that a
		/// timeout fails the test.
		/// </summary>
		static void Until(AppHost host, Func<bool> done)
		{
			for (int i = 0; i < 40 && !done(); i++)
				host.Device.Wait(0.25);
			Assert.True(done());
		}

		[Fact]
		public void J11_ConversationShowsAndTypedAndCannedMessagesAreSent()
		{
			using (var host = new AppHost())
			{
				// A message from dispatch is posted for run 4101 before sign-in, so it is already
				// there when the conversation opens.
				Assert.True(SharedTestHelpers.TestService.PostSendMessage(new SendMessageMessage { SVClientId = 7, RunId = 4101, MessageText = "Call dispatch when free" }).Result.IsSuccess);
				Home(host);
				var d = host.Device;
				Assert.Contains("0: Call dispatch when free", d.Tap("showMessages_btn"));
				d.Tap("send_message");
				// Canned entry 2 is "Passenger not ready", as the queue checks below show.
				Assert.Contains("\"Message sent\"", d.Pick("cannedMessageList", 2));
				d.Press("Okay");
				d.Tap("send_message");
				Assert.Contains("\"Message sent\"", d.Pick("cannedMessageList", 2));
				d.Press("Okay");
				d.Tap("send_message");
				d.Type("txtMessage", "Running five minutes late");
				var screen = d.Tap("send");
				Assert.Contains("\"Message sent\"", screen);
				Assert.Contains("2: Passenger not ready", screen);
				Assert.Contains("3: Running five minutes late", screen);
				// The text box is emptied once its message is sent.
				Assert.Contains("[txtMessage] EditText \"\"", screen);
				// The three outgoing messages keep their order both in the local queue and at the
				// server.
				Assert.Equal(new[] { "Passenger not ready", "Passenger not ready", "Running five minutes late" }, AppData.ScheduleVM.MessageQueue.Where(m => m.WasOutgoingMessage).Select(m => m.Message));
				Assert.Equal(new[] { "Passenger not ready", "Passenger not ready", "Running five minutes late" }, Server.DriverMessages.Where(m => m.RunId == 4101).Select(m => m.MessageText));
			}
		}

		[Fact]
		public void J12_PhoneNumbersFromLoginAndTapDials()
		{
			using (var host = new AppHost())
			{
				Home(host);
				var screen = host.Device.Tap("showPhoneNumbers_btn");
				var numbers = Server.Clients[0].PhoneNumbers;
				for (int i = 0; i < numbers.Count; i++)
					Assert.Contains(i + ": " + numbers[i].Heading + " | " + numbers[i].Phone, screen);
				// Tapping an entry dials it through a VIEW intent with a tel: URI.
				Assert.Contains("intent: android.intent.action.VIEW tel:" + numbers[1].Phone, host.Device.Item("phoneList", 1));
			}
		}

		[Fact]
		public void J13_DriverPictureTakenShownAndUploaded()
		{
			using (var host = new AppHost())
			{
				Home(host);
				var d = host.Device;
				d.Tap("showPictures_btn");
				// Saving before a photo is taken is refused.
				Assert.Contains("\"Image has not been selected\"", d.Tap("savePicture"));
				d.Press("Okay");
				d.Tap("addDriverPicture");
				// The 40×30 photo is shown and uploaded at 1200×900, 30 times its size; the 40×20
				// photo later becomes 1200×600.
				Assert.Contains("[imageView1] ImageView <bitmap 1200x900>", d.Photo(Png(host.Data)));
				Assert.Contains("\"Image has been uploaded\"", d.Tap("savePicture"));
				var picture = Assert.Single(Server.Pictures);
				Assert.Equal(501, picture.ObjectId);
				var image = StbImageSharp.ImageResult.FromMemory(picture.Bytes);
				Assert.Equal(1200, image.Width);
				Assert.Equal(900, image.Height);

				// After a failed upload, the next photo is the one sent.
				d.Press("Okay");
				d.Tap("addDriverPicture");
				d.Photo(Png(host.Data));
				AppHost.StopServer();
				// With the server stopped, the upload fails and the user is told.
				Assert.Contains("\"There was an issue uploading the image\"", d.Tap("savePicture"));
				d.Press("Okay");
				// The server is restarted at the same URL so the app can reach it again.
				var again = galbevan.mobile3.server.DispatchServer.Start(AppHost.BaseUrl);
				try
				{
					d.Tap("addDriverPicture");
					Assert.Contains("[imageView1] ImageView <bitmap 1200x600>", d.Photo(Png(host.Data, 20)));
					Assert.Contains("\"Image has been uploaded\"", d.Tap("savePicture"));
					// Exactly one picture, 600 high, arrives: the photo taken after the failure is
					// sent, not the failed one.
					Assert.Equal(600, StbImageSharp.ImageResult.FromMemory(Assert.Single(Server.Pictures).Bytes).Height);
				}
				finally
				{
					// Stopped in finally so the restarted server never outlives the test.
					again.StopAsync().Wait();
				}
			}
		}

		[Fact]
		public void J14_ShiftAndBreakTickLogAndReachServer()
		{
			using (var host = new AppHost())
			{
				// An earlier shift today, at the server.
				var log = Server.Clients[0].Employees.First(e => e.EmployeeId == 501).Log;
				// Two events 20 and 10 seconds old make an earlier, finished shift today, which
				// the log must show before the new one.
				log.Add(new galbevan.mobile3.server.ActionEvent { Type = galbevan.mobile3.server.ActionType.BeginShift, MessageDateTime = DateTime.UtcNow.AddSeconds(-20).Ticks });
				log.Add(new galbevan.mobile3.server.ActionEvent { Type = galbevan.mobile3.server.ActionType.FinishShift, MessageDateTime = DateTime.UtcNow.AddSeconds(-10).Ticks });
				Home(host);
				var d = host.Device;
				d.Tap("showTimekeeping_btn");
				// Clears the last-click time before each tap to get past the 5-second guard on
				// repeated presses.
				Func<string, string> press = id => { TimekeepingData.TimeOfLastClick = DateTime.MinValue; return d.Tap(id); };
				Assert.Contains("Enter odometer reading", press("toggle_shift_btn"));
				d.Input("1000");
				Assert.Matches("0: Began shift at .*\n  1: Finished shift at .*\n  2: Began shift at", d.Press("Save"));
				// Backdating the shift start by an hour makes the next tick show a running time of
				// 1:00:0x on the button.
				TimekeepingData.ShiftBeganTime = DateTime.UtcNow.AddHours(-1);
				Assert.Contains("[toggle_shift_btn] Button \"Finish Shift of 1:00:0", d.Wait(1.2));
				Assert.Contains("0: Started break at", press("toggle_break_btn"));
				Assert.Contains("0: Ended break at", press("toggle_break_btn"));
				press("toggle_shift_btn");
				d.Input("1010");
				// Finishing the shift asks for validation; the typed objection goes with the
				// agreement to the signature screen.
				Assert.Contains("Validate Shift", d.Press("Save"));
				d.Input("Lunch was short");
				Assert.Contains("SignatureActivity", d.Press("Agree"));
				d.Sign();
				Assert.Contains("ScheduleListActivity", d.Menu("save"));
				Assert.False(TimekeepingData.IsOnShift);
				TimekeepingData.TimeOfLastClick = DateTime.MinValue;

				// Timer ticks drive the upload of queued events to the server.
				for (int i = 0; i < 50; i++)
					SharedTimerLogic.OnTick(this);
				// 6 = the 2 earlier events plus the 4 from this test; the ordered skip drops the
				// earlier two.
				Until(host, () => log.Count == 6);
				Assert.Equal(new[] { "BeginShift", "StartBreak", "EndBreak", "FinishShift" }, log.OrderBy(a => a.MessageDateTime).Skip(2).Select(a => a.Type.ToString()));
			}
		}

		[Fact]
		public void Send_RejectsBlankTextWithoutPosting()
		{
			using (var host = new AppHost(false))
			{
				var vm = new ScheduleViewModel { DriverSchedule = new RunInfo { SVClientId = 7, RunId = 4101 } };
				AppData.LoginVM = new LoginViewModel { DriverSchedule = new RunInfo() };
				var shown = new List<string>();
				var cleared = false;
				// Whitespace-only text is rejected: the clear callback does not run and nothing is
				// queued or posted.
				SharedMessageViews.Send("  \n", vm, false, () => cleared = true, (t, m) => shown.Add(t + ": " + m)).Wait();
				AppData.LoginVM = null;
				Assert.Equal(new[] { "Validation: Message cannot be empty" }, shown);
				Assert.False(cleared);
				Assert.Empty(vm.MessageQueue);
				Assert.Empty(Server.DriverMessages);
			}
		}

		[Fact]
		public void Upload_ObjectIdIsEmployeeForDriverAndVehicleOtherwise()
		{
			using (var host = new AppHost(false))
			{
				var vm = new ScheduleViewModel { DriverSchedule = new RunInfo { SVClientId = 7, EmployeeId = 501, VehicleId = 314 } };
				var image = Convert.ToBase64String(File.ReadAllBytes(Png(host.Data)));
				var shown = new List<string>();
				foreach (var type in new[] { PictureType.Driver, PictureType.Vehicle })
					SharedPictureView.Upload(image, type, vm, (t, m) => shown.Add(m), () => { }).Wait();
				Assert.Equal(new[] { "Image has been uploaded", "Image has been uploaded" }, shown);
				// A driver picture is filed under employee 501 and a vehicle picture under vehicle
				// 314.
				Assert.Equal(new[] { "Driver 501", "Vehicle 314" }, Server.Pictures.Select(p => p.PictureType + " " + p.ObjectId));
			}
		}

		[Fact]
		public void AgreeToShiftRecord_TotalsShiftAndBreakThenSignsWithObjections()
		{
			using (var host = new AppHost(false))
			{
				var now = DateTime.UtcNow;
				TimekeepingData.TimeKeepingVM = new TimekeepingViewModel();
				// Entries are out of order; the FinishShift 20 hours back comes before the
				// BeginShift 8 hours back, so the totals cover only the current shift: 8 hours
				// less the 30-minute break gives 07:30.
				TimekeepingData.TimeKeepingVM.ActionEventLog = new ObservableCollection<ActionEvent>
				{
					new ActionEvent { Type = ActionType.EndBreak, MessageDateTime = now.AddHours(-3.5).Ticks },
					new ActionEvent { Type = ActionType.StartBreak, MessageDateTime = now.AddHours(-4).Ticks },
					new ActionEvent { Type = ActionType.BeginShift, MessageDateTime = now.AddHours(-8).Ticks },
					new ActionEvent { Type = ActionType.FinishShift, MessageDateTime = now.AddHours(-20).Ticks },
				};
				string shown = null, signed = null;
				bool? saved = null;
				// The dialog callback agrees at once with the objection "short lunch"; the
				// signature callback records its inputs and reports a successful save.
				SharedEventDetailView.AgreeToShiftRecord(ActionType.FinishShift, ok => saved = ok,
					(title, message, button, agree) => { shown = title + ": " + message; agree("short lunch"); },
					(type, uponSave, agreement, objections, action) => { signed = type + "|" + agreement + "|" + objections; uponSave(true); },
					new ActionEvent { Type = ActionType.FinishShift });
				TimekeepingData.TimeKeepingVM = null;
				Assert.Equal("Validate Shift: Shift total: 07:30\nBreak total: 00:30", shown);
				Assert.Equal("FinishShift|Shift total: 07:30\nBreak total: 00:30|short lunch", signed);
				Assert.True(saved);
			}
		}

		[Fact]
		public void ToggleShift_OdometerThatIsNotANumberSavesNothing()
		{
			using (var host = new AppHost())
			{
				Home(host);
				var shown = new List<string>();
				Action<string> press = odometer =>
				{
					TimekeepingData.TimeOfLastClick = DateTime.MinValue;
					// Runs on the UI thread; the odometer prompt is answered at once with the
					// given text.
					host.Device.CurrentActivity.RunOnUiThread(() => TimekeepingData.TimeKeepingVM.ToggleShift(null, enter => enter(odometer), (t, m, b, a) => shown.Add(t + ": " + m)));
					host.Device.Wait(0.2);
				};
				press("12a4");
				// A non-numeric reading shows a retry message and starts no shift.
				Assert.Equal(new[] { "Please Retry: The odometer value was invalid." }, shown);
				press("4321");
				Until(host, () => TimekeepingData.IsOnShift);
				TimekeepingData.TimeOfLastClick = DateTime.MinValue;
				// The valid reading creates one log entry carrying odometer 4321, and no further
				// message is shown.
				Assert.Equal(4321, Assert.Single(TimekeepingData.TimeKeepingVM.ActionEventLog).Odometer);
				Assert.Single(shown);
			}
		}

		[Fact]
		public void ToggleBreak_SecondPressWithinFiveSecondsIsRefusedAndRestartsTheWait()
		{
			var before = DateTime.UtcNow;
			// The last press was 4.9 seconds ago, inside the 5-second window.
			TimekeepingData.TimeOfLastClick = before.AddSeconds(-4.9);
			var shown = new List<string>();
			new TimekeepingViewModel().ToggleBreak(null, (t, m, b, a) => shown.Add(t + ": " + m)).Wait();
			var stamped = TimekeepingData.TimeOfLastClick;
			TimekeepingData.TimeOfLastClick = DateTime.MinValue;
			Assert.Equal(new[] { "Multiple Button Presses: Please wait more than 5 seconds." }, shown);
			// The refused press still stamps a new click time, so the wait starts over.
			Assert.True(stamped >= before);
		}

		[Fact]
		public void AppContent_TimeFormats()
		{
			var culture = CultureInfo.CurrentCulture;
			// A fixed culture keeps the AM/PM and separator formats stable on any machine.
			CultureInfo.CurrentCulture = new CultureInfo("en-US");
			try
			{
				// Hours are shown only from one hour up: 1:05:30, but 59:00 and 0:42.
				Assert.Equal("Finish Shift of 1:05:30", AppContent.FinishShift(new TimeSpan(1, 5, 30)));
				Assert.Equal("Finish Shift of 59:00", AppContent.FinishShift(TimeSpan.FromMinutes(59)));
				Assert.Equal("End Break of 0:42", AppContent.EndBreak(TimeSpan.FromSeconds(42)));
				Assert.Equal("Begin Shift at 2:05 PM", AppContent.BeginShift(new DateTime(2024, 5, 1, 14, 5, 9)));
				Assert.Equal("Start Break at 9:30 AM", AppContent.StartBreak(new DateTime(2024, 5, 1, 9, 30, 0)));
				// The event stores UTC ticks, and the text shows the local time with seconds, so
				// the local value is converted on the way in and back on the way out.
				var local = new DateTime(2024, 5, 1, 14, 5, 9, DateTimeKind.Local);
				Assert.Equal("Finished shift at 2:05:09 PM", AppContent.ActionEventString(new ActionEvent { Type = ActionType.FinishShift, MessageDateTime = local.ToUniversalTime().Ticks }));
			}
			finally
			{
				// The caller's culture is restored even if an assertion fails.
				CultureInfo.CurrentCulture = culture;
			}
		}
	}
}
