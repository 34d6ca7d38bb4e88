using System;

namespace RALRAREX.Application.Utils
{
    public static class Arrays
    {
        /// <summary>
        /// Returns the first element that matches (default if none); count is the number of all
        /// matches.
        /// </summary>
        public static T FindFirst<T>(this T[] array, Func<T, bool> predicate, out int count)
        {
            T first = default;
            count = 0;
            foreach (var item in array)
            {
                if (predicate(item) && count++ == 0)
                {
                    first = item;
                }
            }
            return first;
        }
    }
}
