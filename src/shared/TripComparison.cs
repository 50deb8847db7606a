using System.Collections.Generic;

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
    }

    public class TripChangeType
    {
        public ScheduleEvent Trip { get; set; }
        public string ChangeType { get; set; }
    }
}
