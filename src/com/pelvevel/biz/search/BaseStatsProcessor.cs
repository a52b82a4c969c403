using DM2WebLib;
using com.pelvevel.biz.legacy;

namespace com.pelvevel.biz.search
{
    public abstract class BaseStatsProcessor
    {
        protected EvDebugDM2Wrapper Logger
        {
            get { return GlobalInitializer.getLogger(); }
        }

        protected abstract string LogPrefix { get; }

        /// <summary>
        /// Returns false when there is nothing to save.
        /// </summary>
        protected abstract bool collectStats();

        protected abstract void updateDB();

        /// <summary>
        /// Collects the statistics and saves them only when collection produced any.
        /// </summary>
        public void process()
        {
            if (collectStats())
            {
                updateDB();
            }
        }
    }
}
