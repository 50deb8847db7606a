/*
 * Routes Android options-menu selections to navigation and error screens, and builds the callbacks
 * that show and hide the loading HUD and the error indicator. OnOptionsItemSelected passes every
 * item to three handlers, and each one ignores any item id it does not own. MakeIndicateError
 * gives SharedViews.IndicateError two callbacks: one paints the action bar in the danger colour
 * and shows the menu item, the other restores the theme colour and hides it. IsShowing,
 * IsNotShowing and IsLoading wrap AndHUD.Shared calls and skip a dismiss when the activity is
 * finishing or the current dialog is already hidden, tracking that case instead.
 */
using AndroidHUD;
using galbevan.mobile3.shared;
using System;
using System.Collections.Generic;
using Android.Views;

namespace galbevan.mobile3.android
{
    public static partial class Helpers
    {

        /// <summary>
        /// Each handler checks the item id itself, so calling all three is harmless; the
        /// schedule-difference check also runs only when a view model is passed.
        /// </summary>
        public static void OnOptionsItemSelected(Android.App.Activity that, IMenuItem item, ScheduleViewModel VM = null)
        {
            GoHome(that, item);
            ShowIndicationMessages(that, item);
            GoScheduleDifference(that, item, VM);
        }

        public static void GoScheduleDifference(Android.App.Activity that, IMenuItem item, ScheduleViewModel VM)
        {
            if (VM != null && item.ItemId == Resource.Id.scheduleDiffMenu)
            {
                // A null or invalid difference only shows a message and stays on the current
                // screen. A valid one opens ScheduleDifferencesActivity and finishes this
                // activity, so it drops off the back stack.
                if (VM.ScheduleDifference == null || !VM.ScheduleDifference.IsValid())
                {
                    that.ShowMessage2("No Data", "There are no schedule changes");
                }
                else
                {
                    //show it
                    that.StartActivity(typeof(ScheduleDifferencesActivity));
                    that.Finish();
                }
            }
        }


        /// <summary>
        /// The error indicator item opens the troubleshooting screen and shows the poll or database
        /// error there, handed over through the activity bridge.
        /// </summary>
        public static void ShowIndicationMessages(Android.App.Activity that, IMenuItem item)
        {
            if (item.ItemId == Resource.Id.action_info || item.ItemId == Resource.Id.menu_indicate_disconnect
                || item.ItemId == Resource.Id.actionIndicateError || item.ItemId == Resource.Id.menu_item_error)
            {
                // IsDbError decides which stored message becomes the dialog body.
                var body = TroubleshootData.IsDbError ? TroubleshootData.DbErrorMessage : TroubleshootData.PollErrorMessage;
                // The first callback opens the troubleshooting screen. The second shows nothing
                // yet: it assigns ActivityBridge.FinishedLoading an action that casts the screen
                // it receives to an Activity and shows the message there. Plain assignment
                // replaces any action stored earlier.
                SharedViews.ShowIndicationMessage(() => that.StartActivity(typeof(TroubleshootActivity)),
                    (title, message) => ActivityBridge.FinishedLoading = screen => ((Android.App.Activity)screen).ShowMessage2(title, message), "Error", body);
            }
        }

        public static void GoHome(Android.App.Activity that, IMenuItem item)
        {
            if (item.ItemId == Resource.Id.homemenu)
            {
                that.StartActivity(typeof(HomeActivity));
                that.Finish();
            }
        }


        /// <summary>
        /// Callers can always invoke the result without a null check; a missing action becomes one
        /// that only tracks an "IndicateBogus" event.
        /// </summary>
        public static Action<Android.App.Activity> MakeIndicateBogus(this Action<Android.App.Activity> indicateError)
        {
            if (indicateError == null)
            {
                return (that) => Insightful.Track("IndicateBogus");
            }
            else
            {
                return indicateError;
            }
        }

        public static Action<Android.App.Activity> MakeIndicateError(this IMenuItem menuItem)
        {
            return (that) =>
            {
                Action<Android.Graphics.Color> colorIt = (Android.Graphics.Color color) =>
                {
                    Android.Graphics.Drawables.ColorDrawable colorDrawable = new Android.Graphics.Drawables.ColorDrawable(color);

                    // Action bar and menu changes are posted with RunOnUiThread, so these
                    // callbacks can be invoked from any thread.
                    that.RunOnUiThread(() => that.ActionBar.SetBackgroundDrawable(colorDrawable));
                };

                Action<bool> showIt = isVisible =>
                {
                    that.RunOnUiThread(() => menuItem.SetVisible(isVisible));
                };

                SharedViews.IndicateError(() =>
                {
                    colorIt(Android.Graphics.Color.ParseColor(Style.Color.Danger._a700));
                    showIt(true);
                }, () =>
                {
                    //set back to original
                    colorIt(that.Resources.GetColor(Resource.Color.androidTheme));
                    showIt(false);
                });
            };
        }

        public static Action IsShowing(BaseViewModel VM, Android.App.Activity that)
        {
            return () =>
            {
                AndHUD.Shared.Show(that, VM.LoadingMessage, 3, AndroidHUD.MaskType.Black);

            };
        }

        public static Action IsNotShowing(Android.App.Activity that)
        {
            return () =>
            {
                // Dismiss is skipped in two cases: the activity is finishing, or a dialog exists
                // but is not showing. Each case is only tracked.
                if (that.IsFinishing)
                {
                    Insightful.Track("HelpersIsNotShowingFinishing");
                }
                else if (AndHUD.Shared != null && AndHUD.Shared.CurrentDialog != null && AndHUD.Shared.CurrentDialog.IsShowing == false)
                {
                    Insightful.Track("HelpersIsNotIsShowing");
                }
                else 
                {
                    AndHUD.Shared.Dismiss(that);
                }
            };
        }

        public static void IfIsLoading(BaseViewModel VM, Android.App.Activity that)
        {
            // The view model's IfIsLoading receives both actions, the show action and the dismiss
            // action.
            VM.IfIsLoading(Helpers.IsShowing(VM, that), Helpers.IsNotShowing(that));
        }

        public static Action<bool> IsLoading(Android.App.Activity that)
        {

            try
            {
                return (isLoading) =>
                {
                    // True shows the HUD with fixed "Loading..." text; false follows the same
                    // dismissal rules as IsNotShowing.
                    if (isLoading)
                    {
                        AndHUD.Shared.Show(that, "Loading...", 3, AndroidHUD.MaskType.Black);
                    }
                    else
                    {
                        if (that.IsFinishing)
                        {
                            Insightful.Track("HelpersIsFinishingIsLoading");
                        }
                        else if (AndHUD.Shared != null && AndHUD.Shared.CurrentDialog != null && AndHUD.Shared.CurrentDialog.IsShowing == false)
                        {
                            Insightful.Track("HelpersNotIsShowingIsLoading");
                        }
                        else
                        {
                            AndHUD.Shared.Dismiss(that);
                        }
                    }
                };
            }
            catch(Exception ex)
            {
                Insightful.Report(ex, new Dictionary<string, string> { { "where", "IsLoading" } });
            }
            // Reached only when the catch block ran; the returned action reports an exception
            // carrying the flag and never touches the HUD.
            return (isLoading) => Insightful.Report(new Exception("implausible but just in case"), new Dictionary<string, string> { { "isLoading", isLoading.ToString() } });
        }
    }
}
