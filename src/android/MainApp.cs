/*
 * Android application object that sets up app-wide services once per process start. OnCreate
 * starts App Center analytics and crash reporting, disposes and clears a schedule view model left
 * in the static AppData from an earlier instance, starts Reachability, and then subscribes to
 * uncaught Android exceptions. Any failure along that sequence is reported and swallowed. Dispose
 * removes the exception subscription.
 */
using System;

using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;

using Microsoft.AppCenter;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Analytics;

using galbevan.mobile3.shared;

using Environment = Android.OS.Environment;
using File = Java.IO.File;

namespace galbevan.mobile3.android
{
    [Application]
    public class MainApp : Application
    {
        private bool disposed;

        /// <summary>
        /// Xamarin.Android needs this handle constructor to create the managed wrapper for the Java
        /// application object.
        /// </summary>
        public MainApp(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
          : base(handle, transfer)
        {

        }

        public override void OnCreate()
        {
            try
            {
                base.OnCreate();

                AppCenter.Start("<APP_CENTER_SECRET>", typeof(Analytics), typeof(Crashes));

                // clean up the schedule view model left over from the last app instance
                if (AppData.ScheduleVM != null)
                {
                    AppData.ScheduleVM.Dispose();
                    // Clearing the static keeps later code from reusing a disposed view model.
                    AppData.ScheduleVM = null;
                }

                Reachability.Start();

                // The subscription is made last, so it is skipped if any earlier step throws.
                Android.Runtime.AndroidEnvironment.UnhandledExceptionRaiser += AndroidEnvironment_UnhandledExceptionRaiser;
            }
            catch (Exception ex)
            {
                Insightful.Report(ex);
            }
        }

        private void AndroidEnvironment_UnhandledExceptionRaiser(object sender, Android.Runtime.RaiseThrowableEventArgs e)
        {
            // report any uncaught exceptions, leaving them unhandled

            try
            {
                Insightful.Report(e.Exception);
            }
            catch { }                               // don't let any unchecked exception leak out of here
            finally
            {
                // The exception stays unhandled, so the runtime's normal crash behaviour still
                // follows the report.
                e.Handled = false;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Makes repeated Dispose calls no-ops.
            if (disposed)
                return;

            if (disposing)
            {
                Android.Runtime.AndroidEnvironment.UnhandledExceptionRaiser -= AndroidEnvironment_UnhandledExceptionRaiser;
            }

            disposed = true;

            base.Dispose(disposing);
        }
    }
}
