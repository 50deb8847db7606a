/*
 * Holds one static flag, false at start, shared by the unit tests.
 */
using galbevan.mobile3.shared;

namespace galbevan.mobile3.shared.unittests
{
    public static class Shared
    {
        public static bool IsAwait = false;
    }
}
