/*
 * Logout helpers for the home screen: an odometer check before logout, and a logout that takes
 * either the today's path or a server logout for a future schedule.
 */
using System;
using System.Threading.Tasks;

namespace galbevan.mobile3.shared
{
	public static class SharedHomeView
	{
		/// <summary>
		/// onSuccess is reached only when the text parses as an Int32, and the parsed value is not
		/// passed on; empty input does nothing, while text such as "abc" or "3000000000" shows the
		/// overflow message.
		/// </summary>
		public static void OnLogoutOdometer(string inputString, Action<string, string> showMessage, Action onSuccess)
		{
			if (!string.IsNullOrEmpty(inputString))
			{
				int odometer;
				var isSuccessfulParse = Int32.TryParse(inputString, out odometer);
				if (isSuccessfulParse)
				{
					onSuccess();
				}
				else
				{
					showMessage("Invalid Number", AppContent.odometerOverflow);
				}
			}
		}

		
		public static async Task OnLogoutFromFuture(ScheduleViewModel VM,
		                                            Action beforeLogout,
		                                            Action afterLogout,
		                                            Action<string, string> showMessage)
		{
			beforeLogout();
			var logoffMessage = new LogoffMessage
			{
				DeviceId = AppData.DeviceId,
				SVClientId = AppData.LoginVM.DriverSchedule.SVClientId,
				RunId = AppData.LoginVM.DriverSchedule.RunId,
				EmployeeId = AppData.LoginVM.DriverSchedule.EmployeeId,
				LogoffTime = DateTime.UtcNow.Ticks,
				VehicleId = AppData.LoginVM.DriverSchedule.VehicleId,
				UserName = AppData.LoginVM.UserName,
				DeviceToken = AppData.DeviceToken
			};
			// The future flag is cleared only after a confirmed logout, so a failed attempt leaves
			// the device on the future schedule for a retry.
			var isLoggedOut = await AppData.LoginVM.Logout(logoffMessage, showMessage);
			if (isLoggedOut)
			{
				AppData.IsFutureSchedule = false;
				afterLogout();
			}
			else
			{
				showMessage("Error", "Please retry to sign out. The internet connection prevented us from signing you out.");
			}
		}

		public static void Logout(Action todays,
		                          ScheduleViewModel VM,
		                          Action beforeLogout,
		                          Action afterLogout,
		                          Action<string, string> showMessage)
		{
			// Both stored flags are cleared before either path, which makes IsLoginExpired report
			// the login as expired afterwards.
			AppData.SetStoredBool("IsLoggedIn", false);
			AppData.SetStoredBool("IsTodaysScheduleLoggedIn", false);
			if (!AppData.IsFutureSchedule)
			{
				todays();	
			}
			else
			{
				OnLogoutFromFuture(VM, beforeLogout, afterLogout, showMessage);	
			}
		}
	}
}
