/*
 * Lets Java-style calls on strings, collections, maps and StringBuilder compile and run in .NET,
 * mostly as thin wrappers over the matching .NET member. Comparisons are ordinal and casing is
 * invariant, so results do not depend on the current culture. trim, matches, split, the two
 * replace methods and the null-key checks in get and containsKey add logic of their own. The
 * replace methods share toNetReplacement to rewrite the replacement string.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace hi2txt.lang_java {

    /// <summary>
    /// Java's String, List, Map and StringBuilder methods over their .NET counterparts, with Java's
    /// meaning: regular expressions must match the whole string, split drops trailing empty
    /// strings, substring takes an end index and trim strips every character up to a space.
    /// </summary>
    public static class MyJavaExtensions {

        public static int length (this string s) {
            return s.Length;
        }

        /// <summary>
        /// This resolves to object.Equals, so a null receiver equals only null, and any non-string
        /// argument gives false.
        /// </summary>
        public static bool equals (this string s, object o) {
            return Equals (s, o);
        }

        public static bool equalsIgnoreCase (this string s, string other) {
            return string.Equals (s, other, StringComparison.OrdinalIgnoreCase);
        }

        public static bool isEmpty (this string s) {
            return s.Length == 0;
        }

        public static bool isEmpty<T> (this ICollection<T> c) {
            return c.Count == 0;
        }

        public static string substring (this string s, int begin) {
            return s.Substring (begin);
        }

        /// <summary>
        /// Java takes an end index and .NET a length: substring(2, 5) of "abcdef" is Substring(2,
        /// 3), which is "cde". An end before begin throws.
        /// </summary>
        public static string substring (this string s, int begin, int end) {
            return s.Substring (begin, end - begin);
        }

        public static char charAt (this string s, int index) {
            return s [index];
        }

        public static string toLowerCase (this string s) {
            return s.ToLowerInvariant ();
        }

        public static string toUpperCase (this string s) {
            return s.ToUpperInvariant ();
        }

        public static string trim (this string s) {
            // All-blank input ends with begin equal to end and gives an empty string. "\t a \n"
            // gives begin 2 and end 3, which is "a".
            int begin = 0, end = s.Length;
            while (begin < end && s [begin] <= ' ') begin++;
            while (end > begin && s [end - 1] <= ' ') end--;
            return s.Substring (begin, end - begin);
        }

        public static bool startsWith (this string s, string prefix) {
            return s.StartsWith (prefix, StringComparison.Ordinal);
        }

        public static bool endsWith (this string s, string suffix) {
            return s.EndsWith (suffix, StringComparison.Ordinal);
        }

        public static bool matches (this string s, string regex) {
            // The pattern is grouped so that an alternation is anchored as a whole. \z is used
            // because $ would also accept a final newline.
            return Regex.IsMatch (s, "^(?:" + regex + ")\\z");
        }

        public static string replaceAll (this string s, string regex, string replacement) {
            // The pattern is used as .NET syntax; only the replacement is translated.
            return new Regex (regex).Replace (s, toNetReplacement (replacement));
        }

        public static string replaceFirst (this string s, string regex, string replacement) {
            return new Regex (regex).Replace (s, toNetReplacement (replacement), 1);
        }

        /// <summary>
        /// Java's replacement escapes a character with a backslash, and .NET's a '$' with '$'.
        /// </summary>
        private static string toNetReplacement (string replacement) {
            StringBuilder sb = new StringBuilder ();
            for (int i = 0; i < replacement.Length; i++) {
                char c = replacement [i];
                // A backslash makes the next character literal. An escaped '$' must become "$$"
                // for .NET, and a backslash at the very end is kept as it is. For example, \$5
                // becomes $$5, which is the text "$5".
                if (c == '\\' && i + 1 < replacement.Length) {
                    c = replacement [++i];
                    sb.Append (c == '$' ? "$$" : c.ToString ());
                } else {
                    sb.Append (c);
                }
            }
            return sb.ToString ();
        }

        public static string[] split (this string s, string regex) {
            // ExplicitCapture stops unnamed groups in the pattern from being inserted into the
            // result, which Regex.Split otherwise does.
            List<string> parts = new List<string> (Regex.Split (s, regex, RegexOptions.ExplicitCapture));
            // Trailing empty strings are dropped, but one element always stays: "a,b,," gives [a,
            // b] and ",," gives [""].
            while (parts.Count > 1 && parts [parts.Count - 1].Length == 0) {
                parts.RemoveAt (parts.Count - 1);
            }
            return parts.ToArray ();
        }

        public static int lastIndexOf (this string s, string part) {
            return s.LastIndexOf (part, StringComparison.Ordinal);
        }

        public static int compareTo (this string s, string other) {
            return string.CompareOrdinal (s, other);
        }

        public static byte[] getBytes (this string s) {
            return Encoding.UTF8.GetBytes (s);
        }

        public static bool add<T> (this ICollection<T> c, T item) {
            c.Add (item);
            // Returns true whatever the collection did with the item.
            return true;
        }

        public static T get<T> (this IList<T> list, int index) {
            return list [index];
        }

        /// <summary>
        /// As Java's Map.get, a missing key gives null.
        /// </summary>
        public static V get<K, V> (IDictionary<K, V> map, K key) {
            V value;
            // A null key gives the default instead of the exception TryGetValue throws. For a
            // value type V that default is 0 or the like, not null.
            return key != null && map.TryGetValue (key, out value) ? value : default (V);
        }

        public static int size<T> (this ICollection<T> c) {
            return c.Count;
        }

        public static bool contains<T> (this ICollection<T> c, T item) {
            return c.Contains (item);
        }

        public static void clear<T> (this ICollection<T> c) {
            c.Clear ();
        }

        public static bool containsKey<K, V> (this IDictionary<K, V> map, K key) {
            // A null key gives false rather than an exception.
            return key != null && map.ContainsKey (key);
        }

        public static StringBuilder append (this StringBuilder sb, object o) {
            return sb.Append (o);
        }

        public static StringBuilder append (StringBuilder sb, char c) {
            return sb.Append (c);
        }

        public static string toString (this StringBuilder sb) {
            return sb.ToString ();
        }
    }
}
