/*
 * Produces Java-style text for values: valueOf mirrors String.valueOf, and format renders a Java
 * format pattern with at most one argument. format scans the pattern with FORMAT_SPECIFIER and
 * copies the text between specifiers through appendLiteral. It hands the one specifier that
 * consumes the argument to formatArgument, which builds whole-number, decimal or hexadecimal-float
 * digits, then adds the sign, prefix and zero padding and applies case. formatDecimal, scientific
 * and pow10 do the decimal arithmetic in System.Decimal, and hexFloat reads a double's bits.
 */
using System;
using System.Globalization;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;

namespace hi2txt.lang_common.util {

    public static class StringX {

        /// <summary>
        /// Java's String.valueOf: null gives "null", numbers print with the invariant culture and
        /// booleans as "true" or "false".
        /// </summary>
        public static string valueOf (object o) {
            if (o == null) {
                return "null";
            }
            if (o is bool) {
                return (bool) o ? "true" : "false";
            }
            IFormattable formattable = o as IFormattable;
            return formattable != null ? formattable.ToString (null, CultureInfo.InvariantCulture) : o.ToString ();
        }

        /// <summary>
        /// The groups are 1 flags, 2 width, 3 precision and 4 conversion. Text the regex does not
        /// match, such as %q or a lone %, stays in the literal parts between matches.
        /// </summary>
        private static readonly Regex FORMAT_SPECIFIER = new Regex (@"%([-#+ 0]*)(\d+)?(?:\.(\d+))?([doxXfeEgGaAsn%])");

        /// <summary>
        /// Java's String.format with one argument, for the specifiers %[flags][width][.precision]
        /// with the flags -#+ 0 and the conversions d o x X (whole numbers), f e E g G a A
        /// (decimals), s, n and %%. A specifier that does not fit its argument, a second specifier
        /// needing an argument or an unknown one throws FormatException.
        /// </summary>
        public static string format (CultureInfo locale, string pattern, object arg) {
            // Trace: "Lv %03d%%" with 7. First %03d has flag 0, width 3 and conversion d, giving
            // 007; then %% gives %. The result is "Lv 007%".
            StringBuilder result = new StringBuilder ();
            bool argUsed = false;
            int last = 0;
            foreach (Match m in FORMAT_SPECIFIER.Matches (pattern)) {
                appendLiteral (result, pattern.Substring (last, m.Index - last));
                last = m.Index + m.Length;
                string flags = m.Groups [1].Value;
                int width = m.Groups [2].Success ? int.Parse (m.Groups [2].Value, CultureInfo.InvariantCulture) : 0;
                int precision = m.Groups [3].Success ? int.Parse (m.Groups [3].Value, CultureInfo.InvariantCulture) : -1;
                char conversion = m.Groups [4].Value [0];
                string text;
                if (conversion == '%') {
                    text = "%";
                } else if (conversion == 'n') {
                    text = Environment.NewLine;
                } else {
                    if (argUsed) {
                        throw new FormatException ("Format specifier '" + m.Value + "' has no argument");
                    }
                    argUsed = true;
                    text = formatArgument (conversion, flags, width, precision, arg);
                }
                // Width pads every piece, %% and %n included; the - flag pads on the right, so
                // %-4s of ab gives ab followed by two spaces.
                result.Append (flags.Contains ("-") ? text.PadRight (width) : text.PadLeft (width));
            }
            // The tail after the last specifier is checked too, so a pattern ending in a bare %
            // throws.
            appendLiteral (result, pattern.Substring (last));
            return result.ToString ();
        }

        private static void appendLiteral (StringBuilder result, string literal) {
            if (literal.Contains ("%")) {
                throw new FormatException ("Unknown format conversion in '" + literal + "'");
            }
            result.Append (literal);
        }

        private static string formatArgument (char conversion, string flags, int width, int precision, object arg) {
            if (conversion == 's') {
                string s = valueOf (arg);
                // Precision cuts the text, so %.3s of hello gives hel.
                return precision >= 0 && precision < s.Length ? s.Substring (0, precision) : s;
            }
            bool negative;
            string prefix = "";
            string digits;
            if ("doxX".IndexOf (conversion) >= 0) {
                if (!(arg is BigInteger || arg is int || arg is long)) {
                    throw new FormatException ("%" + conversion + " can't format " + arg.GetType ().Name);
                }
                BigInteger value = arg is BigInteger ? (BigInteger) arg : new BigInteger (Convert.ToInt64 (arg));
                // Sign and magnitude are kept apart, so -255 with %x prints -ff rather than a
                // two's-complement form.
                negative = value.Sign < 0;
                value = BigInteger.Abs (value);
                if (conversion == 'd') {
                    digits = value.ToString (CultureInfo.InvariantCulture);
                } else if (conversion == 'o') {
                    digits = "";
                    // A do-while loop, so zero still gives the digit 0.
                    do {
                        digits = (char) ('0' + (int) (value % 8)) + digits;
                        value /= 8;
                    } while (value > 0);
                    prefix = flags.Contains ("#") ? "0" : "";
                } else {
                    // BigInteger's hex output can carry a leading zero that keeps the value
                    // positive (255 gives 0ff); trimming removes it.
                    digits = value.ToString ("x", CultureInfo.InvariantCulture).TrimStart ('0');
                    digits = digits.Length == 0 ? "0" : digits;
                    prefix = flags.Contains ("#") ? "0x" : "";
                }
            } else {
                if (!(arg is decimal || arg is double)) {
                    throw new FormatException ("%" + conversion + " can't format " + (arg == null ? "null" : arg.GetType ().Name));
                }
                if (conversion == 'a' || conversion == 'A') {
                    double d = Convert.ToDouble (arg, CultureInfo.InvariantCulture);
                    negative = d < 0;
                    prefix = "0x";
                    digits = hexFloat (Math.Abs (d), precision);
                } else {
                    decimal value = Convert.ToDecimal (arg, CultureInfo.InvariantCulture);
                    negative = value < 0;
                    // Precision defaults to 6 decimals when none is given.
                    digits = formatDecimal (char.ToLowerInvariant (conversion), Math.Abs (value), precision < 0 ? 6 : precision);
                    // With %f, the # flag only adds a point when no decimals are printed, so %#.0f
                    // of 3 gives "3.".
                    if (flags.Contains ("#") && digits.IndexOf ('.') < 0 && conversion == 'f') {
                        digits += ".";
                    }
                }
            }
            // A negative sign comes first; otherwise the + flag wins over the space flag.
            string sign = negative ? "-" : flags.Contains ("+") ? "+" : flags.Contains (" ") ? " " : "";
            // Zeros go between the sign or prefix and the digits: -5 with %05d gives -0005, and
            // 255 with %#06x gives 0x00ff.
            if (flags.Contains ("0") && !flags.Contains ("-")) {
                digits = digits.PadLeft (width - sign.Length - prefix.Length, '0');
            }
            string text = sign + prefix + digits;
            // An uppercase conversion uppercases the whole text, prefix and exponent included: %#X
            // of 255 gives 0XFF.
            return char.IsUpper (conversion) ? text.ToUpperInvariant () : text;
        }

        /// <summary>
        /// f, e and g for a non-negative value, rounded half up as Java rounds a BigDecimal.
        /// </summary>
        private static string formatDecimal (char conversion, decimal value, int precision) {
            if (conversion == 'f') {
                // Rounds half away from zero, so 2.345 with %.2f gives 2.35. Decimal holds at most
                // 28 decimals, so rounding is capped there while the padding keeps the full
                // precision.
                return Math.Round (value, Math.Min (precision, 28), MidpointRounding.AwayFromZero).ToString ("F" + precision, CultureInfo.InvariantCulture);
            }
            if (conversion == 'g') {
                precision = precision == 0 ? 1 : precision;
                int exponent;
                decimal rounded = scientific (value, precision - 1, out exponent);
                // Trace for 123.456 with precision 6: the mantissa is 1.23456 with exponent 2.
                // Since 123.456 is at least 0.0001 and 2 < 6, it prints fixed with 6-1-2 = 3
                // decimals: 123.456.
                if (value == 0 || (rounded * pow10 (exponent) >= 0.0001m && exponent < precision)) {
                    return formatDecimal ('f', value, Math.Max (0, precision - 1 - exponent));
                }
                return formatDecimal ('e', value, precision - 1);
            }
            int exp;
            decimal mantissa = scientific (value, precision, out exp);
            // Trace: 12345 with %.2e gives mantissa 1.23 and exponent 4, so 1.23e+04; the exponent
            // always has at least two digits.
            return mantissa.ToString ("F" + precision, CultureInfo.InvariantCulture) + "e" + (exp < 0 ? "-" : "+") + Math.Abs (exp).ToString ("00", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The value as mantissa (1 to 10, rounded to the given decimals) times 10^exponent.
        /// </summary>
        private static decimal scientific (decimal value, int decimals, out int exponent) {
            // Zero returns 0 with exponent 0, since the normalising loops below would never end on
            // it.
            exponent = 0;
            if (value == 0) {
                return 0;
            }
            while (value >= 10) {
                value /= 10;
                exponent++;
            }
            while (value < 1) {
                value *= 10;
                exponent--;
            }
            // Rounding can carry to 10, as 9.996 with 2 decimals does; the mantissa is then
            // divided back to 1.000 and the exponent goes up by one.
            value = Math.Round (value, Math.Min (decimals, 27), MidpointRounding.AwayFromZero);
            if (value >= 10) {
                value /= 10;
                exponent++;
            }
            return value;
        }

        private static decimal pow10 (int exponent) {
            decimal result = 1;
            // Builds 10^exponent by repeated multiplication, or by division for a negative
            // exponent: -3 gives 0.001.
            for (int i = 0; i < Math.Abs (exponent); i++) {
                result = exponent < 0 ? result / 10 : result * 10;
            }
            return result;
        }

        /// <summary>
        /// Java's %a digits after "0x": "1.8p1" for 3; without a precision, trailing zero digits
        /// are dropped.
        /// </summary>
        private static string hexFloat (double value, int precision) {
            if (value == 0) {
                return "0.0p0";
            }
            // The value is non-negative here, so only the 11 exponent bits and the 52 mantissa
            // bits matter.
            long bits = BitConverter.DoubleToInt64Bits (value);
            int exponent = (int) ((bits >> 52) & 0x7FF);
            long mantissa = bits & 0xFFFFFFFFFFFFFL;
            // An exponent field of 0 marks a subnormal number, which has lead digit 0 and the
            // fixed exponent -1022.
            string lead = exponent == 0 ? "0" : "1";
            exponent = exponent == 0 ? -1022 : exponent - 1023;
            string hex;
            // Precision 1 to 12 rounds the 13 hex digits half up to that many digits; for 3 with
            // %.1a, the mantissa 0x8000000000000 becomes 8, giving 1.8p1.
            if (precision > 0 && precision < 13) {
                int shift = 52 - 4 * precision;
                mantissa = (mantissa + (1L << (shift - 1))) >> shift;
                // When rounding overflows into a new digit, the digits become zero and the
                // exponent goes up by one.
                if (mantissa >> (4 * precision) != 0) {
                    mantissa = 0;
                    exponent++;
                }
                hex = mantissa.ToString ("x" + precision, CultureInfo.InvariantCulture);
            } else {
                // Without a precision the full 13 digits are printed with trailing zeros dropped,
                // keeping at least one digit.
                hex = mantissa.ToString ("x13", CultureInfo.InvariantCulture).TrimEnd ('0');
                hex = hex.Length == 0 ? "0" : hex;
            }
            return lead + "." + hex + "p" + exponent.ToString (CultureInfo.InvariantCulture);
        }
    }
}
