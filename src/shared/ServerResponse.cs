/*
 * Pairs a success flag with a message text.
 */
namespace galbevan.mobile3.shared
{
    public class ServerResponse
    {
        public bool IsSuccess { get; set; }
        public string Message { get; set; }
    }

}
