/*
 * Extension methods on Android activities that wire up screens by reflection, show alert dialogs,
 * move between activities and hand work to other apps. CreateControls fills view properties from
 * the layout by property name, then RegisterEvents attaches the activity's ControlsHandler and
 * ViewEventHandler to those controls and to view-model change events, and UnRegisterEvents
 * detaches the same set; in a screen that uses CreateControls it has to run first. Data for the
 * next screen travels through the single static ActivityBridge.FinishedLoading slot:
 * NavigateActivity and DisplaySignatureActivity fill it before StartActivity, and the new activity
 * drains it once through CreateBridge. DriverSchedule starts MonitorRunService and location
 * updates after login, and StopServices stops them. The phone, SMS and email helpers check the
 * number or address before launching a system intent, and the map helpers open or copy the
 * selected event's address.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Gms.Common;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using galbevan.mobile3.shared;
using Newtonsoft.Json.Serialization;
using Java.Util;
using Microsoft.AppCenter.Crashes;
using galbevan.mobile3.android.Location;

namespace galbevan.mobile3.android
{
    /// <summary>
    /// Keeps no state of its own; the shared state it uses lives in ActivityBridge and the service
    /// classes.
    /// </summary>
    public static class BaseActivityExtensions
    {
        /// <summary>
        /// Builds two callbacks and hands them to SharedLoginViews.DriverSchedule, which decides
        /// when they run. isLoading is only ever called with false, from the success callback.
        /// </summary>
        public static void DriverSchedule(this Activity that, LoginViewModel vm, Action<bool> isLoading)
        {

            var uponLoginScheduleFetched = new Action(() =>
            {
                // Each run of this callback adds another subscription, since += does not check
                // whether the handler is already attached.
                PollServerUtility.BackgroundNotification += MyNotification.BackgroundNotification;
            });

            //Load next page
            var uponLoginSuccess = new Action(() =>
            {
                // Start order: the monitor service, then location updates, then clear the loading
                // state, then open HomeActivity and finish this screen so Back does not return to
                // it. StopServices stops both services again.
                that.StartService(new Intent(that, typeof(MonitorRunService)));
                AppLocations.ServiceStart(Application.Context);
                isLoading(false);
                that.StartActivity(typeof(HomeActivity));
                that.Finish();
            });

            SharedLoginViews.DriverSchedule(vm, uponLoginScheduleFetched, uponLoginSuccess);

            // Set as soon as the shared call returns, whether or not the callbacks have run by
            // then.
            vm.IsAlreadyLoggedIn = true;
        }

        public static void EnterShiftOdometer(this Activity that, Action<string> enterShiftOdometer)
        {
            // ClassNumber gives a digits-only keyboard, so signs and decimal points cannot be
            // typed.
            var odometerInput = new EditText(that) { InputType = Android.Text.InputTypes.ClassNumber };

            that.ShowMessage("Enter odometer reading", "Save", new Action(() =>
            {
                // The field is read when Save is tapped, not when the dialog opens. The text is
                // passed on unparsed and is empty if nothing was typed. Cancel calls nothing.
                enterShiftOdometer(odometerInput.Text);
            }),
            odometerInput);
        }

        public static void DisplaySignatureActivity(this Activity that, ActionType actionType, Action<bool> uponSaveActionSuccess, string agreement, string objections, ActionEvent actionEvent)
        { 
            // The setup runs later, when SignatureActivity calls CreateBridge, so it has to be
            // stored before StartActivity. The cast throws if a different activity drains the
            // bridge first.
            ActivityBridge.FinishedLoading = new Action<object>(activity =>
            {
                var signatureActivity = (SignatureActivity)activity;
                signatureActivity.ActionType = actionType;
                signatureActivity.UponSaveActionSuccess = uponSaveActionSuccess;
                signatureActivity.Agreement = agreement;
                signatureActivity.Objections = objections;
                signatureActivity.ActionEvent = actionEvent;
            });

            that.StartActivity(new Intent(that, typeof(SignatureActivity)));
            // Finishing the caller means the signature screen has nothing to go back to.
            that.Finish();
        }
        /// <summary>
        /// obj is never used, so this works from any object. It cancels every notification of this
        /// app, stops location updates and clears the poll bus channel. MonitorRunService is
        /// stopped only when isOnTaskRemoved is false; otherwise it is left alone here.
        /// </summary>
        public static void StopServices<T>(this T obj, bool isOnTaskRemoved = false)
        {
            NotificationManager notificationManager = (NotificationManager)Application.Context.GetSystemService(Context.NotificationService);
            notificationManager.CancelAll();
            AppLocations.ServiceStop(Application.Context);
            MessageBus.Default.Clear("MessageBusPollServer");
            if (!isOnTaskRemoved) { Application.Context.StopService(new Intent(Application.Context, typeof(MonitorRunService))); }
        }
        /// <summary>
        /// The activity's properties must already hold their controls and view models, because the
        /// values read here are dereferenced without null checks. Properties are taken from T, the
        /// static type at the call site, public and non-public instance ones.
        /// </summary>
        public static void RegisterEvents<T>(this T obj) where T : Activity, IHandlers
        {
            IHandlers handlers = obj;
            // Each property is tested for three independent roles: a Ctrl control, a RegisterEvent
            // attribute and a view model. A single property can therefore be hooked in more than
            // one way.
            foreach (PropertyInfo propInfo in typeof(T).GetProperties(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance))
            {
                //Hook up ui controls - example: Ctrl.HookUIControl(btnSubmit, this);
                var type = propInfo.PropertyType;
                // The match is on the type's short name in Ctrl.ControlList, so a subclass with
                // its own name is not matched.
                if (Ctrl.ControlList.Contains(type.Name))
                {
                    Ctrl.HookUIControl(propInfo.GetValue(obj), obj);
                }

                //Hooking up 3rd party ui controll actions
                if (Attribute.GetCustomAttribute(propInfo, typeof(RegisterEvent)) is RegisterEvent attribute)
                {
                    // Each listed name is looked up on the runtime type of the property value. A
                    // name with no public event there is skipped.
                    foreach (var evtName in attribute.EventNames)
                    {
                        var prop = propInfo.GetValue(obj);
                        var evtInfo = prop.GetType().GetEvent(evtName);
                        if (evtInfo != null)
                        {
                            var eventType = evtInfo.EventHandlerType;
                            // ControlsHandler is found on T by name alone. A missing method skips
                            // the event, several overloads make GetMethod throw
                            // AmbiguousMatchException, and a signature that does not fit the
                            // event's handler type makes CreateDelegate throw.
                            var handler = typeof(T).GetMethod("ControlsHandler", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                            if (handler != null)
                            {
                                var addHandler = evtInfo.GetAddMethod();
                                // The delegate is bound to this activity. UnRegisterEvents builds
                                // a new one from the same target and method, which compares equal,
                                // so its removal finds this one.
                                var delHandler = Delegate.CreateDelegate(eventType, obj, handler);
                                var parms = new[] { delHandler };
                                // Invoking the add accessor is the reflection form of prop.Event
                                // += handler.
                                addHandler.Invoke(prop, parms);
                            }
                        }
                    }
                }

                //Hooking up Model events
                var hasModelPropertyChanges = propInfo.PropertyType.GetInterface("INotifyPropertyChanged");
                // Any property whose type implements INotifyPropertyChanged is treated as a view
                // model, and its PropertyChanged events go to the activity's ViewEventHandler.
                if (hasModelPropertyChanges != null)
                {
                    var eventfullObj = (INotifyPropertyChanged)propInfo.GetValue(obj);
                    // The same ViewEventHandler also receives the collection events below, so it
                    // gets both kinds of event arguments.
                    eventfullObj.PropertyChanged += handlers.ViewEventHandler;

                    //Collection changes
                    foreach (var subPropInfo in eventfullObj.GetType().GetProperties(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance))
                    {
                        // Only one level down is searched: properties of the view model whose
                        // declared type implements INotifyCollectionChanged get ViewEventHandler
                        // on CollectionChanged.
                        var hasCollChanges = subPropInfo.PropertyType.GetInterface("INotifyCollectionChanged");
                        if (hasCollChanges != null)
                        {
                            var collection = (INotifyCollectionChanged)subPropInfo.GetValue(eventfullObj);
                            // A collection that is null now is skipped, and one assigned to the
                            // view model later is never hooked. View models therefore need their
                            // collections created before this runs.
                            if (collection != null) { collection.CollectionChanged += handlers.ViewEventHandler; }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors RegisterEvents step for step and must see the same property values. A control or
        /// view model replaced in between keeps its old subscription, because removal targets the
        /// current value.
        /// </summary>
        public static void UnRegisterEvents<T>(this T obj) where T : Activity, IHandlers
        {
            try
            {
                IHandlers handlers = obj;
                foreach (PropertyInfo propInfo in typeof(T).GetProperties(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance))
                {
                    //Unhook ui controls - example: Ctrl.UnHookUIControll(btnSubmit, this);
                    var type = propInfo.PropertyType;
                    if (Ctrl.ControlList.Contains(type.Name))
                    {
                        // This is the counterpart of Ctrl.HookUIControl, called for the same
                        // property value.
                        Ctrl.UnHookUIControll(propInfo.GetValue(obj), obj);
                    }

                    //UnHooking up 3rd party ui controll actions
                    if (Attribute.GetCustomAttribute(propInfo, typeof(RegisterEvent)) is RegisterEvent attribute)
                    {
                        foreach (var evtName in attribute.EventNames)
                        {
                            var prop = propInfo.GetValue(obj);
                            var evtInfo = prop.GetType().GetEvent(evtName);
                            if (evtInfo != null)
                            {
                                var eventType = evtInfo.EventHandlerType;
                                var handler = typeof(T).GetMethod("ControlsHandler", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                                if (handler != null)
                                {
                                    // The remove accessor is the reflection form of -=. For a
                                    // standard event, removing a handler that was never added does
                                    // nothing.
                                    var removeHandler = evtInfo.GetRemoveMethod();
                                    Delegate delHandler = Delegate.CreateDelegate(eventType, obj, handler);
                                    var parms = new[] { delHandler };
                                    removeHandler.Invoke(prop, parms);
                                }
                            }
                        }
                    }

                    //Unhooking Model events
                    var hasModelPropertyChanges = propInfo.PropertyType.GetInterface("INotifyPropertyChanged");
                    if (hasModelPropertyChanges != null)
                    {
                        var eventfullObj = (INotifyPropertyChanged)propInfo.GetValue(obj);
                        eventfullObj.PropertyChanged -= handlers.ViewEventHandler;

                        //Collection changes
                        foreach (var subPropInfo in eventfullObj.GetType().GetProperties(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance))
                        {
                            var hasCollChanges = subPropInfo.PropertyType.GetInterface("INotifyCollectionChanged");
                            if (hasCollChanges != null)
                            {
                                var collection = (INotifyCollectionChanged)subPropInfo.GetValue(eventfullObj);
                                if (collection != null) { collection.CollectionChanged -= handlers.ViewEventHandler; }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the loop at that property, so the remaining properties stay
                // hooked. The error is reported, not rethrown, so callers carry on.
                Insightful.Report(ex);
            }
        }

        /// <summary>
        /// A property is filled only when its type name is exactly one of the twelve listed. Other
        /// views and subclasses are left alone. The layout must already be set, because
        /// FindViewById searches the activity's current content and yields null when no view has
        /// the id.
        /// </summary>
        public static void CreateControls<T>(this T obj) where T : Activity
        {
            // GetProperties() without flags returns public properties only, so private view
            // properties are never filled.
            var props = typeof(T).GetProperties();
            foreach (var propInfo in props)
            {
                //Get the resourceId of the object in the UI file
                var name = propInfo.Name;
                var typeName = propInfo.PropertyType.Name;
                switch (typeName)
                {
                    case "Button":
                        {
                            // The property's name is the key. A property named btnSave is filled
                            // from the view whose id Ctrl.GetResourceId returns for "btnSave".
                            var id = Ctrl.GetResourceId(name);
                            var prop = obj.FindViewById<Button>(id);
                            propInfo.SetValue(obj, prop);
                            break;
                        }
                    case "ListView":
                        {
                            var id = Ctrl.GetResourceId(name);
                            var prop = obj.FindViewById<ListView>(id);
                            propInfo.SetValue(obj, prop);
                            break;
                        }
                    case "ScrollView":
                        {
                            var id = Ctrl.GetResourceId(name);
                            var prop = obj.FindViewById<ScrollView>(id);
                            propInfo.SetValue(obj, prop);
                            break;
                        }
                    case "LinearLayout":
                        {
                            var id = Ctrl.GetResourceId(name);
                            var prop = obj.FindViewById<LinearLayout>(id);
                            propInfo.SetValue(obj, prop);
                            break;
                        }
                    case "RelativeLayout":
                        {
                            var id = Ctrl.GetResourceId(name);
                            var prop = obj.FindViewById<RelativeLayout>(id);
                            propInfo.SetValue(obj, prop);
                            break;
                        }
                    case "TextView":
                        {
                            var id = Ctrl.GetResourceId(name);
                            var prop = obj.FindViewById<TextView>(id);
                            propInfo.SetValue(obj, prop);
                            break;
                        }
                    case "EditText":
                        {
                            var id = Ctrl.GetResourceId(name);
                            var prop = obj.FindViewById<EditText>(id);
                            propInfo.SetValue(obj, prop);
                            break;
                        }
                    case "Spinner":
                        {
                            var id = Ctrl.GetResourceId(name);
                            var prop = obj.FindViewById<Spinner>(id);
                            propInfo.SetValue(obj, prop);
                            break;
                        }
                    case "ImageView":
                        {
                            var id = Ctrl.GetResourceId(name);
                            var prop = obj.FindViewById<ImageView>(id);
                            propInfo.SetValue(obj, prop);
                            break;
                        }
                    case "ImageButton":
                        {
                            var id = Ctrl.GetResourceId(name);
                            var prop = obj.FindViewById<ImageButton>(id);
                            propInfo.SetValue(obj, prop);
                            break;
                        }
                    case "RadioGroup":
                        {
                            var id = Ctrl.GetResourceId(name);
                            var prop = obj.FindViewById<RadioGroup>(id);
                            propInfo.SetValue(obj, prop);
                            break;
                        }
                    case "RadioButton":
                        {
                            var id = Ctrl.GetResourceId(name);
                            var prop = obj.FindViewById<RadioButton>(id);
                            propInfo.SetValue(obj, prop);
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// The holder overload: fills each public view property of a list row's holder with the
        /// row's view whose id has the property's name, or null when there is none.
        /// </summary>
        public static void CreateControls<T>(this T obj, View view) where T : Java.Lang.Object
        {
            foreach (var propInfo in typeof(T).GetProperties())
            {
                // Unlike the activity overload, any property whose type is View or derives from it
                // is filled, custom views included. The lookup searches only inside the given row
                // view.
                if (typeof(View).IsAssignableFrom(propInfo.PropertyType))
                {
                    propInfo.SetValue(obj, view.FindViewById(Ctrl.GetResourceId(propInfo.Name)));
                }
            }
        }

        /// <summary>
        /// Ends the process at once with exit code 0. No activity is finished and StopServices is
        /// not called here.
        /// </summary>
        public static void ExitApplication(this Activity sender)
        {
            System.Environment.Exit(0);
        }

        /// <summary>
        /// Posts a one-button dialog to the UI thread, so it can be called from any thread. Every
        /// skipped or failed display is tracked, and nothing is thrown to the caller.
        /// </summary>
        public static void ShowMessage2(this Activity sender, string title, string msg)
        {
            try
            {
                if (sender.IsFinishing == false)
                {
                    sender.RunOnUiThread(() =>
                    {
                        using (var dlg = new AlertDialog.Builder(sender).Create())
                        {
                            dlg.SetTitle(title);
                            dlg.SetMessage(msg);
                            dlg.SetCancelable(false);
                            // Okay has no action. With SetCancelable(false), pressing it is the
                            // only way to close the dialog.
                            dlg.SetButton("Okay", (cs, ce) => { });
                            // Checked again on the UI thread, because the activity may start
                            // finishing between the post and this run.
                            if (sender.IsFinishing == false)
                            {
                                try
                                {
                                    dlg.Show();
                                }
                                catch (Exception)
                                {
                                    shared.Insightful.Track("ShowMessage2Show", new Dictionary<string, string> { { "title", title }, { "msg", msg } });
                                }
                            }
                            else
                            {
                                shared.Insightful.Track("IsFinishingShowMessage2Show");
                            }
                        }
                    });
                }
                else
                {
                    shared.Insightful.Track("IsFinishingShowMessage2RunOnUiThread");
                }
            }
            catch (Exception ex)
            {
                // The report uses the title as the key and the message as the value.
                shared.Insightful.Report(ex, new Dictionary<string, string> { { title, msg } });
            }
        }
        /// <summary>
        /// Uses the same finishing guard as ShowMessage2 but does not post, so it runs on the
        /// calling thread. Show returns at once, and button1 runs later when the button is pressed.
        /// </summary>
        public static void ShowMessage4(this Activity sender, string title, string msg, string button1Text, Action button1)
        {
            using (var dlg = new AlertDialog.Builder(sender).Create())
            {
                dlg.SetTitle(title);
                dlg.SetMessage(msg);
                dlg.SetCancelable(false);
                dlg.SetButton(button1Text, (cs, ce) =>
                {
                    button1();
                });
                if (sender.IsFinishing == false)
                {
                    try
                    {
                        dlg.Show();
                    }
                    catch (Exception)
                    {
                        shared.Insightful.Track("ShowMessage4Show", new Dictionary<string, string> { { "title", title }, { "msg", msg } });
                    }
                }
                else
                {
                    shared.Insightful.Track("IsFinishingShowMessage4Show");
                }
            }
        }
        /// <summary>
        /// The input is created on the dialog's context, and its text is read when the button is
        /// pressed, so button1 gets whatever was typed, possibly empty. The hint stays fixed
        /// whatever title and msg say.
        /// </summary>
        public static void ShowConfirmEditText(this Activity sender, string title, string msg, string button1Text, Action<string> button1)
        {
            using (var dlg = new AlertDialog.Builder(sender).Create())
            {
                dlg.SetTitle(title);
                dlg.SetMessage(msg);

                EditText input = new EditText(dlg.Context);
                input.Hint = "Report any time keeping issues";

                dlg.SetView(input);

                dlg.SetCancelable(false);

                dlg.SetButton(button1Text, (cs, ce) =>
                {
                    button1(input.Text);

                });
                // Show does not wait for the user; button1 runs later, when the button is pressed.
                dlg.Show();
            }
        }
        /// <summary>
        /// Two-button version with no finishing check. SetButton and SetButton2 fill the positive
        /// and negative slots of the older AlertDialog API, and SetButton3 fills the neutral one.
        /// Each action runs when its button is pressed, and the dialog then closes.
        /// </summary>
        public static void ShowMessage6(this Activity sender, string title, string msg, string button1Text, Action button1, string button2Text, Action button2)
        {
            using (var dlg = new AlertDialog.Builder(sender).Create())
            {
                dlg.SetTitle(title);
                dlg.SetMessage(msg);
                dlg.SetCancelable(false);

                dlg.SetButton(button1Text, (cs, ce) =>
                {
                    button1();
                });

                dlg.SetButton2(button2Text, (cs, ce) =>
                {
                    button2();
                });

                dlg.Show();
            }
        }
        /// <summary>
        /// Three buttons and no finishing check. PerformPhone calls it with a null title, so only
        /// the formatted number shows above the buttons.
        /// </summary>
        public static void ShowMessage8(this Activity sender, string title, string msg,
            string button1Text, Action button1, string button2Text, Action button2, string button3Text, Action button3)
        {
            using (var dlg = new AlertDialog.Builder(sender).Create())
            {
                dlg.SetTitle(title);
                dlg.SetMessage(msg);
                dlg.SetCancelable(false);
                dlg.SetButton(button1Text, (cs, ce) =>
                {
                    button1();
                });
                dlg.SetButton2(button2Text, (cs, ce) =>
                {
                    button2();
                });
                dlg.SetButton3(button3Text, (cs, ce) =>
                {
                    button3();
                });
                dlg.Show();
            }
        }
        /// <summary>
        /// Shows the four labels as a tappable list instead of buttons, with no message. The dialog
        /// stays cancelable, so Back or a tap outside closes it without calling any action.
        /// </summary>
        public static void ShowMessage10(this Activity that, string title, string msg,
            string button1Text, Action button1, string button2Text, Action button2,
            string button3Text, Action button3, string button4Text, Action button4)
        {
            var builder = new AlertDialog.Builder(that);
            builder.SetTitle(title);
            builder.SetItems(CharSequence.ArrayFromStringArray(new string[] { button1Text, button2Text, button3Text, button4Text }),
            (sender, e) =>
            {
                // e.Which is the tapped item's index in the label array. Tapping the third entry
                // gives 2 and runs button3.
                switch (e.Which)
                {
                    case 0:
                        button1();
                        break;
                    case 1:
                        button2();
                        break;
                    case 2:
                        button3();
                        break;
                    case 3:
                        button4();
                        break;
                    default:
                        break;
                }
            });
            // The builder is not disposed, and the list dialog closes itself once an item is
            // tapped.
            builder.Create().Show();
        }
        /// <summary>
        /// Builds the same three-button dialog as ShowMessage8 under the common ShowMessage name.
        /// </summary>
        public static void ShowMessage(this Activity sender, string title, string msg, string button1Text, Action button1, string button2Text, Action button2, string button3Text, Action button3)
        {
            using (var dlg = new AlertDialog.Builder(sender).Create())
            {
                dlg.SetTitle(title);
                dlg.SetMessage(msg);
                dlg.SetCancelable(false);
                dlg.SetButton(button1Text, (cs, ce) =>
                {
                    button1();
                });
                dlg.SetButton2(button2Text, (cs, ce) =>
                {
                    button2();
                });
                dlg.SetButton3(button3Text, (cs, ce) =>
                {
                    button3();
                });
                dlg.Show();
            }
        }
        /// <summary>
        /// Shows the given view under the title, with the action on the positive button.
        /// EnterShiftOdometer passes a fresh EditText; a view that already has a parent cannot be
        /// placed in the dialog.
        /// </summary>
        public static void ShowMessage(this Activity sender, string title, string buttonText, Action buttonAction, View view)
        {
            using (var alert = new AlertDialog.Builder(sender))
            {
                alert.SetTitle(title);
                alert.SetView(view);
                alert.SetPositiveButton(buttonText, (oe, oa) =>
                {
                    buttonAction();
                });
                // Cancel has an empty handler, so it only closes the dialog.
                alert.SetNegativeButton("Cancel", (Oec, Oac) => { });
                alert.Show();
            }
        }
        public static void PlaySoundFile(this Activity sender, int resourceId)
        {
            // Create returns a player that is already prepared, so Start can follow directly.
            Android.Media.MediaPlayer player = Android.Media.MediaPlayer.Create(Application.Context, resourceId);
            // Released when the sound has played to its end.
            player.Completion += (s, e) => player.Release();
            player.Start();
        }
        /// <summary>
        /// With finish true, the current activity closes after the start is requested, so Back
        /// skips it.
        /// </summary>
        public static void NavigateActivity<T>(this Activity context, bool finish) where T : Activity
        {
            context.StartActivity(new Intent(context, typeof(T)));
            if (finish)
            {
                context.Finish();
            }
        }
        public static void NavigateActivity(this Activity context, string typeName, bool finish)
        {
            // Type.GetType needs a namespace-qualified name for types in this assembly and an
            // assembly-qualified name for types elsewhere.
            var activityType = Type.GetType(typeName);
            context.StartActivity(new Intent(context, activityType));
            if (finish)
            {
                context.Finish();
            }
        }
        /// <summary>
        /// A newly started activity calls this to run the pending setup with itself as the
        /// argument. The slot is cleared after the call, so the setup runs once and a later caller
        /// finds nothing. If the setup throws, the slot is not cleared.
        /// </summary>
        public static void CreateBridge(this Activity context)
        {
            if (ActivityBridge.FinishedLoading != null)
            {
                ActivityBridge.FinishedLoading(context);
                ActivityBridge.FinishedLoading = null;
            }
        }
        /// <summary>
        /// The setup is stored before the start so it is waiting when the new activity calls
        /// CreateBridge; another navigation before then overwrites it. Only a public property named
        /// propName is set: a missing name is skipped, and a value of the wrong type makes SetValue
        /// throw. For example, "Id" with 7 sets Id to 7 on the new page.
        /// </summary>
        public static void NavigateActivity<T>(this Activity context, string propName, object objValue, bool finish) where T : Activity
        {
            ActivityBridge.FinishedLoading = (pageLoaded) =>
            {
                var pageToLoad = (T)pageLoaded;
                PropertyInfo propInfo = typeof(T).GetProperty(propName);
                if (propInfo != null) { propInfo.SetValue(pageToLoad, objValue); }
            };
            context.StartActivity(new Intent(context, typeof(T)));
            if (finish)
            {
                context.Finish();
            }
        }
        /// <summary>
        /// Works like the single-property overload for each key. The dictionary is captured by
        /// reference, so changes made to it before CreateBridge runs are seen. Keys without a
        /// matching public property are ignored.
        /// </summary>
        public static void NavigateActivity<T>(this Activity context, Dictionary<string, object> nameValuePairs, bool finish) where T : Activity
        {
            ActivityBridge.FinishedLoading = (pageLoaded) =>
            {
                var pageToLoad = (T)pageLoaded;
                foreach (string key in nameValuePairs.Keys)
                {
                    PropertyInfo propInfo = typeof(T).GetProperty(key);
                    if (propInfo != null) { propInfo.SetValue(pageToLoad, nameValuePairs[key]); }
                }
            };
            context.StartActivity(new Intent(context, typeof(T)));
            if (finish)
            {
                context.Finish();
            }
        }
        public static void PerformPhone(this Activity context, string phoneNumber)
        {
            // Invalid numbers get an explanatory dialog instead. Valid ones get Call, Text and
            // Cancel choices, and PerformCall and PerformSMS check the number again.
            if (Android.Telephony.PhoneNumberUtils.IsGlobalPhoneNumber(phoneNumber))
            {
                context.ShowMessage8(null,
                    shared.AppContent.FormatPhoneNumber(phoneNumber),
                    "Call",
                    () =>
                    {
                        context.PerformCall(phoneNumber);
                    },
                    "Text",
                    () =>
                    {
                        context.PerformSMS(phoneNumber);
                    },
                    "Cancel",
                    () =>
                    {
                    });
            }
            else
            {
                context.ShowMessage2("Phone number looks wrong", "Help fix this. Let someone know.");
            }
        }
        public static void PerformCall(this Activity context, string phoneNumber)
        {
            if (Android.Telephony.PhoneNumberUtils.IsGlobalPhoneNumber(phoneNumber))
            {
                // The number goes into the URI as given, e.g. "+15551234567" becomes
                // tel:+15551234567. ActionView passes it to whichever app handles tel: links.
                var uri = string.Format("tel:{0}", phoneNumber);
                var intent = new Intent(Intent.ActionView);
                intent.SetData(Android.Net.Uri.Parse(uri));
                context.StartActivity(intent);
            }
            else
            {
                context.ShowMessage2("Phone number looks wrong", "Help fix this. Let someone know.");
            }
        }
        public static void PerformSMS(this Activity context, string phoneNumber)
        {
            if (Android.Telephony.PhoneNumberUtils.IsGlobalPhoneNumber(phoneNumber))
            {
                // With ActionSendto, the smsto: URI addresses a new message to the number in a
                // messaging app.
                var uri = string.Format("smsto:{0}", phoneNumber);
                var intent = new Intent(Intent.ActionSendto);
                intent.SetData(Android.Net.Uri.Parse(uri));
                context.StartActivity(intent);
            }
            else
            {
                context.ShowMessage2("Phone number looks wrong", "Help fix this. Let someone know.");
            }
        }
        public static void PerformEmail(this Activity context, string emailAddress, string subject, string message, string editorTitle)
        {
            // Patterns.EmailAddress must match the whole address. Otherwise nothing happens and,
            // unlike the phone helpers, the user sees no message.
            if (Android.Util.Patterns.EmailAddress.Matcher(emailAddress).Matches())
            {
                // The message/rfc822 type narrows the chooser to email apps, and editorTitle
                // becomes the chooser's title.
                context.StartActivity(Intent.CreateChooser(new Intent(Intent.ActionSend)
                    .SetType("message/rfc822")
                    .PutExtra(Intent.ExtraEmail, new string[] { emailAddress })
                    .PutExtra(Intent.ExtraSubject, subject)
                    .PutExtra(Intent.ExtraText, message)
                    , editorTitle));
            }
        }
        /// <summary>
        /// Same as the overload above, but without body text.
        /// </summary>
        public static void PerformEmail(this Activity context, string emailAddress, string subject, string editorTitle)
        {
            if (Android.Util.Patterns.EmailAddress.Matcher(emailAddress).Matches())
            {
                context.StartActivity(Intent.CreateChooser(new Intent(Intent.ActionSend)
                    .SetType("message/rfc822")
                    .PutExtra(Intent.ExtraEmail, new string[] { emailAddress })
                    .PutExtra(Intent.ExtraSubject, subject)
                    , editorTitle));
            }
        }
        public static void HandleLongPress(object sender, EventArgs e)
        {
        }
        public static void PerformMap(this Activity context, ScheduleViewModel VM)
        {

            var geoUri = "geo:" + VM.SelectedEvent.Latitude + "," + VM.SelectedEvent.Longitude;
            var address = $"{VM.SelectedEvent.Address} {VM.SelectedEvent.Address1}, {VM.SelectedEvent.City}, {VM.SelectedEvent.State} {VM.SelectedEvent.Zip}";
            // For latitude 40.1, longitude -75.2 and a stop at 12 Main St, Town, PA 19000 with
            // Address1 empty, the URI is "geo:40.1,-75.2?q=40.1,-75.2(12%20Main%20St%20%2C%20Town%2C%20PA%20
            // 19000)&mode=d". The parenthesised part is the pin label, escaped so that a "#" or "&"
            // in the address stays in it.
            var mapLatLng = $"?q={VM.SelectedEvent.Latitude + "," + VM.SelectedEvent.Longitude}({System.Uri.EscapeDataString(address)})&mode=d";
            var geoMapUri = Android.Net.Uri.Parse(geoUri + mapLatLng);
            // ActionView hands the geo URI to the user's map app; mode=d travels along as part of
            // the query.
            var mapIntent = new Intent(Intent.ActionView, geoMapUri);
            context.StartActivity(mapIntent);
        }
        public static void PerformMapCopy(this Activity context, ScheduleViewModel VM)
        {
            var address = VM.ToMapAddress();
            // Android.Content is written out because Android.Text, also imported, has a
            // ClipboardManager of its own.
            Android.Content.ClipboardManager clipboard = (Android.Content.ClipboardManager)context.GetSystemService(Context.ClipboardService);
            // "address" is only the clip's label. The copied text is what ToMapAddress returned.
            ClipData clip = ClipData.NewPlainText("address", address);
            clipboard.PrimaryClip = clip;
            Android.Widget.Toast.MakeText(context, "Copied address to clipboard", Android.Widget.ToastLength.Long).Show();
        }
    }

    //This is a bridge to allow passing data from one activity into another, run by the new activity through CreateBridge
    public static class ActivityBridge
    {
        /// <summary>
        /// One slot for the whole app: setting it again before the target activity calls
        /// CreateBridge replaces the earlier setup. The callback receives the activity as object,
        /// so each setter casts it.
        /// </summary>
        public static Action<object> FinishedLoading { get; set; }
    }
    /// <summary>
    /// Marks a control property so that RegisterEvents and UnRegisterEvents attach and detach the
    /// activity's ControlsHandler on the named events of the control it holds.
    /// </summary>
    [AttributeUsage(System.AttributeTargets.Property)]
    public class RegisterEvent : Attribute
    {
        /// <summary>
        /// Each name is matched exactly against the public events of the property value's runtime
        /// type.
        /// </summary>
        public string[] EventNames { get; set; }
        /// <param name="eventName">EventName for the control</param>
        public RegisterEvent(string eventName)
        {
            EventNames = new string[] { eventName };
        }
        public RegisterEvent(string[] eventNames)
        {
            EventNames = eventNames;
        }
    }
}
