/*
 * Holds the shared debug logger that the Exchange index code writes to.
 */
namespace com.pelvevel.biz.search
{
    public static class ExchangeIndexLogger
    {
        public static DM2WebLib.EvDebugDM2Wrapper Logger = DM2WebLib.Utils.LogUtil.getLogger();
    }
}
