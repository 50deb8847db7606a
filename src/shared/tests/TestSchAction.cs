using System;

namespace galbevan.mobile3.shared.tests
{
    /// <summary>
    /// Scheduling action to take
    /// </summary>
    public class TestSchAction
    {
        /// <summary>
        /// SVClientId
        /// </summary>
        public int SVClientId { get; set; }

        /// <summary>
        /// ServiceId of service
        /// </summary>
        public int ServiceId { get; set; }

        /// <summary>
        /// New RunName for Unschedule
        /// </summary>
        public string RunName { get; set; }

        /// <summary>
        /// Action to take
        /// </summary>
        public TestActionType ActionType { get; set; }

        /// <summary>
        /// If scheduling or moving, the RunId to schedule or move. Null if unscheduling
        /// </summary>
        public int? RunId { get; set; }
    }
}
