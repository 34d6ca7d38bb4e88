using System;
using System.Collections.Generic;

namespace RALRAREX.Application.Utils
{
    public static class Lists
    {
        /// <summary>
        /// Moves item so that it ends up at newIndex (clamped to the list). Returns whether the
        /// order changed; false also when the item is not in the list.
        /// </summary>
        public static bool Reorder<T>(this IList<T> list, T item, int newIndex)
        {
            int index = list.IndexOf(item);
            newIndex = Math.Max(0, Math.Min(newIndex, list.Count - 1));
            if (index < 0 || index == newIndex)
            {
                return false;
            }
            list.RemoveAt(index);
            list.Insert(newIndex, item);
            return true;
        }
    }
}
