/*
 * Wraps a single integer device id in a settable object.
 */
namespace galbevan.mobile3.shared
{
    public class DeviceIdentification
    {
        public int Id { get; set; }
    }
}
