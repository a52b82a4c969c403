/*
 * Holds three named debug level numbers: one, two and five.
 */
namespace DM2WebLib.Utils
{
    public static class DM2Log
    {
        public const int DEBUG_LEVEL_ONE = 1;
        public const int DEBUG_LEVEL_TWO = 2;
        public const int DEBUG_LEVEL_FIVE = 5;
    }
}
