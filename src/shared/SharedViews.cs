/*
 * Notification dialogs shared by the platform views, each run on the UI thread. When the app is
 * backgrounded, neither the alert nor the dialog is shown. Otherwise the alert sound plays first,
 * and the dialog variant depends on whether the view has already navigated to the relevant screen.
 * The file also holds small branching helpers for error and loading states.
 */
using System;

namespace galbevan.mobile3.shared
{
  public static class SharedViews
  {
    public static void NotificationMessage(Action<Action> runOnUIThread, Func<bool> isBackgrounded, Action playAlert, Action gotoMessageLog, ScheduleViewModel vm, Action<string, string, string, Action> showMessage4, Action<string, string, string, Action, string, Action> showMessage6, bool isAlreadyNavigated)
    {
      runOnUIThread(() =>
      {
        if (!isBackgrounded())
        {
          playAlert();
          if (isAlreadyNavigated)
          {
            showMessage4(
              "Notification:",
              vm.NotificationMessage,
              "Continue",
              () => { });
          }
          else
          {
            showMessage6(
              "Notification:", vm.NotificationMessage, "Message Log", () => { gotoMessageLog(); }, "Continue", () => { });
          }
        }
      });
    }

    /// <summary>
    /// Already navigated gives a plain notice. Redirect-to-schedule offers only a jump to the
    /// schedule list. Otherwise the user can open the difference screen or continue.
    /// isAlreadyNavigated is tested first, so it wins when both flags are set.
    /// </summary>
    public static void ScheduleDifference(Action<Action> runOnUiThread, Func<bool> isBackgrounded, Action playAlert, Action gotoScheduleDifference, Action gotoScheduleListView, Action<string, string> showMessage2, Action<string, string, string, Action> showMessage4, Action<string, string, string, Action, string, Action> showMessage6, bool isAlreadyNavigated, bool isRedirectToSchedule)
    {
      runOnUiThread(() =>
      {
        if (!isBackgrounded())
        {
          playAlert();
          if (isAlreadyNavigated)
          {
            showMessage2("Notification:", "The schedule has been updated");
          }
          else if (isRedirectToSchedule)
          {
            showMessage4("Notification:", "The schedule has been updated", "View Changes", () => { gotoScheduleListView(); });
          }
          else
          {
            showMessage6(
              "Notification:",
              "The schedule has been updated",
              "View Changes", () => { gotoScheduleDifference(); }, "Continue", () => { });
          }
        }
      });
    }

    /// <summary>
    /// Shows the message, then opens the view that explains it.
    /// </summary>
    public static void ShowIndicationMessage(Action showView, Action<string, string> showMessage, string title, string body)
    {
      showMessage(title, body);
      showView();
    }

    /// <summary>
    /// Either the poll-error or the database-error flag selects the bad branch; exactly one
    /// callback runs.
    /// </summary>
    public static void IndicateError(Action onBad, Action onGood)
    {
      if(TroubleshootData.IsPollError || TroubleshootData.IsDbError)
      {
        onBad();
        return;
      }
      onGood();
    }

    /// <summary>
    /// Extension that lets a view branch on IsLoading; exactly one of the two callbacks runs.
    /// </summary>
    public static void IfIsLoading(this BaseViewModel VM, Action isLoading, Action isNotLoading)
    {
      if(VM.IsLoading)
      {
        isLoading();
        return;
      }
      isNotLoading();
    }
  }
}
