/*
 * Holds one shared logger, obtained when the class is first initialized.
 */
namespace PelvevelService.Logger
{
    public static class IndexLogger
    {
        public static DM2WebLib.EvDebugDM2Wrapper Logger = DM2WebLib.Utils.LogUtil.getLogger();
    }
}
