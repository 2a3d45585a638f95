// Stand-in for UI.Core's range formatting: compresses numbers into "a-b" runs.
using System.Collections.Generic;
using System.Linq;

namespace UI.Core.Utils
{
    public static class RangeExtensions
    {
        /// <summary>Consecutive numbers become "first-last", lone ones stay single: 1,2,3,5 gives "1-3", "5".</summary>
        public static IEnumerable<string> GenerateRanges(this IEnumerable<int> numbers)
        {
            int[] sorted = numbers.Distinct().OrderBy(n => n).ToArray();
            for (int i = 0; i < sorted.Length; i++)
            {
                int start = sorted[i];
                while (i + 1 < sorted.Length && sorted[i + 1] == sorted[i] + 1)
                    i++;
                yield return start == sorted[i] ? start.ToString() : start + "-" + sorted[i];
            }
        }
    }
}
