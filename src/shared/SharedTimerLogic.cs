/*
 * Each tick posts a MessageBusPollServer message on the shared bus, with the ticking object as
 * sender.
 */
using Android.Locations;
using Android.Widget;
using Android.Content;

namespace galbevan.mobile3.shared
{
    public static class SharedTimerLogic
    {
		public static void OnTick<T>(T that)
		{
			shared.MessageBus.Default.Post("MessageBusPollServer", that, new object[] { "NOT USED"});
		}
    }
}
