/*
 * Provides the element and attribute names of the hi2txt XML description, grouped by section
 * (root, bitmask, charset, format, structure, output), plus static readers that pull a typed
 * attribute value from an XmlNode. Every reader fetches the raw text through
 * XMLFactory.getAttributeN and treats a null result as an absent attribute. Problems are logged
 * through Log.err, and the reader falls back to the caller's default. Presence only decides
 * whether a missing attribute is logged, and Content only decides whether the string reader
 * accepts an empty value. The format section's tag names are the ones Format.loadDescription looks
 * up as operation children.
 */
using System;

using hi2txt.wellano.common.xml;
using hi2txt.lang_common.util;
using hi2txt.lang_java;
using hi2txt.lang_java.math;

using System.Xml;




namespace hi2txt.wellano.hi2txt.model
{
    public static class XMLTags
    {

        /// <summary>
        /// Generic id attribute name and a semicolon separator; several sections below repeat "id"
        /// under their own constant, so those constants and this one hold the same text.
        /// </summary>
        public const string id = "id";
        public const string sep = ";";


        // root

        public const string root = "hi2txt";
        /// <summary>
        /// Names used with the root element: a "sameas" item and its id attribute.
        /// </summary>
        public const string root_sameas = "sameas";
        public const string root_sameas_id = "id";


        // bitmask

        public const string bitmask = "bitmask";
        /// <summary>
        /// Bitmask definitions are identified by id; their items carry a mask and a byte-completion
        /// attribute.
        /// </summary>
        public const string bitmask_id = "id";
        public const string bitmask_item = "character";
        public const string bitmask_item_mask = "mask";
        public const string bitmask_item_bytecompletion = "byte-completion";


        // charset

        public const string charset = "charset";
        /// <summary>
        /// Charset definitions are identified by id; their char items carry src and dst attributes,
        /// and a default attribute name is also defined.
        /// </summary>
        public const string charset_id = "id";
        public const string charset_item = "char";
        public const string charset_item_src = "src";
        public const string charset_item_dst = "dst";
        public const string charset_item_default = "default";

        /// <summary>
        /// Decides whether an attribute that is present but empty is acceptable. Only the
        /// six-argument readAttribute consults it; the integer and boolean readers always log an
        /// empty value as an error.
        /// </summary>
        public enum Content
        {
            EMPTY_ALLOWED,
            EMPTY_FORBIDDEN
        };

        /// <summary>
        /// Both values fall back to the default when the attribute is absent; MANDATORY only adds
        /// an error log entry and never aborts loading.
        /// </summary>
        public enum Presence
        {
            MANDATORY,
            OPTIONAL
        };

        /// <summary>
        /// Shortcut for the common case, in which an empty value is treated as an error and
        /// replaced by the default.
        /// </summary>
        public static string readAttribute(XmlNode node, string tagName, string attributeName, string pDefault, Presence pPresence)
        {
            return readAttribute(node, tagName, attributeName, pDefault, pPresence, Content.EMPTY_FORBIDDEN);
        } // /readAttribute

        /// <summary>
        /// Returns the attribute text, or pDefault when it is missing or is empty while empty is
        /// forbidden. For example, apply-to="" with EMPTY_FORBIDDEN yields pDefault and logs an
        /// error, while with EMPTY_ALLOWED the empty string is returned unchanged.
        /// </summary>
        public static string readAttribute(XmlNode node, string tagName, string attributeName, string pDefault, Presence pPresence, Content pContent)
        {
            string att = XMLFactory.getAttributeN(node, attributeName);
            if (att != null)
            {
                // Because the empty value is replaced here, callers only see an empty string when
                // they passed EMPTY_ALLOWED; pDefault itself may be null.
                if (att.isEmpty() && pContent == Content.EMPTY_FORBIDDEN)
                {
                    Log.err(tagName + " " + attributeName + " is defined but empty");
                    att = pDefault;
                }
            }
            else
            {
                // An absent OPTIONAL attribute falls back to the default without any log entry.
                if (pPresence == Presence.MANDATORY) Log.err(tagName + " must have a " + attributeName + " attribute");
                att = pDefault;
            }
            return att;
        } // /readAttribute

        /// <summary>
        /// Returns pDefault unless the attribute holds text that IntegerX.valueOf accepts. For
        /// example, size="12" gives 12, while size="abc" logs a conversion error and yields
        /// pDefault. Empty and missing values are handled as in readAttribute, but with no Content
        /// option.
        /// </summary>
        public static int readAttributeAsInteger(XmlNode node, string tagName, string attributeName, int pDefault, Presence pPresence)
        {
            string att = XMLFactory.getAttributeN(node, attributeName);
            int result = pDefault;
            if (att != null)
            {
                if (!att.isEmpty())
                {
                    try
                    {
                        // Only FormatException is caught here; any other exception type raised by
                        // the conversion reaches the caller.
                        result = IntegerX.valueOf(att);
                    }
                    catch (FormatException)
                    {
                        Log.err(tagName + " " + attributeName + " '" + att + "' cannot be converted into a valid integer");
                    }
                }
                else
                {
                    Log.err(tagName + " " + attributeName + " is defined but empty");
                }
            }
            else if (pPresence == Presence.MANDATORY)
            {
                Log.err(tagName + " must have a " + attributeName + " attribute");
            }

            return result;
        } // /readAttributeAsInteger

        /// <summary>
        /// Follows the same flow as the integer reader, except that a present, non-empty value
        /// never falls back to the default.
        /// </summary>
        public static bool readAttributeAsBoolean(XmlNode node, string tagName, string attributeName, bool pDefault, Presence pPresence)
        {
            string att = XMLFactory.getAttributeN(node, attributeName);
            bool result = pDefault;
            if (att != null)
            {
                if (!att.isEmpty())
                {
                    // Any non-empty text outside the accepted true spellings becomes false. With
                    // pDefault true, an attribute value of "on" yields false, not the default.
                    result = isAttributeTrue(att);
                }
                else
                {
                    Log.err(tagName + " " + attributeName + " is defined but empty");
                }
            }
            else if (pPresence == Presence.MANDATORY)
            {
                Log.err(tagName + " must have a " + attributeName + " attribute");
            }

            return result;
        } // /readAttributeAsBoolean

        /// <summary>
        /// The comparison is exact and case-sensitive: only "true", "yes" and "1" count, so "True",
        /// "YES" and null all give false.
        /// </summary>
        public static bool isAttributeTrue(string att)
        {
            return att != null && (att.Equals("true") || att.Equals("yes") || att.Equals("1"));
        } // /isAttributeTrue

        // Formatting

        public const string format = "format";
        /// <summary>
        /// Attributes of a format element: its id, the apply-to mode that Format.format compares
        /// against "value", and an optional printf-style formatter string.
        /// </summary>
        public const string format_id = "id";
        public const string format_apply = "apply-to";
        public const string format_apply_value = "value";
        public const string format_formatter = "formatter";

        /// <summary>
        /// Format.loadDescription collects case items into switch operations; each case carries a
        /// src value, an operator and its format, a dst and a default attribute.
        /// </summary>
        public const string format_case = "case";
        public const string format_case_src = "src";
        public const string format_case_op = "operator";
        public const string format_case_op_format = "operator-format";
        public const string format_case_dst = "dst";
        public const string format_case_default = "default";

        /// <summary>
        /// Prefix and suffix share the same empty and consume attribute names, and "postfix" is
        /// accepted as a second tag name alongside "suffix".
        /// </summary>
        public const string format_prefix = "prefix";
        public const string format_prefix_empty = "empty";
        public const string format_prefix_consume = "consume";
        public const string format_suffix = "suffix";
        public const string format_suffix_empty = "empty";
        public const string format_suffix_consume = "consume";
        public const string format_suffix2 = "postfix";
        public const string format_sum = "sum";
        public const string format_concat = "concat";
        public const string format_max = "max";
        public const string format_min = "min";
        /// <summary>
        /// Pad and trim both take a direction of right, left or both and a max attribute.
        /// Format.createAutoFormat fills these same attributes when it builds pad and trim
        /// operations from a shorthand id.
        /// </summary>
        public const string format_pad = "pad";
        public const string format_pad_direction = "direction";
        public const string format_pad_direction_right = "right";
        public const string format_pad_direction_left = "left";
        public const string format_pad_direction_both = "both";
        public const string format_pad_max = "max";
        public const string format_trim = "trim";
        public const string format_trim_direction = "direction";
        public const string format_trim_direction_right = "right";
        public const string format_trim_direction_left = "left";
        public const string format_trim_direction_both = "both";
        public const string format_trim_max = "max";

        /// <summary>
        /// Add and subtract each accept two tag names, and both spellings of each are passed to the
        /// child lookup in Format.loadDescription.
        /// </summary>
        public const string format_op_incr = "add";
        public const string format_op_incr_2 = "increment";
        public const string format_op_decr = "substract";
        public const string format_op_decr_2 = "decrement";
        public const string format_op_mul = "multiply";
        public const string format_op_div = "divide";
        public const string format_op_remainder = "remainder";
        public const string format_op_trunc = "trunc";
        public const string format_op_divtrunc = "divide_trunc";
        public const string format_op_divround = "divide_round";
        public const string format_op_round = "round";
        public const string format_op_shift = "shift";
        /// <summary>
        /// Replace takes src and dst attributes; the remaining tags in this group have no attribute
        /// constants here.
        /// </summary>
        public const string format_replace = "replace";
        public const string format_replace_src = "src";
        public const string format_replace_dst = "dst";
        public const string format_uppercase = "uppercase";
        public const string format_lowercase = "lowercase";
        public const string format_capitalize = "capitalize";
        public const string format_loopindex = "loopindex";

        public const string format_script = "script";


        /// <summary>
        /// Names used by the structure section of the description.
        /// </summary>
        public const string structure = "structure";

        public const string str_outputid = "output";

        /// <summary>
        /// File elements: the dotted constants are file extensions, while the hi and nvram
        /// constants are location names. Two constants hold the same "nvram" text.
        /// </summary>
        public const string str_file = "file";
        public const string str_file_hi = ".hi";
        public const string str_file_nv = ".nv";
        public const string str_file_hi_loc = "hi";
        public const string str_file_nv_loc = "nvram";
        public const string str_file_nvram = "nvram";

        /// <summary>
        /// Check elements, with definition and size attributes.
        /// </summary>
        public const string str_check = "check";
        public const string str_check_def = "definition";
        public const string str_check_size = "size";

        /// <summary>
        /// Element attributes: type takes int, text or raw, decoding-profile takes one of the
        /// listed profiles, and endianness takes big_endian or little_endian.
        /// </summary>
        public const string str_element = "elt";
        public const string str_element_type = "type";
        public const string str_element_type_int = "int";
        public const string str_element_type_txt = "text";
        public const string str_element_type_raw = "raw";
        public const string str_element_profile = "decoding-profile";
        public const string str_element_profile_b40 = "base-40";
        public const string str_element_profile_b32 = "base-32";
        public const string str_element_profile_bcd = "bcd";
        public const string str_element_profile_bcd_le = "bcd-le";
        public const string str_element_size = "size";
        public const string str_element_id = "id";
        public const string str_element_endian = "endianness";
        public const string str_element_endian_big = "big_endian";
        public const string str_element_endian_little = "little_endian";
        public const string str_element_swapskiporder = "swap-skip-order";
        /// <summary>
        /// Values named for byte-skip are odd, even, or one of fifteen four-character patterns of 0
        /// and 1.
        /// </summary>
        public const string str_element_byteskip = "byte-skip";
        public const string str_element_bytetrim = "byte-trim";
        public const string str_element_bytetrunc = "byte-trunc";
        public const string str_element_byteskip_odd = "odd";
        public const string str_element_byteskip_even = "even";
        public const string str_element_byteskip_0001 = "0001";
        public const string str_element_byteskip_0010 = "0010";
        public const string str_element_byteskip_0011 = "0011";
        public const string str_element_byteskip_0100 = "0100";
        public const string str_element_byteskip_0101 = "0101";
        public const string str_element_byteskip_0110 = "0110";
        public const string str_element_byteskip_0111 = "0111";
        public const string str_element_byteskip_1000 = "1000";
        public const string str_element_byteskip_1001 = "1001";
        public const string str_element_byteskip_1010 = "1010";
        public const string str_element_byteskip_1011 = "1011";
        public const string str_element_byteskip_1100 = "1100";
        public const string str_element_byteskip_1101 = "1101";
        public const string str_element_byteskip_1110 = "1110";
        public const string str_element_byteskip_1111 = "1111";
        /// <summary>
        /// Nibble-skip has its own odd and even value constants.
        /// </summary>
        public const string str_element_nibbleskip = "nibble-skip";
        public const string str_element_nibbleskip_odd = "odd";
        public const string str_element_nibbleskip_even = "even";
        public const string str_element_nibbletrim = "nibble-trim";
        public const string str_element_byteswap = "byte-swap";
        public const string str_element_bitswap = "bit-swap";
        public const string str_element_tableindex = "table-index";
        public const string str_element_tableindexformat = "table-index-format";
        public const string str_element_format = "format";
        public const string str_element_charset = "charset";
        public const string str_element_bitmask = "bitmask";
        public const string str_element_base = "base";
        public const string str_element_srcunitsize = "src-unit-size";
        public const string str_element_dstunitsize = "dst-unit-size";
        public const string str_element_asciioffset = "ascii-offset";
        public const string str_element_asciistep = "ascii-step";

        /// <summary>
        /// Loop attributes: start, step and count, bytes to skip at either end, and a table-index
        /// attribute whose reserved values follow.
        /// </summary>
        public const string str_loop = "loop";
        public const string str_loop_start = "start";
        public const string str_loop_step = "step";
        public const string str_loop_count = "count";
        public const string str_loop_skip_first = "skip-first-bytes";
        public const string str_loop_skip_last = "skip-last-bytes";
        public const string str_loop_index = "table-index";

        /// <summary>
        /// Reserved table-index values for loops; column mappings join their parts with ":" and use
        /// the names index_from_value or value_from_index.
        /// </summary>
        public const string str_loop_index_idx = "loop_index";
        public const string str_loop_index_reverse = "loop_reverse_index";
        public const string str_loop_index_value = "itself";
        public const string str_loop_index_prev = "last";

        public const string str_loop_index_col_sep = ":";
        public const string str_loop_index_col_v2i = "index_from_value";
        public const string str_loop_index_col_i2v = "value_from_index";
        

        /// <summary>
        /// Output section with txt, field and table items; output_id and output_attr_id both hold
        /// the text "id".
        /// </summary>
        public const string output = "output";
        public const string output_id = "id";
        public const string output_attr_id = "id";
        public const string output_text = "txt";
        public const string output_field = "field";

        public const string output_tbl_column = "column";

        /// <summary>
        /// Table attributes: sort with asc or desc, plus sort-order and sort-format, line-ignore
        /// values joined with ":" plus an operator, and a maximum line count.
        /// </summary>
        public const string output_tbl = "table";
        public const string output_tbl_id = "id";
        public const string output_tbl_sort = "sort";
        public const string output_tbl_sort_asc = "asc";
        public const string output_tbl_sort_desc = "desc";
        public const string output_tbl_sortorder = "sort-order";
        public const string output_tbl_sortformat = "sort-format";
        public const string output_tbl_lineignore = "line-ignore";
        public const string output_tbl_lineignore_sep = ":";
        public const string output_tbl_lineignore_op = "line-ignore-operator";
        public const string output_tbl_linemax = "lines-max";

        /// <summary>
        /// Display levels: always, extra or debug.
        /// </summary>
        public const string output_display = "display";
        public const string output_display_always = "always";
        public const string output_display_extra = "extra";
        public const string output_display_debug = "debug";

        /// <summary>
        /// Special src values: index and unsorted_index.
        /// </summary>
        public const string output_src = "src";
        public const string output_src_index = "index";
        public const string output_src_unsorted_index = "unsorted_index";

    } // /XMLTags

} // /hi2txt.wellano.hi2txt.model
