using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace RALRAREX.Application.Utils
{
    public static class Enumerables
    {
        /// <summary>
        /// Returns the 0-based index of current (-1 if missing); previous and next are its
        /// neighbours, null at either end.
        /// </summary>
        public static int GetPreviousAndNext<T>(this IEnumerable<T> items, T current, out T previous, out T next) where T : class
        {
            var list = items.ToList();
            int index = list.FindIndex(i => ReferenceEquals(i, current));
            previous = index > 0 ? list[index - 1] : null;
            next = index >= 0 && index < list.Count - 1 ? list[index + 1] : null;
            return index;
        }

        /// <summary>
        /// Whether both hold the same elements, in any order, as decided by match.
        /// </summary>
        public static bool IsEquivalentTo<TA, TB>(this IEnumerable a, IEnumerable<object> b, Func<TA, TB, bool> match)
        {
            var listA = a.Cast<TA>().ToList();
            var listB = b.Cast<TB>().ToList();
            return listA.Count == listB.Count && listA.All(x => listB.Any(y => match(x, y)));
        }
    }
}
