using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Ixdalin.Intrusion.Rps.Integration.Extensions
{
    /// <summary>
    ///     Some basic <see cref="IEnumerable{T}"/> extensions.
    /// </summary>
    [DebuggerStepThrough]
    internal static class IEnumerableExtensions
    {
        /// <summary>
        ///     Partitions the given <paramref name="values"/> into numerous batches according to the given <paramref name="batchSize"/>.
        /// </summary>
        /// <typeparam name="T">The element type.</typeparam>
        /// <param name="values">The entities.</param>
        /// <param name="batchSize">The preffered batch size.</param>
        /// <returns>The list of batches.</returns>
        /// <exception cref="ArgumentOutOfRangeException">If the given <paramref name="batchSize"/> is out of range.</exception>
        public static IEnumerable<IEnumerable<T>> Batch<T>(this IEnumerable<T> values, int batchSize)
        {
            // A batch size below 1 is rejected because a size of 0 would never move the offset on
            // and the loop below would not end.
            if (batchSize < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(batchSize));
            }

            var result = new List<List<T>>();

            // An input no longer than one batch yields a single batch, so an empty input gives one
            // empty batch, not none.
            if (values.Count() <= batchSize)
            {
                result.Add(values.ToList());

                return result;
            }

            var list = values.ToList();

            var offset = 0;
            var count = list.Count;
            var size = 0;

            while (offset < count)
            {
                // The last batch takes what is left: 10 items with batch size 4 give batches of 4,
                // 4 and 2.
                size = offset + batchSize > count ? count - offset : batchSize;

                result.Add(list.GetRange(offset, size));

                offset += size;
            }

            return result;
        }
    }
}
