/*
 * Attaches and detaches a screen's IHandlers callbacks to Android widgets, picking the event by
 * the widget's runtime type name, and looks up a generated resource id by field name through
 * reflection. HookUIControl and UnHookUIControll mirror each other: each adds or removes the same
 * delegates on the same events, so one matching unhook call with the same handler object undoes
 * one hook call.
 */
using System;
using System.Reflection;
using Android.Widget;
using AudioManager = Android.Media.AudioManager;

namespace galbevan.mobile3.android
{
    public class Ctrl
    {
        /// <summary>
        /// Holds the same six type names that the switch statements below accept.
        /// </summary>
        public static string[] ControlList = new [] { "Button", "ListView", "Spinner", "ImageButton", "RadioGroup", "TextView" };

        public static void HookUIControl(object ctrl, IHandlers handler)
        {
            if (ctrl == null) return;
            // Matching uses the exact runtime class name. A subclass such as EditText is a
            // TextView, but it hits no case and is left unhooked, as is any type not listed.
            string controlType = ctrl.GetType().Name;
            switch (controlType)
            {
                case "Button":
                    ((Button) ctrl).Click += handler.ControlsHandler;
                    break;
                case "ListView":
                    ((ListView) ctrl).ItemClick += handler.ControlsHandler;
                    ((ListView) ctrl).ItemLongClick += handler.ControlsHandlerLongClick;
                    break;
                case "Spinner":
                    ((Spinner) ctrl).ItemSelected += handler.ControlsHandler;
                    break;
                case "ImageButton":
                    ((ImageButton) ctrl).Click += handler.ControlsHandler;
                    break;
                case "RadioGroup":
                    ((RadioGroup) ctrl).CheckedChange += handler.ControlsHandler;
                    break;
                case "TextView":
                    ((TextView) ctrl).Click += handler.ControlsHandler;
                    break;
            }
        }

        public static void UnHookUIControll(object ctrl, IHandlers handler)
        {
            if (ctrl == null) return;
            string controlType = ctrl.GetType().Name;
            switch (controlType)
            {
                case "Button":
                    ((Button) ctrl).Click -= handler.ControlsHandler;
                    break;
                case "ListView":
                    ((ListView) ctrl).ItemClick -= handler.ControlsHandler;
                    ((ListView) ctrl).ItemLongClick -= handler.ControlsHandlerLongClick;
                    break;
                case "Spinner":
                    ((Spinner) ctrl).ItemSelected -= handler.ControlsHandler;
                    break;
                case "ImageButton":
                    ((ImageButton) ctrl).Click -= handler.ControlsHandler;
                    break;
                case "RadioGroup":
                    ((RadioGroup) ctrl).CheckedChange -= handler.ControlsHandler;
                    break;
                case "TextView":
                    ((TextView) ctrl).Click -= handler.ControlsHandler;
                    break;
            }
        }

        public static int GetResourceId(string controlName)
        {
            Type idType = typeof (Resource.Id);
            FieldInfo[] fields = idType.GetFields();

            foreach (FieldInfo field in fields)
            {
                // The comparison is exact and case-sensitive, and the first matching field wins.
                // If no field matches, the loop ends and 0 is returned.
                if (field.Name.Equals(controlName))
                {
                    return (int) field.GetValue(controlName);
                }
            }

            return 0;
        }
    }
}
