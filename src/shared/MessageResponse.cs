/*
 * Shape of a server message reply: text, a trigger id, a schedule-change flag, performed-message
 * GUIDs and a list of schedule events.
 */
using System.Collections.Generic;

namespace galbevan.mobile3.shared
{
    public class MessageResponse
    {
        public string Message { get; set; }
        public string TriggerId { get; set; }
        public bool ScheduleChange { get; set; }
        public List<string> PerformedMessageGUID { get; set; }
        public List<ScheduleEvent> Events { get; set; }
    }

}
