/*
 * Sends driver messages to the server and, on success, records them in the schedule's message
 * queue.
 */
using System.Threading.Tasks;
using System;

namespace galbevan.mobile3.shared
{
	public static class SharedMessageViews
	{
		/// <summary>
		/// Sends through the current schedule with no-op callbacks, so validation and result
		/// messages are dropped silently.
		/// </summary>
		public static async Task SystemSend(string msg) {
			await Send(msg, AppData.ScheduleVM, false, () => {}, (one, two)=>{});
		}

		public static async Task Send(string msg,
		                              ScheduleViewModel VM,
		                              bool IsDetailMessage,
		                              Action clearMessageBox,
		                              Action<string, string> showMessage)
		{
			var message = new DriverMessage
			{
				SVClientId = VM.DriverSchedule.SVClientId,
				TimeStamp = DateTime.UtcNow.Ticks,
				MessageText = msg,
				RunId = VM.DriverSchedule.RunId,
				UserName = AppData.LoginVM.UserName,
				VehicleId = AppData.LoginVM.DriverSchedule.VehicleId
			};

			// Whitespace-only text is rejected before any server call.
			if (String.IsNullOrWhiteSpace(msg))
			{
				showMessage("Validation", "Message cannot be empty");
				return;
			}
			// Only detail messages carry the selected event's ServiceId.
			if (IsDetailMessage)
			{
				message.ServiceId = VM.SelectedEvent.ServiceId;
			}
			var isSuccess = await VM.PostDriverMessage(message);
			if (isSuccess)
			{
				// The queued copy uses local time, while the sent message carries UTC ticks.
				VM.MessageQueue.Add(new DispatchMessage
				{
					WasOutgoingMessage = true,
					Message = msg,
					ReceiveTime = DateTime.Now
				});
				clearMessageBox();
				showMessage("Saved!", "Message sent");
			}
			else
			{
				showMessage("Error", "There was an issue saving the message");
			}
		}
	}
}
