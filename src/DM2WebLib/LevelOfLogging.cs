/*
 * Integer debug levels for DebugLvl; a higher level is written only at a more verbose setting.
 */
namespace DM2WebLib
{
    public static class LevelOfLogging
    {
        public const int DEBUG_LEVEL_2 = 2;
        public const int DEBUG_LEVEL_5 = 5;
        public const int DEBUG_LEVEL_10 = 10;
    }
}
