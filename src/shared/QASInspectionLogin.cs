/*
 * Data carriers for an inspection login: the message names a vehicle, and the response wraps a
 * ServerResponse.
 */
namespace galbevan.mobile3.shared
{
    public class InspectionLoginResponse
    {
        public ServerResponse serverResponse { get; set; }
        public InspectionLoginResponse()
        {
        }
    }

    public class InspectionLoginMessage
    {
        public string Vehicle { get; set; }
        public InspectionLoginMessage()
        {

        }
    }
}
