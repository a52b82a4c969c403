using System;
using System.Collections.Generic;

namespace com.pelvevel.biz.common
{
    public static class PartitionExtensions
    {
        /// <summary>
        /// Splits the list, in order, into consecutive parts of at most size items.
        /// </summary>
        public static IEnumerable<List<T>> Partition<T>(this List<T> source, int size)
        {
            if (size <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(size));
            }
            for (int i = 0; i < source.Count; i += size)
            {
                yield return source.GetRange(i, Math.Min(size, source.Count - i));
            }
        }
    }
}
