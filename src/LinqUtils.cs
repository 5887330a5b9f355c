using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace EFR_Lib
{
    public static class LinqUtils
    {
        /// <summary>
        /// Returns True if every item of b is included in a. If a and b are equal it returns true. 
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static bool ContainsAllItems<T>(this IEnumerable<T> a, IEnumerable<T> b)
        {
            // Set semantics apply. Duplicates in b are ignored, and an empty b always yields true.
            return !b.Except(a).Any();
        }
    }
}
