/*
 * Groups what one action-message exchange returns: a server status, schedule events, ids of
 * triggers and events the server confirmed, dispatch texts, logged action events, and the driver's
 * current shift and break state.
 */
using System.Collections.Generic;

namespace galbevan.mobile3.shared
{
    public class ActionMessageResponse
    {
        /// <summary>
        /// Every list starts empty instead of null, so code reading a fresh response can iterate it
        /// without null checks.
        /// </summary>
        public ActionMessageResponse()
        {
            Schedules = new List<ScheduleEvent>();
            AckSchChangeMessageTriggerIds = new List<int>();
            AckDispatchMessageTriggerIds = new List<int>();
            DispatchMessages = new List<string>();
            SavedActionEventIds = new List<int>();
            SavedCoordEventIds = new List<int>();
            ActionEventLog = new List<ActionEvent>();
        }

        public ServerResponse serverResponse{ get; set; }
        public List<ScheduleEvent> Schedules { get; set; }
        public List<int> AckSchChangeMessageTriggerIds { get; set; }
        public List<int> AckDispatchMessageTriggerIds { get; set; }
        public List<string> DispatchMessages { get; set; }
        public List<int> SavedActionEventIds { get; set; }
        public List<int> SavedCoordEventIds { get; set; }
        public List<ActionEvent> ActionEventLog { get; set; }
        public bool IsOnShift { get; set; }
        public bool IsOnBreak { get; set; }
        public long ShiftBeginTime { get; set; }
        public long BreakBeginTime { get; set; }
        
    }
}
