using System;
using System.Globalization;
using System.Numerics;

namespace hi2txt.lang_common.math {

    public static class BigIntegerX {

        /// <summary>
        /// Lowercase hexadecimal digits without leading zeros, as Java's toString(16).
        /// </summary>
        public static string toHexaString (BigInteger value) {
            string hex = BigInteger.Abs (value).ToString ("x", CultureInfo.InvariantCulture).TrimStart ('0');
            return (value.Sign < 0 ? "-" : "") + (hex.Length == 0 ? "0" : hex);
        }

        /// <summary>
        /// A decimal text truncated to a whole number; a text that is not a number, or null, throws
        /// FormatException.
        /// </summary>
        public static BigInteger stringToBigInteger (string value) {
            return new BigInteger (decimal.Parse (value ?? "", CultureInfo.InvariantCulture));
        }
    }
}
