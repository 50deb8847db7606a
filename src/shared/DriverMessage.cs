namespace galbevan.mobile3.shared
{
    /// <summary>
    /// A message from the driver to dispatch. ServiceId is set only for a message about one event.
    /// TimeStamp holds UTC ticks.
    /// </summary>
    public class DriverMessage
    {
        public int SVClientId { get; set; }
        public int RunId { get; set; }
        public int VehicleId { get; set; }
        public int ServiceId { get; set; }
        public string UserName { get; set; }
        public string MessageText { get; set; }
        public long TimeStamp { get; set; }
    }
}
