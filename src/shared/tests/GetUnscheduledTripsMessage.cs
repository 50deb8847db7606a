/*
 * Request data for unscheduled trips: a client id and a date kept as a string.
 */
namespace galbevan.mobile3.shared.tests
{
    public class GetUnscheduledTripsMessage
    {
        public int SVClientId { get; set; }
        public string ForDate { get; set; }
        public GetUnscheduledTripsMessage()
        {
        }
    }
}
