/*
 * LINQ-style helpers: a null-to-empty guard and Buffer, which splits a sequence into consecutive
 * chunks.
 */
using System.Collections.Generic;
using System.Linq;

namespace HyperV_Agent.Utilities
{
    public static class EnumerableExtensions
    {
        public static IEnumerable<T> OrEmptyIfNull<T>(this IEnumerable<T> source)
        {
            return source ?? Enumerable.Empty<T>();
        }

        /// <summary>
        /// All chunks share one enumerator, so each chunk must be read fully before the next is
        /// requested; for example, 1..5 with count 2 yields [1,2], [3,4], [5]. A count of zero or
        /// less gives one-item chunks, because Next emits Current before it tests count.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> Buffer<T>(this IEnumerable<T> source, int count)
        {
            return Buffer(source.GetEnumerator(), count);
        }

        static IEnumerable<IEnumerable<T>> Buffer<T>(IEnumerator<T> e, int count)
        {
            while (e.MoveNext())
                yield return Next(e, count);
        }

        static IEnumerable<T> Next<T>(IEnumerator<T> e, int count)
        {
            do
                yield return e.Current;
            while (--count > 0 && e.MoveNext());
        }
    }
}
