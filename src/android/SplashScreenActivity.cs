/*
 * Shows the launcher splash, initializes the shared database, waits one second, then opens
 * LoginActivity and finishes. NoHistory keeps the splash off the back stack.
 */
using System;
using Android.App;
using Android.OS;

namespace galbevan.mobile3.android
{
    [Activity(Theme = "@style/Theme.Splash", MainLauncher = true, NoHistory = true)]
    public class SplashScreenActivity : Activity
    {
        protected override void OnCreate(Bundle bundle)
        {
            try
            {
                base.OnCreate(bundle);
                SetContentView(Resource.Layout.SplashScreen);

                // The database is initialized synchronously here, so it is ready before
                // LoginActivity starts.
                shared.DbManager.Instance.Init();

                System.Threading.Thread.Sleep(1000);

                this.StartActivity(typeof(LoginActivity));
                Finish();
            }
            catch (Exception ex)
            {
                shared.Insightful.Report(ex);
            }
        }
    }
}
