/*
 * Turns a raw value into display text by running it through an ordered chain of FormatOperations
 * and then, optionally, a printf-style formatter. The chain is built either from a format element
 * by loadDescription, which groups each run of adjacent case children into one switch operation,
 * or from a shorthand id by createAutoFormat. format converts the input to a string and passes it
 * to formatUnit once for the whole value, or once per character when apply-to is not "value".
 * formatUnit feeds each operation the previous one's output, so operation order decides the
 * result.
 */
using System;
using System.Collections.Generic;

using hi2txt.wellano.common.xml;
using hi2txt.wellano.hi2txt.model;
using hi2txt.lang_common.util;
using hi2txt.lang_java;
using hi2txt.lang_java.math;

using hi2txt.lang_java.util;
using System.Xml;
using FormatException = System.FormatException;


namespace hi2txt.wellano.hi2txt.model.format
{
    public class Format
    {

        /// <summary>
        /// Shorthand prefixes that createAutoFormat compares in lower case. TrimL and TrimR must be
        /// tested before Trim, because both also start with Trim.
        /// </summary>
        protected const string FORMAT_TRIM = "Trim";
        protected const string FORMAT_TRIM_LEFT = FORMAT_TRIM + "L";
        protected const string FORMAT_TRIM_RIGHT = FORMAT_TRIM + "R";

        protected string mId;

        /// <summary>
        /// Only the exact text "value" selects whole-value formatting in format; any other string
        /// makes each character be formatted separately.
        /// </summary>
        protected string mApplyTo = XMLTags.format_apply_value;
        /// <summary>
        /// printf-style pattern applied after all operations; when it is null or empty, that step
        /// is skipped.
        /// </summary>
        protected string mFormatter;
        /// <summary>
        /// Created lazily by addOperation. It stays null for a format with no operations, which
        /// size reports as 0 and formatUnit treats as an empty chain.
        /// </summary>
        protected IList<FormatOperation> mOperations;

        /// <summary>
        /// Passed unchanged to every operation's apply call as pAsOperationsInput.
        /// </summary>
        protected bool mInputAsSubcolumnsInput = false;

        public Format() { ; }

        public Format(string pId) { mId = pId; }

        public int size()
        {
            if (mOperations == null) return 0;
            return mOperations.size();
        }

        /// <summary>
        /// Reads the attributes, then turns each recognised child element into an operation
        /// appended in list order. pFormats and pRoot are only forwarded to the operation
        /// factories. Always returns true: a missing id is logged by readAttribute and leaves mId
        /// null rather than failing.
        /// </summary>
        public bool loadDescription(XmlNode pXML, IDictionary<string, Format> pFormats, XmlNode pRoot)
        {

            mId = XMLTags.readAttribute(pXML, XMLTags.format, XMLTags.format_id, null, XMLTags.Presence.MANDATORY);
            mApplyTo = XMLTags.readAttribute(pXML, XMLTags.format, XMLTags.format_apply, XMLTags.format_apply_value, XMLTags.Presence.OPTIONAL);
            mFormatter = XMLTags.readAttribute(pXML, XMLTags.format, XMLTags.format_formatter, null, XMLTags.Presence.OPTIONAL);
            mInputAsSubcolumnsInput = XMLTags.readAttributeAsBoolean(pXML, XMLTags.format, "input-as-subcolumns-input", mInputAsSubcolumnsInput, XMLTags.Presence.OPTIONAL);

            // Only children with these tag names become operations, and any other child is
            // ignored. The case grouping below relies on the order in which this list is returned.
            IList<XmlNode> nodes = XMLFactory.getChildrenByTagName(pXML, XMLTags.format_concat, XMLTags.format_op_incr, XMLTags.format_op_incr_2, XMLTags.format_op_decr, XMLTags.format_op_decr_2, XMLTags.format_op_mul, XMLTags.format_op_div, XMLTags.format_op_remainder, XMLTags.format_op_trunc, XMLTags.format_op_divtrunc, XMLTags.format_op_divround, XMLTags.format_op_round, XMLTags.format_op_shift, XMLTags.format_pad, XMLTags.format_trim, XMLTags.format_prefix, XMLTags.format_suffix, XMLTags.format_suffix2, XMLTags.format_sum, XMLTags.format_max, XMLTags.format_min, XMLTags.format_replace, XMLTags.format_case, XMLTags.format_uppercase, XMLTags.format_lowercase, XMLTags.format_capitalize, XMLTags.format_loopindex, XMLTags.format_script);

            IList<XmlNode> cases = new List<XmlNode>();
            foreach (XmlNode node in nodes)
            {

                // Adjacent case nodes are buffered, and the first non-case node flushes the buffer
                // as one switch before adding its own operation. Example: case, case, pad, case
                // yields a switch of two cases, then a pad, then a switch of one case.
                if (node.Name.Equals(XMLTags.format_case))
                {
                    cases.add(node);
                    continue;
                }
                else
                {
                    if (cases.size() > 0)
                    {
                        FormatOperation operation = FormatOperationSwitch.createAndLoadDescription(cases, pFormats, pRoot);
                        // A null switch result is dropped, and the buffer is cleared either way so
                        // its cases are not reused.
                        if (operation != null) addOperation(operation);
                        cases.clear();
                    }
                }

                FormatOperation operation2 = FormatOperation.createAndLoadDescription(node, pFormats, pRoot);
                addOperation(operation2);
            }
            // Flushes a run of cases at the end of the element, which the loop itself never
            // reaches.
            if (cases.size() > 0)
            {
                FormatOperation operation = FormatOperationSwitch.createAndLoadDescription(cases, pFormats, pRoot);
                if (operation != null) addOperation(operation);
                cases.clear();
            }

            return true;
        }

        public void addOperation(FormatOperation pOperation)
        {
            if (mOperations == null)
            {
                mOperations = new List<FormatOperation>();
            }
            mOperations.add(pOperation);
        }

        public string getId()
        {
            return mId;
        }

        /// <summary>
        /// pDataSeries, pIndex and pOrderedIndex are passed through to every operation. In
        /// per-character mode, "ab" becomes formatUnit("a") followed by formatUnit("b"),
        /// concatenated, and a null unit result adds nothing. In that mode, null input returns null
        /// without running the chain, and an empty string also returns null because the loop never
        /// assigns outString. Whole-value mode always runs the chain, even on null.
        /// </summary>
        public virtual string format(object o, IDictionary<string, IList<object>> pDataSeries, int pIndex, int pOrderedIndex)
        {
            string data = null;

            if (o != null)
            {
                data = StringX.valueOf(o);
            }

            if (mApplyTo.Equals(XMLTags.format_apply_value))
            {
                data = formatUnit(data, pDataSeries, pIndex, pOrderedIndex, mInputAsSubcolumnsInput);
            }
            else if (data != null)
            {
                int length = data.length();
                string outString = null;
                for (int i = 0; i < length; i++)
                {
                    outString = (outString != null ? outString : "") + formatUnit(StringX.valueOf(data.charAt(i)), pDataSeries, pIndex, pOrderedIndex, mInputAsSubcolumnsInput);
                }
                data = outString;
            }
            return data;
        }

        /// <summary>
        /// Each operation receives the previous result. When an operation throws FormatException,
        /// the value from before that step is kept and the chain continues; an error is logged only
        /// if that value is non-empty.
        /// </summary>
        protected string formatUnit(object o, IDictionary<string, IList<object>> pDataSeries, int pIndex, int pOrderedIndex, bool pAsOperationsInput)
        {
            string data = null;

            if (o != null)
            {
                data = StringX.valueOf(o);
            }

            if (mOperations != null)
            {
                foreach (FormatOperation operation in mOperations)
                {
                    try
                    {
                        data = operation.apply(data, pDataSeries, pIndex, pOrderedIndex, pAsOperationsInput);
                    }
                    catch (FormatException)
                    {
                        if (data != null && data.length() > 0)
                        {
                            Log.err("input '" + data + "' cannot be converted to a valid number for operation " + operation.GetType().ToString());
                        }
                    }
                }
            }

            // The formatter pattern decides how data is parsed before formatting, since a numeric
            // conversion needs a number rather than text.
            if (mFormatter != null && mFormatter.length() > 0 && data != null)
            {

                try
                {
                    // A pattern starting with a floating-point conversion such as "%.2f" or "%e"
                    // parses data as a decimal. With NumberStyles.Number plus AllowExponent under
                    // the invariant culture, inputs like "1,234.5" or "2.5E3" are accepted.
                    if (mFormatter.matches("%([\\-#+ 0]+)?(\\d+)?(\\.\\d+)?[feEgGaA].*"))// Force viewing data as float such as 2.354625465E12 instead of 2354625465449 for regex %f or %e
                    {
                        data = StringX.format(System.Globalization.CultureInfo.InvariantCulture, mFormatter, decimal.Parse(data, System.Globalization.NumberStyles.Number | System.Globalization.NumberStyles.AllowExponent, System.Globalization.CultureInfo.InvariantCulture));
                    }
                    else if (mFormatter.matches(".*%([\\-#+ 0]+)?([\\d]+)?[doxX].*"))// Force viewing data as int such as an no 'e' replacing the dot for regex %d or %e
                    {
                        // An integer conversion anywhere in the pattern, such as "Score %05d",
                        // goes from decimal to BigInteger, which drops any fraction toward zero:
                        // data "12.7" is printed as 12.
                        data = StringX.format(System.Globalization.CultureInfo.InvariantCulture, mFormatter, new System.Numerics.BigInteger(decimal.Parse(data, System.Globalization.NumberStyles.Number | System.Globalization.NumberStyles.AllowExponent, System.Globalization.CultureInfo.InvariantCulture)));
                    }
                    else
                    {
                        // Any other pattern, for instance one using %s, receives the string
                        // unchanged.
                        data = StringX.format(System.Globalization.CultureInfo.InvariantCulture, mFormatter, data);
                    }
                }
                catch (FormatException)
                {
                    // On a parse or format failure, data keeps its post-operation value, so the
                    // unformatted text is returned.
                    Log.err("Unable to format the data '" + data + "' with formatter value '" + mFormatter + "'");
                }
            }

            return data;
        }

        /// <summary>
        /// Returns true as soon as one operation in the top-level list is a
        /// FormatOperationLoopIndex, and false for a format without operations.
        /// </summary>
        public bool hasOperationLoopIndex()
        {
            bool result = false;
            if (mOperations != null)
            {
                foreach (FormatOperation operation in mOperations)
                {
                    if (operation is FormatOperationLoopIndex)
                    {
                        result = true;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Collects field ids from all operations in first-seen order, skipping null and duplicate
        /// ids. Returns null rather than an empty list when no operation supplies any field object.
        /// </summary>
        public IList<string> getFields()
        {
            IList<string> result = null;

            if (mOperations != null)
            {
                foreach (FormatOperation operation in mOperations)
                {
                    if (operation.getFields() != null)
                    {
                        foreach (OutputField field in operation.getFields())
                        {
                            if (result == null) result = new List<string>();
                            string id = field.getId();

                            if (id != null && !result.contains(id))
                            {
                                result.add(id);
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Builds a format from a shorthand id such as "UC", "TrimL3", "PadL50" or "*10". Returns
        /// null only for a null or empty id. Otherwise it returns a Format with that id even when
        /// nothing was recognised, leaving an empty chain and logged errors. Keywords are matched
        /// case-insensitively and tested in the order written, so the first matching branch wins.
        /// </summary>
        public static Format createAutoFormat(string pFormatId)
        {
            Format format = null;
            if (pFormatId != null && pFormatId.length() > 0)
            {

                format = new Format(pFormatId);

                if (pFormatId.equalsIgnoreCase("UC") || pFormatId.equalsIgnoreCase("UpperCase"))
                {
                    format.addOperation(new FormatOperationUppercase());
                }
                else if (pFormatId.equalsIgnoreCase("LC") || pFormatId.equalsIgnoreCase("LowerCase"))
                {
                    format.addOperation(new FormatOperationLowercase());
                }
                else if (pFormatId.equalsIgnoreCase("Capitalize"))
                {
                    format.addOperation(new FormatOperationCapitalize());
                }
                else if (pFormatId.equalsIgnoreCase("LoopIndex"))
                {
                    format.addOperation(new FormatOperationLoopIndex());
                }
                else if (pFormatId.equalsIgnoreCase("R") || pFormatId.equalsIgnoreCase("Round"))
                {
                    format.addOperation(new FormatOperationRound());
                }
                else if (pFormatId.equalsIgnoreCase("T") || pFormatId.equalsIgnoreCase("Trunc"))
                {
                    format.addOperation(new FormatOperationTrunc());
                }
                else if (pFormatId.toLowerCase().startsWith(FORMAT_TRIM_LEFT.toLowerCase()) && pFormatId.length() > FORMAT_TRIM_LEFT.length())
                {
                    // The length test requires text after the prefix. A bare "TrimL" therefore
                    // skips this branch and the TrimR one, and is caught by the plain Trim branch
                    // with operand "L".
                    string operand = pFormatId.substring(FORMAT_TRIM_LEFT.length());

                    format.addOperation(new FormatOperationTrim().addAttribute(XMLTags.format_trim_direction, XMLTags.format_trim_direction_left).addImplicitField(pFormatId, XMLTags.format_trim, operand));
                }
                else if (pFormatId.toLowerCase().startsWith(FORMAT_TRIM_RIGHT.toLowerCase()) && pFormatId.length() > FORMAT_TRIM_RIGHT.length())
                {
                    string operand = pFormatId.substring(FORMAT_TRIM_RIGHT.length());

                    format.addOperation(new FormatOperationTrim().addAttribute(XMLTags.format_trim_direction, XMLTags.format_trim_direction_right).addImplicitField(pFormatId, XMLTags.format_trim, operand));
                }
                else if (pFormatId.toLowerCase().startsWith(FORMAT_TRIM.toLowerCase()) && pFormatId.length() > FORMAT_TRIM.length())
                {
                    string operand = pFormatId.substring(FORMAT_TRIM.length());

                    format.addOperation(new FormatOperationTrim().addAttribute(XMLTags.format_trim_direction, XMLTags.format_trim_direction_both).addImplicitField(pFormatId, XMLTags.format_trim, operand));
                }
                else if (pFormatId.toLowerCase().startsWith("padl") && pFormatId.length() > "PadL".length() + 1)
                {
                    // The id must carry at least one max character plus a final fill character:
                    // "PadL50" gives max "5" and fill character "0". The BigIntegerUtil call only
                    // validates max and its result is discarded; a non-numeric max logs an error
                    // and adds no operation.
                    string max = pFormatId.substring("PadL".length(), pFormatId.length() - 1);
                    try
                    {
                        BigIntegerUtil.valueOf(max);
                        string fillingChar = pFormatId.substring(pFormatId.length() - 1);
                        format.addOperation(new FormatOperationPad().addAttribute(XMLTags.format_pad_direction, XMLTags.format_pad_direction_left).addAttribute(XMLTags.format_pad_max, max).addImplicitField(pFormatId, XMLTags.format_pad, fillingChar));
                    }
                    catch (FormatException)
                    {
                        Log.err("Unable to automatically decode the format id '" + pFormatId + "' as an implicit format, as '" + max + "' cannot be converted as an integer");
                    }
                }
                else if (pFormatId.toLowerCase().startsWith("padr") && pFormatId.length() > "PadR".length() + 1)
                {
                    string max = pFormatId.substring("PadR".length(), pFormatId.length() - 1);
                    try
                    {
                        BigIntegerUtil.valueOf(max);
                        string fillingChar = pFormatId.substring(pFormatId.length() - 1);
                        format.addOperation(new FormatOperationPad().addAttribute(XMLTags.format_pad_direction, XMLTags.format_pad_direction_right).addAttribute(XMLTags.format_pad_max, max).addImplicitField(pFormatId, XMLTags.format_pad, fillingChar));
                    }
                    catch (FormatException)
                    {
                        Log.err("Unable to automatically decode the format id '" + pFormatId + "' as an implicit format, as '" + max + "' cannot be converted as an integer");
                    }
                }
                else if (pFormatId.toLowerCase().startsWith("suffix") && pFormatId.length() > "Suffix".length())
                {
                    // Everything after the keyword, including its case, is kept verbatim as the
                    // suffix text; the prefix branch below works the same way.
                    string suffix = pFormatId.substring("Suffix".length());
                    format.addOperation(new FormatOperationSuffix().addImplicitField(pFormatId, XMLTags.format_suffix, suffix));
                }
                else if (pFormatId.toLowerCase().startsWith("prefix") && pFormatId.length() > "Prefix".length())
                {
                    string prefix = pFormatId.substring("Prefix".length());
                    format.addOperation(new FormatOperationPrefix().addImplicitField(pFormatId, XMLTags.format_prefix, prefix));
                }
                else if (pFormatId.length() > 1)
                {
                    // other operators
                    string firstChar = pFormatId.substring(0, 1);
                    // Remaining ids are read as an operator character followed by a number: for
                    // example, "/2.5" divides by 2.5 and ">4" shifts by 4. The operator is
                    // case-sensitive, so "d" and "D" select different divide operations.
                    string operand = pFormatId.substring(1);
                    Exception exception = null;
                    try
                    {
                        // decimal.Parse with only a format provider uses NumberStyles.Number,
                        // which accepts a sign and a decimal point but not an exponent. A failure
                        // skips the switch and is kept for the error message below.
                        decimal.Parse(operand, System.Globalization.CultureInfo.InvariantCulture);// if not a valid number abort
                                                                                                  // detect operation
                        if (firstChar != null)
                        {
                            switch (firstChar)
                            {
                                case "*":
                                    format.addOperation(new FormatOperationMultiply().addImplicitField(pFormatId, XMLTags.format_op_mul, operand));
                                    break;
                                case "/":
                                    format.addOperation(new FormatOperationDivide().addImplicitField(pFormatId, XMLTags.format_op_div, operand));
                                    break;
                                case "d":
                                    format.addOperation(new FormatOperationDivideTrunc().addImplicitField(pFormatId, XMLTags.format_op_divtrunc, operand));
                                    break;
                                case "D":
                                    format.addOperation(new FormatOperationDivideRound().addImplicitField(pFormatId, XMLTags.format_op_divround, operand));
                                    break;
                                case "-":
                                    format.addOperation(new FormatOperationSubstract().addImplicitField(pFormatId, XMLTags.format_op_decr, operand));
                                    break;
                                case "+":
                                    format.addOperation(new FormatOperationAdd().addImplicitField(pFormatId, XMLTags.format_op_incr, operand));
                                    break;
                                case "%":
                                    format.addOperation(new FormatOperationRemainder().addImplicitField(pFormatId, XMLTags.format_op_remainder, operand));
                                    break;
                                case ">":
                                    format.addOperation(new FormatOperationShift().addImplicitField(pFormatId, XMLTags.format_op_shift, operand));
                                    break;
                            }
                        }
                    }
                    catch (FormatException ex)
                    {
                        exception = ex;
                    }

                    // Reached when no operation was added: an unknown operator with a valid
                    // number, a non-numeric operand, or any other unmatched id. The whole id is
                    // then offered to FormatOperationScript.isScript before errors are logged.
                    if (format.size() <= 0)
                    {
                        if (FormatOperationScript.isScript(pFormatId))
                        {
                            format.addOperation(new FormatOperationScript().addImplicitField(pFormatId, XMLTags.format_script, pFormatId));
                        }
                        else
                        {
                            if (exception != null)
                            {
                                Log.err("Unable to automatically decode the format id '" + pFormatId + "' as an implicit format, as '" + operand + "' cannot be converted as a number");
                                Log.err(exception.Message);
                            }
                            else
                            {
                                Log.err("Unable to automatically decode the format id '" + pFormatId + "' as an implicit format");
                            }
                            // Extra hint for ids like "Trim", which is too short for the trim
                            // branches and instead fails here with operand "rim".
                            if (pFormatId.toLowerCase().Contains(FORMAT_TRIM.toLowerCase()))
                            {
                                Log.err("Are you trying to use Trim, TrimL or TrimR instead?");
                            }
                        }
                    }
                }
            }
            // Logged for every non-null result, including a format whose chain stayed empty.
            if (format != null) Log.trace("format call is implicitely defining the format itself");
            return format;
        }
    }

} // /hi2txt.wellano.hi2txt.model.format
