using System.Globalization;
using System.Numerics;

namespace hi2txt.lang_java.math {

    public static class BigIntegerUtil {

        public static BigInteger valueOf (long value) {
            return new BigInteger (value);
        }

        /// <summary>
        /// Java's new BigInteger(String): an optional sign and decimal digits, nothing else.
        /// </summary>
        public static BigInteger valueOf (string value) {
            return BigInteger.Parse (value, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads big-endian bytes as a non-negative number; no bytes give 0.
        /// </summary>
        public static BigInteger createUnsigned (byte[] bytes) {
            return new BigInteger (bytes, true, true);
        }

        public static BigInteger[] divideAndRemainder (BigInteger value, BigInteger divisor) {
            BigInteger remainder;
            BigInteger quotient = BigInteger.DivRem (value, divisor, out remainder);
            return new BigInteger[] { quotient, remainder };
        }

        /// <summary>
        /// Java's toByteArray: the shortest big-endian two's complement form, sign bit included.
        /// </summary>
        public static byte[] toByteArray (BigInteger value) {
            return value.ToByteArray (false, true);
        }
    }

    public static class BigDecimalUtil {

        public static decimal[] divideAndRemainder (decimal value, decimal divisor) {
            return new decimal[] { decimal.Truncate (value / divisor), value % divisor };
        }
    }
}
