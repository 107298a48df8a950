using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace hi2txt.lang_java.util {

    public static class Arrays {

        public static T[] copyOf<T> (T[] original, int newLength) {
            T[] copy = new T[newLength];
            Array.Copy (original, copy, Math.Min (original.Length, newLength));
            return copy;
        }

        public static T[] copyOfRange<T> (T[] original, int from, int to) {
            T[] copy = new T[to - from];
            Array.Copy (original, from, copy, 0, Math.Min (original.Length - from, to - from));
            return copy;
        }
    }

    public static class Collections {

        /// <summary>
        /// A stable sort, as Java's: equal elements keep their order.
        /// </summary>
        public static void sort<T> (IList<T> list, IComparer<T> comparer) {
            List<T> sorted = list.OrderBy (item => item, comparer).ToList ();
            for (int i = 0; i < sorted.Count; i++) {
                list [i] = sorted [i];
            }
        }
    }
}

namespace hi2txt.lang_java.util.regex {

    /// <summary>
    /// Java's Matcher over the matches of Regex.Matches: matches() asks that the first match span
    /// the whole input, and group(n) is null for a group that took no part in it.
    /// </summary>
    public static class Matcher {

        public static bool matches (MatchCollection m) {
            return m.Count > 0 && m [0].Index == 0 && m [0].Length == m [0].Result ("$_").Length;
        }

        public static int groupCount (MatchCollection m) {
            return m.Count > 0 ? m [0].Groups.Count - 1 : 0;
        }

        public static string group (MatchCollection m, int group) {
            Group g = m [0].Groups [group];
            return g.Success ? g.Value : null;
        }
    }
}
