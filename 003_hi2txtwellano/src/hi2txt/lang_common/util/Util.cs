/*
 * Converts strings and boxed values to int by Java's parsing rules. valueOf and objectToInt both
 * reach parseInt for strings, and parseInt builds the number in a long so that an out-of-range
 * value is caught before it is narrowed.
 */
using System;
using System.Globalization;
using System.Numerics;
using hi2txt.lang_java.lang;

namespace hi2txt.lang_common.util {

    public static class IntegerX {

        /// <summary>
        /// Java's Integer.valueOf: an optional sign and decimal digits; anything else, or a value
        /// out of the int range, throws FormatException.
        /// </summary>
        public static int valueOf (string s) {
            return parseInt (s, 10);
        }

        public static int parseInt (string s, int radix) {
            if (s == null || s.Length == 0) {
                throw new FormatException ("For input string: \"" + s + "\"");
            }
            bool negative = s [0] == '-';
            int start = (negative || s [0] == '+') ? 1 : 0;
            // A string of only "+" or "-" has no digits.
            if (start == s.Length) {
                throw new FormatException ("For input string: \"" + s + "\"");
            }
            long value = 0;
            for (int i = start; i < s.Length; i++) {
                int digit = Character.digit (s [i], radix);
                value = value * radix + digit;
                // The bound is int.MaxValue + 1 so that "-2147483648" can reach 2147483648 before
                // it is negated. The bound also keeps value * radix within a long on the next
                // round.
                if (digit < 0 || value > (long) int.MaxValue + 1) {
                    throw new FormatException ("For input string: \"" + s + "\"" + (radix == 10 ? "" : " under radix " + radix));
                }
            }
            value = negative ? -value : value;
            // Only the positive side can overflow here: "2147483648" passes the loop and is
            // rejected now.
            if (value > int.MaxValue) {
                throw new FormatException ("For input string: \"" + s + "\"");
            }
            return (int) value;
        }

        public static int objectToInt (object o) {
            if (o is BigInteger) {
                return (int) (BigInteger) o;
            }
            if (o is string) {
                return valueOf ((string) o);
            }
            // Other values go through Convert.ToInt32. A null gives 0, and a double is rounded to
            // the nearest integer with ties to even, so 2.5 gives 2.
            return Convert.ToInt32 (o, CultureInfo.InvariantCulture);
        }
    }
}
