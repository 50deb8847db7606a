namespace galbevan.mobile3.shared
{
    /// <summary>
    /// What a stored action event tells dispatch. Sent as its number, so the order is part of the
    /// contract with the server.
    /// </summary>
    public enum ActionType
    {
        Arrive,
        Perform,
        AssistantPerform,
        CancelAtDoor,
        CancelNoShow,
        DriverReOrder,
        PassengerSignature,
        DriverSignature,
        GPSArrive,
        BeginShift,
        FinishShift,
        StartBreak,
        EndBreak,
        AckMessage
    }

    /// <summary>
    /// The kind of a schedule item. The shift and break members share their names with ActionType.
    /// </summary>
    public enum ScheduleEventType
    {
        PickUp,
        DropOff,
        BeginShift,
        FinishShift,
        StartBreak,
        EndBreak
    }

    public enum NotificationType
    {
        IncomingMessage,
        ScheduleChange
    }

    /// <summary>
    /// Driver is value 0, so its picture is filed under the employee; Vehicle under the vehicle.
    /// </summary>
    public enum PictureType
    {
        Driver,
        Vehicle
    }

    /// <summary>
    /// How near the selected event is; Unknown when there is no usable GPS fix.
    /// </summary>
    public enum EventProximity
    {
        Unknown,
        WithinProximity,
        WithinHalfMile,
        WithinAMile,
        OutsideOfAMile
    }

    public enum NetworkState
    {
        Unknown,
        Disconnected,
        Wifi,
        Mobile
    }
}
