/*
 * Binds one TripChangeType to a schedule_difference_list_cell row. The row shows the change type
 * in the color chosen by ColorManager.ColorContrast, plus the time, event name and address of the
 * change's trip.
 */
using Android.Media;
using galbevan.mobile3.shared;
using System;

namespace galbevan.mobile3.android
{
    public class ScheduleDifferrenceViewHolder : ViewHolder<TripChangeType>

    {
        public Android.Widget.TextView changeType { get; private set; }
        public Android.Widget.TextView firstEventScheduleTime { get; private set; }
        public Android.Widget.TextView firstEventCustomerName { get; private set; }
        public Android.Widget.TextView firstEventAddress { get; private set; }

        /// <summary>
        /// Unlike Populate, Init has no try/catch, so a failure while creating the controls reaches
        /// the caller.
        /// </summary>
        public override void Init(Android.Views.View view)
        {
            this.CreateControls(view);
        }

        public override void Populate(TripChangeType item)
        {
            try
            {
                changeType.Text = item.ChangeType;
                var changeTypeColor = ColorManager.ColorContrast(item);
                changeType.SetTextColor(changeTypeColor);
                // The estimated time wins when present. For example, EstTime "10:15" with SchTime
                // "10:00" shows 10:15, while an empty EstTime shows SchTime.
                firstEventScheduleTime.Text = !string.IsNullOrEmpty(item.Trip.EstTime) ? item.Trip.EstTime : item.Trip.SchTime;
                firstEventCustomerName.Text = item.Trip.EventName;
                firstEventAddress.Text = item.Trip.Address;

            }
            catch (Exception ex)
            {

                Insightful.Report(ex);
            }
        }

        public override int CellResourceId { get { return Resource.Layout.schedule_difference_list_cell; } }
    }
}
