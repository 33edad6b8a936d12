using System;
using System.Collections.Generic;
using System.Linq;

namespace evdaro.Competition
{
    /// <summary>
    /// List sorters to help sorting
    /// </summary>
    public static class Sorter
    {
        /// <summary>
        /// Sort a rank using an int
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public static int SortRank(int x, int y)
        {
            // Non-zero ranks sort in ascending order. Rank 0 means unranked and sorts last.
            if (x != 0 && y != 0) return x - y;
            if (x != 0) return -1;
            if (y != 0) return 1;
            return 0;
        }
        /// <summary>
        /// Sort a rank using an int nullable
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public static int SortRank(int? x, int? y)
        {
            // Null sorts after any value, including 0.
            if (x.HasValue && y.HasValue)
            {
                if (x != 0 && y != 0) return x.Value - y.Value;
                if (x != 0) return -1;
                if (y != 0) return 1;
                return 0;
            }
            if (x.HasValue) return -1;
            if (y.HasValue) return 1;
            return 0;
        }
        /// <summary>
        /// Sort a state
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public static int SortState(int x, int y)
        {
            // Unlike ranks, state 0 sorts first and a non-zero state comes after it.
            if (x != 0 && y != 0) return x - y;
            if (x != 0) return 1;
            if (y != 0) return -1;
            return 0;
        }
        /// <summary>
        /// Sort a time
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public static int SortTime(Time x, Time y)
        {
            if ((object)x != null && (object)y != null)
            {
                // Only positive times count as real. Zero or a negative time sorts after them, and
                // null sorts after those.
                if (x.Value > 0 && y.Value > 0) return x.Value - y.Value;
                if (x.Value > 0) return -1;
                if (y.Value > 0) return 1;
                return 0;
            }
            if ((object)x != null) return -1;
            if ((object)y != null) return 1;
            return 0;
        }

        /// <summary>
        /// Sort lap
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public static int SortLaps(int? x, int? y)
        {
            if (x.HasValue && y.HasValue)
            {
                return SortLaps(x.Value, y.Value);
            }
            if (x.HasValue) return -1;
            if (y.HasValue) return 1;
            return 0;
        }

        /// <summary>
        /// Sort lap
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public static int SortLaps(int x, int y)
        {
            // Reversed order, so more laps come first; for example 5 laps against 3 gives -2.
            return y - x;
        }

        /// <summary>
        /// Sort ties on points list
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public static int SortTiesByPoints(List<int> x, List<int> y)
        {
            // Each list is compared in descending order, element by element. The list with the
            // higher point at the first difference comes first, for example [9,5] before [9,4].
            List<int> l1 = x.OrderByDescending(t => t).ToList();
            List<int> l2 = y.OrderByDescending(t => t).ToList();
            int diff = 0;
            for (int i = 0; i < Math.Min(l1.Count, l2.Count); i++)
            {
                diff = l2[i] - l1[i];
                if (diff != 0)
                {
                    return diff;
                }
            }
            // When the shared part is equal, the longer list comes first.
            diff = l2.Count - l1.Count;
            if (diff != 0)
            {
                return diff;
            }
            return 0;
        }
    }
}
