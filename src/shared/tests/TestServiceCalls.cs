/*
 * Posts test-only actions to a server. Each URL is built by inserting the action name into a base
 * URL, read once from an environment variable with a default. RequestBuilder reports any exception
 * and returns a response from the given factory with success false and the exception message, so
 * callers get an object instead of an exception.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

namespace galbevan.mobile3.shared.tests
{
    public class TestServiceCalls
    {
        private readonly RestService _service;
        private static readonly string _baseUrl = Environment.GetEnvironmentVariable("MEDIDRIVE_AUTOTEST_URL") ?? "http://127.0.0.1:5080/autotest/{0}";
        private delegate void creator<Response>(bool isSuccess, string message);

        Func<bool, string, ServerResponse> createServerResponse = (isSuccess, msg) => new ServerResponse()
        {
            IsSuccess = isSuccess,
            Message = msg
        };
        /// <summary>
        /// The nested initializer sets properties on the Response object the constructor already
        /// created; it does not replace it, and TripList stays an empty list.
        /// </summary>
        Func<bool, string, GetUnscheduledTripsResponse> createUnscheduledTripsResponse = (isSuccess, msg) => new GetUnscheduledTripsResponse()
        {
            Response =
            {
                IsSuccess = isSuccess,
                Message = msg
            }
        };

        public TestServiceCalls()
        {
            _service = new RestService();
        }
        public async Task<Response> RequestBuilder<Message, Response>(string actionName, Message message, Func<bool, string, Response> creator) where Response : new()
        {
            try
            {
                var url = string.Format(_baseUrl, actionName);

                var resp = await _service.PostAsync<Response>(url, message);

                return resp;
            }
            catch (Exception err)
            {
                Insightful.Report(err);
                return creator(false, err.Message);
            }
        }
        public async Task<GetUnscheduledTripsResponse> GetUnscheduledTrips(GetUnscheduledTripsMessage message)
        {
            var resp = await RequestBuilder("GetUnscheduledTrips", message, createUnscheduledTripsResponse);
            // Removes duplicates by dropoff EventName, then by pickup EventName, keeping the first
            // of each. On the failure path the list is empty, so this still works.
            resp.TripList = resp.TripList.DistinctBy(x => x.DropoffEvent.EventName).DistinctBy(x => x.PickupEvent.EventName).ToList();   
            return resp;
        }

        public async Task<ServerResponse> PostPerformScheduleAction(TestSchAction message)
        {
            var resp = await RequestBuilder("PerformScheduleAction", message, createServerResponse);
            return resp;
        }
        public async Task<ServerResponse> PostSendMessage(SendMessageMessage message)
        {
            var resp = await RequestBuilder("SendMessage", message, createServerResponse);
            return resp;
        }
    }
}
