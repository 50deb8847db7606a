/*
 * Routes each home-screen button to its screen, and takes logout and refresh login through a
 * confirmation whose texts come from SharedSignatureViews, with a cancel that does nothing. A
 * confirmed logout hands SharedHomeView the odometer-then-signature path (LogoutOdometer) and the
 * direct way to the login screen (ToLoginScreen). The signature path ends in Logout, which works
 * through whichever screen BaseActivity reports as on display, since this one may be gone by then.
 */
using System;

using Android.App;
using Android.Widget;
using galbevan.mobile3.shared;

namespace galbevan.mobile3.android
{
    public partial class HomeActivity
    {
        #region Controls

        /// <summary>
        /// Each home button opens its screen; logout and refresh login ask to confirm first.
        /// </summary>
        public void ControlsHandler(object sender, EventArgs args)
        {
            // Errors from any handler are reported here, not thrown back into the button's click
            // event.
            try
            {
                if (sender == showSchedule_btn)
                {
                    StartActivity(typeof(ScheduleListActivity));
                }
                else if (sender == showMessages_btn)
                {
                    this.NavigateActivity<MessageLogActivity>("IsAllMessages", true, false);
                }
                else if (sender == showPhoneNumbers_btn)
                {
                    StartActivity(typeof(PhoneNumberActivity));
                }
                else if (sender == showPictures_btn)
                {
                    StartActivity(typeof(PictureActivity));
                }
                else if (sender == showTimekeeping_btn)
                {
                    StartActivity(typeof(TimekeepingActivity));
                }
                else if (sender == inspection_btn)
                {
                    goProAppMedicheck();
                }
                else if (sender == logout_btn)
                {
                    SharedSignatureViews.Logout(SharedSignatureViews.CallSite.Logout, (title, body, okay, cancel) =>
                    {
                        this.ShowMessage6(title, body, okay, () =>
                        {
                            // Which callback runs, LogoutOdometer or ToLoginScreen, is decided by
                            // SharedHomeView.Logout; its messages go through ShowMessage2.
                            SharedHomeView.Logout(LogoutOdometer, ScheduleVM, () => { }, ToLoginScreen, this.ShowMessage2);
                        }, cancel, () => { });
                    });
                }
                else if (sender == logout_login_btn)
                {
                    SharedSignatureViews.Logout(SharedSignatureViews.CallSite.RefreshLogin, (title, body, okay, cancel) =>
                    {
                        this.ShowMessage6(title, body, okay, () =>
                        {
                            // The refresh chain gets Logout itself, along with LoginVM, the
                            // instance that AppData.ClearAppData keeps on a log-back-in.
                            SharedLoginViews.LogOutLogIn(LoginActivity.PutKeychain(this),
                                                         Helpers.IsLoading(this),
                                                         (vm, isLoading) => this.DriverSchedule(vm, isLoading),
                                                         DoInspection,
                                                         Logout,
                                                         this.ShowMessage2,
                                                         LoginVM);
                        }, cancel, () => { });
                    });
                }
            }
            catch (Exception ex)
            {
                Insightful.Report(ex);
            }
        }

        /// <summary>
        /// Today's logout: the odometer, then the logout signature, whose save logs out.
        /// </summary>
        void LogoutOdometer()
        {
            // OnLogoutOdometer checks the typed odometer and only then goes on to the signature.
            this.EnterShiftOdometer(odometer =>
            {
                SharedHomeView.OnLogoutOdometer(odometer, this.ShowMessage2, () =>
                {
                    // Its own action, so the signature is not taken for the selected event's.
                    var logoutSignature = ScheduleViewModel.PopulateActionEventCoordinates(new ActionEvent { Type = ActionType.DriverSignature, MessageDateTime = DateTime.UtcNow.Ticks });
                    this.DisplaySignatureActivity(ActionType.DriverSignature, isSuccess =>
                    {
                        // Only a saved signature logs out, and as a full logout (false). A failed
                        // or dismissed signature leaves the driver logged in.
                        if (isSuccess)
                            Logout(false);
                    }, null, null, logoutSignature);
                });
            });
        }

        /// <summary>
        /// Syncs, logs off at the server and stops the services; a full logout then returns to the
        /// login screen. After the logout signature this screen has finished, so the loading
        /// indicator, messages and the way to the login screen go through the screen on display.
        /// </summary>
        void Logout(bool isLogBackIn)
        {
            // This is a function rather than a value, so each use finds the screen on display at
            // that moment. If the login screen has resumed by the time the completion runs, the
            // loading indicator, messages and navigation all use it.
            Func<Activity> shown = () => BaseActivity.Current ?? this;
            SharedSignatureViews.SignatureLogout(isLoading => Helpers.IsLoading(shown())(isLoading), isLogBackIn, LoginVM, () =>
            {
                // The services stop in both modes, before any change of screen.
                this.StopServices();
                if (!isLogBackIn)
                {
                    var that = shown();
                    that.StartActivity(typeof(LoginActivity));
                    // This finishes the screen on display, which may be a different screen from
                    // this one.
                    that.Finish();
                }
            }, (title, message) => shown().ShowMessage2(title, message), MyNotification.BackgroundNotification);
        }

        void ToLoginScreen()
        {
            // The flag is set before this screen starts the login screen and finishes.
            isLoggingOut = true;
            StartActivity(typeof(LoginActivity));
            Finish();
        }

        #endregion
    }
}
