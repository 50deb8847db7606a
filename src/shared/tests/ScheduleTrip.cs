/*
 * Pairs one trip's pickup event with its dropoff event.
 */
namespace galbevan.mobile3.shared.tests
{
    public class ScheduleTrip
    {
        public ScheduleEvent PickupEvent { get; set; }

        public ScheduleEvent DropoffEvent { get; set; }
    }
}
