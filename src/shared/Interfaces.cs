using System;
using System.Collections.Generic;
using System.Threading;

namespace galbevan.mobile3.shared
{
    /// <summary>
    /// Runs an action on the platform's main thread.
    /// </summary>
    public interface IPlatform
    {
        void Invoke(Action action);
    }

    /// <summary>
    /// A timing handle returned by Insightful.TrackTime.
    /// </summary>
    public interface ITrackHandle
    {
        void Start();
        void Stop();
        IDictionary<string, string> Data { get; }
    }

    /// <summary>
    /// The time keeping screen as TimekeepingViewModel's handlers drive it.
    /// </summary>
    public interface ITimeKeepingView
    {
        TimekeepingViewModel VM { get; }
        ScheduleViewModel ScheduleVM { get; }
        /// <summary>
        /// The per-second clock timer and its callback, owned by the view model's clock methods.
        /// </summary>
        Timer Timer { get; set; }
        TimerCallback TimerDelegate { get; set; }

        void UpdateView();
        void UpdateDataSource();
        void UpdateClocks();
        void ShowIfPollError();
        void NotificationMessageView(ScheduleViewModel vm);
        void ScheduleDifferenceView(ScheduleViewModel vm);
        bool IsBeginShiftButton(object sender, EventArgs args);
        bool IsStartBreakButton(object sender, EventArgs args);
        void ShowViewMessage(string title, string message);
        void ShowViewMessage4(string title, string message, string buttonText, Action button);
        /// <summary>
        /// Asks for the odometer and hands the typed text to the callback.
        /// </summary>
        void ViewEnterShiftOdometer(Action<string> enterShiftOdometer);
        /// <summary>
        /// Shows the shift totals, then the signature, which saves the finish-shift action and
        /// reports the result to the callback.
        /// </summary>
        void AgreeToShift(ActionType type, Action<bool> uponSaveAction, ActionEvent action);
    }
}
