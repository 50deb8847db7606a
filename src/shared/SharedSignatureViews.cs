/*
 * Shared logic for the signature and sign-out screens, written against callbacks so each platform
 * view supplies its own spinner, dialogs and navigation. SignatureLogout builds a logoff report
 * from the driver schedule and the current position, then sends it through the login view model.
 * If the report succeeds, it tears down polling, the schedule view model and stored app data.
 * SaveAction allows a save only when the signature pad has content. Logout picks a confirmation
 * title based on timekeeping and schedule state.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

namespace galbevan.mobile3.shared
{
  public static class SharedSignatureViews
  {
    /// <summary>
    /// A device token is generated when none exists, so the logoff message always carries one, and
    /// coordinates fall back to 0,0 without a position. On success, the poll subscription, the
    /// notification handler, the schedule view model and app data are all cleared before
    /// afterLogoutSuccess runs and "BeforeLogIn" is posted.
    /// </summary>
    public static async Task SignatureLogout(Action<bool> isLoading, bool isLogBackIn, LoginViewModel VM, Action afterLogoutSuccess, Action<string, string> showMessage, Action<NotificationType, string> backgroundNotification)
    {
      VM.LoadingMessage = "Logging out...";
      isLoading(true);
      if (AppData.DeviceToken == null)
      {
        AppData.DeviceToken = Guid.NewGuid().ToString();
      }

      bool hasPosition = CoordinateUtility.CurrentPosition != null;
      var logoffMessage = new LogoffMessage
      {
        DeviceId = AppData.DeviceId,
        DeviceToken = AppData.DeviceToken,
        SVClientId = VM.DriverSchedule.SVClientId,
        RunId = VM.DriverSchedule.RunId,
        EmployeeId = VM.DriverSchedule.EmployeeId,
        Latitude = hasPosition ? (float)CoordinateUtility.CurrentPosition.Latitude : 0,
        Longitude = hasPosition ? (float)CoordinateUtility.CurrentPosition.Longitude : 0,
        LogoffTime = DateTime.UtcNow.Ticks,
        VehicleId = VM.DriverSchedule.VehicleId,
        UserName = VM.UserName
      };

      if (await VM.Logout(logoffMessage, showMessage))
      {
        MessageBus.Default.Clear("MessageBusPollServer");
        PollServerUtility.BackgroundNotification -= backgroundNotification;

        if (AppData.ScheduleVM != null)
        {
          AppData.ScheduleVM.Dispose();
          AppData.ScheduleVM = null;
        }

        AppData.ClearAppData(isLogBackIn);
        AppData.IsFutureSchedule = false;

        afterLogoutSuccess();
        isLoading(false);
        MessageBus.Default.Post("BeforeLogIn");
      }
      else
      {
        // A failed report leaves all app data in place so the driver can retry; a refresh login's
        // chain is cleared so that neither a retry nor a plain logout fires the one left behind.
        SharedLoginViews.ClearRefreshChain();
        showMessage("Error", "Please retry to sign out. The internet connection prevented us from reporting your work.");
        isLoading(false);
      }
    }

    /// <summary>
    /// The agreement caption is used only for a passenger signature whose selected event has
    /// agreement text. Driver signatures always get the plain caption, even when Agreement would
    /// return a driver message.
    /// </summary>
    public static string SignatureCaptionText(ActionType actionType, ScheduleViewModel VM)
    {
      const string linkagreement = "SIGN AGREEMENT";
      const string linkplain = "PLEASE SIGN";
      if (actionType == ActionType.PassengerSignature && !string.IsNullOrEmpty(VM.SelectedEvent.PassengerAgreement))
        return linkagreement;
      return linkplain;
    }

    /// <summary>
    /// Passenger signatures show the event's agreement and driver signatures show the schedule's
    /// driver message. The generic presence notice is used when the matching text is null or empty.
    /// </summary>
    public static string Agreement(ActionType actionType, ScheduleViewModel VM)
    {
      if (actionType == ActionType.PassengerSignature && !string.IsNullOrEmpty(VM.SelectedEvent.PassengerAgreement))
        return VM.SelectedEvent.PassengerAgreement;
      if (actionType == ActionType.DriverSignature && !string.IsNullOrEmpty(VM.DriverSchedule.DriverSigMessage))
        return VM.DriverSchedule.DriverSigMessage;
      return "No accessible agreement. Please sign to indicate your presence.";
    }

    /// <summary>
    /// When the pad has content, the view receives a save delegate that forwards its arguments to
    /// EventDetailSignaturePerform with showMessage wired in, and the view decides when to invoke
    /// it. A blank pad only shows an error.
    /// </summary>
    public static void SaveAction(ScheduleViewModel VM, Func<bool> isBlank, Action<Func<ActionType, string, string, string, ActionEvent, Task<bool>>> saveAction, Action<string, string> showMessage)
    {
      if(!isBlank())
      {
        saveAction(async (actionType, signature, agreement, objections, actionEvent) =>
        {
          return await VM.EventDetailSignaturePerform(actionType, signature, showMessage, agreement, objections, actionEvent);
        });
      }
      else
      {
        showMessage("Error", "Please sign your name. The signature is missing.");
        return;
      }
    }
    public enum CallSite { OSLogoutSoReLogin, RefreshLogin, Logout }
    /// <summary>
    /// Title and body are computed once up front. When timekeeping is on, the first matching check
    /// replaces the title but still offers the same Okay/Cancel choice. The checks, in order: a
    /// lone FinishShift event gives "Shift Not Finished"; a first event other than BeginShift, with
    /// a count other than two, gives "Schedule Not Finished"; then the on-shift and on-break flags.
    /// For example, three events starting with a pickup gives "Schedule Not Finished".
    /// </summary>
    public static void Logout(CallSite callSite, Action<string, string, string, string> confirmLogout)
    {
      var standardBody = new Func<string>(() =>
      {
        switch(callSite)
        {
          case CallSite.RefreshLogin:
            return "Are you sure? This requires a good internet connection and should only be done to resolve an issue.";
          case CallSite.Logout:
            return "Are you sure you want to log off?";
          default:
            return "never should be this value";
        }
      })();
      var standardTitle = new Func<string>(() =>
      {
        switch(callSite)
        {
          case CallSite.RefreshLogin:
            return "Refreshing Login";
          case CallSite.Logout:
            return "Ending Session";
          default:
            return "never should be this value";
        }
      })();
      var confirm = new Action(() => confirmLogout(standardTitle, standardBody, "Okay", "Cancel"));

      var firstEvent = AppData.ScheduleVM.ScheduleCollection.FirstOrDefault();
      if(TimekeepingData.IsTimekeeping())
      {
        if(firstEvent != null && firstEvent.EventType == ScheduleEventType.FinishShift && AppData.ScheduleVM.ScheduleCollection.Count == 1)
        {
          confirmLogout("Shift Not Finished", standardBody, "Okay", "Cancel");
          return;
        }
        if(firstEvent != null && firstEvent.EventType != ScheduleEventType.BeginShift && AppData.ScheduleVM.ScheduleCollection.Count != 2)
        {
          confirmLogout("Schedule Not Finished", standardBody, "Okay", "Cancel");
          return;
        }
        if(TimekeepingData.IsOnShift)
        {
          confirmLogout("On Shift", standardBody, "Okay", "Cancel");
          return;
        }
        if(TimekeepingData.IsOnBreak)
        {
          confirmLogout("On Break", standardBody, "Okay", "Cancel");
          return;
        }
        confirm();
        return;
      }
      else confirm();
    }
  }
}
