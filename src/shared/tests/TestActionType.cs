namespace galbevan.mobile3.shared.tests
{
    /// <summary>
    /// Scheduling actions the autotest service can take on a trip.
    /// </summary>
    public enum TestActionType
    {
        Unschedule
    }
}
