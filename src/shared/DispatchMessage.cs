/*
 * One dispatch chat message with its receive time and direction; ToString yields only the message
 * text.
 */
using System;

namespace galbevan.mobile3.shared
{
    public class DispatchMessage
    {
        public string Message { get; set; }
        public DateTime ReceiveTime { get; set; }
        public bool WasOutgoingMessage { get; set; }

        public override string ToString()
        {
            return Message;
        }
    }
}
