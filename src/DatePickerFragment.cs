/*
 * Shows a date-picker dialog that opens on the current month and blocks days before tomorrow, then
 * hands the confirmed date to a callback. NewInstance stores the callback. OnCreateDialog builds
 * the dialog with this fragment as its listener, so Android calls OnDateSet when the user confirms
 * and the date is forwarded.
 */
using System;
using Android.App;
using Android.OS;

using galbevan.mobile3.shared;

public partial class DatePickerFragment : DialogFragment, DatePickerDialog.IOnDateSetListener
{
    /// <summary>
    /// Evaluates to "X:DATEPICKERFRAGMENT", the upper-cased class name after a fixed prefix.
    /// </summary>
    public static readonly string TAG = "X:" + typeof(DatePickerFragment).Name.ToUpper();
    public static LoginViewModel LoginVM { get; internal set; }

    /// <summary>
    /// Starts as a no-op delegate, so OnDateSet can call it without a null check when NewInstance
    /// was not used.
    /// </summary>
    Action<DateTime> _dateSelectedHandler = delegate { };

    public static DatePickerFragment NewInstance(Action<DateTime> onDateSelected)
    {
        DatePickerFragment frag = new DatePickerFragment();
        frag._dateSelectedHandler = onDateSelected;
        return frag;
    }

    public override Dialog OnCreateDialog(Bundle savedInstanceState)
    {
        DateTime currently = DateTime.Now;
        // Android's picker counts months from zero, so June is passed as 5.
        DatePickerDialog dialog = new DatePickerDialog(Activity, this, currently.Year, currently.Month - 1, currently.Day + 1);

        DateTime unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        DateTime tomorrow = DateTime.UtcNow.AddDays(1);
        TimeSpan sinceEpoch = tomorrow - unixEpoch;
        // MinDate takes milliseconds since the Unix epoch, so this instant one day ahead greys out
        // today and every earlier day.
        dialog.DatePicker.MinDate = (long)sinceEpoch.TotalMilliseconds;
        return dialog;
    }

    /// <summary>
    /// Hands the picked day, at midnight, to the handler; monthOfYear counts from zero.
    /// </summary>
    public void OnDateSet(Android.Widget.DatePicker view, int year, int monthOfYear, int dayOfMonth)
    {
        _dateSelectedHandler(new DateTime(year, monthOfYear + 1, dayOfMonth));
    }
}
