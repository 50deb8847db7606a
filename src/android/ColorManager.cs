/*
 * Maps app values to display colors for Android views: how close the user is to an event, the kind
 * of a trip change, and a schedule event by its type, name and times. All three methods are static
 * and keep no state. Each returns an opaque ARGB color from a small palette of red, yellow, blue,
 * green, gray and white.
 */
using System;
using System.Linq;
using Android.Graphics;
using galbevan.mobile3.shared;

namespace galbevan.mobile3.android
{
    public class ColorManager
    {
        #region ViewColor
        /// <summary>
        /// Any proximity value not listed in the cases falls through to gray.
        /// </summary>
        public static Color ProximityColor(EventProximity proximity)
        {
            switch (proximity)
            {
                case EventProximity.OutsideOfAMile:
                    return Color.Argb(255, 217, 81, 41); // red
                case EventProximity.WithinAMile:
                    return Color.Argb(255, 215, 215, 41); // yellow
                case EventProximity.WithinHalfMile:
                    return Color.Argb(255, 0, 174, 237); // blue
                case EventProximity.WithinProximity:
                    return Color.Argb(255, 139, 200, 63); // green
                default:
                    return Color.Argb(255, 63, 63, 63); // gray
            }
        }

        public static Color ColorContrast(TripChangeType obj)
        {
            // The match is on the change type's string form, so only an exact "Added" gives green
            // and only an exact "Deleted" gives red. Any other value, including a differently
            // cased one, gets yellow.
            if (obj.ChangeType.ToString() == "Added")
            {
                return Color.Argb(255, 139, 200, 63);
            }
            else if (obj.ChangeType.ToString() == "Deleted")
            {
                return Color.Argb(255, 217, 81, 41);
            }
            return Color.Argb(255, 215, 215, 41); 
        }
        #endregion
        #region EventColor
        /// <summary>
        /// A null event gives blue. Pick-ups are blue when the name contains RETURN and green
        /// otherwise. Drop-offs are red when either EstTime or SchTime is non-empty and white when
        /// both are empty. Every other event type is white.
        /// </summary>
        public static Color EventNameToColor(ScheduleEvent scheduleEvent)
        {
            if (scheduleEvent == null)
                return Color.Argb(255, 0, 174, 237); //blue
            else if (scheduleEvent.EventType == ScheduleEventType.PickUp)
            {
                // ToUpper makes the test case-insensitive, so names such as "Return trip" and
                // "RETURN" both give blue.
                if (scheduleEvent.EventName.ToUpper().Contains("RETURN"))
                {
                    return Color.Argb(255, 0, 174, 237); // blue
                }
                else
                    return Color.Argb(255, 139, 200, 63); // green
            }
            else if (scheduleEvent.EventType == ScheduleEventType.DropOff)
            {
                if (string.IsNullOrEmpty(scheduleEvent.EstTime) == false)
                {
                    return Color.Argb(255, 217, 81, 41); // red - late
                }

                if (!string.IsNullOrEmpty(scheduleEvent.SchTime))
                {
                    return Color.Argb(255, 217, 81, 41); // red
                }
                return Color.Argb(255, 255, 255, 255); // unknown
            }
            {
                return Color.Argb(255, 255, 255, 255); // unknown
            }

        }
        #endregion
    }

}
