using System;
using System.Collections.Generic;
using System.Linq;

namespace galbevan.mobile3.shared
{
    /// <summary>
    /// Holds the Added, Removed and Changed events from comparing two schedules.
    /// </summary>
    public class TripComparison
    {
        /// <summary>
        /// Shared by every instance and never reset, so ChangeID counts up from 0 in creation
        /// order. The increment is not thread safe.
        /// </summary>
        static int _changeID = 0;
        public TripComparison()
        {
            ChangeID = _changeID;
            _changeID++;
        }
        public List<ScheduleEvent> Added { get; set; }
        public List<ScheduleEvent> Removed { get; set; }
        public List<ScheduleEvent> Changed { get; set; }
        public int ChangeID { get; private set; }

        /// <summary>
        /// One row per event, labelled "Added", "Deleted" (from Removed) or "Changed"; a list not
        /// yet set counts as empty.
        /// </summary>
        public List<TripChangeType> ToTripChangeTypeList()
        {
            Func<List<ScheduleEvent>, string, IEnumerable<TripChangeType>> toRows = (trips, changeType) =>
                (trips ?? new List<ScheduleEvent>()).Select(trip => new TripChangeType { Trip = trip, ChangeType = changeType });
            return toRows(Added, "Added").Concat(toRows(Removed, "Deleted")).Concat(toRows(Changed, "Changed")).ToList();
        }

        /// <summary>
        /// True when there is at least one change to show.
        /// </summary>
        public bool IsValid()
        {
            return ToTripChangeTypeList().Any();
        }
    }

    public class TripChangeType
    {
        public ScheduleEvent Trip { get; set; }
        public string ChangeType { get; set; }
    }
}
