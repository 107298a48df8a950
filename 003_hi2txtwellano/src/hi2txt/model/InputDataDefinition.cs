/*
 * Parses one element's attributes into a decoding recipe that InputInteger, InputRaw and InputText
 * consult while turning extracted bytes into values. read builds the object in a fixed order. The
 * type sets a default base, then a decoding profile presets several fields, and the explicit
 * attributes read afterwards override those presets. Moving an attribute read before the profile
 * switch would therefore change which value wins. Charset ids are resolved through linkCharset,
 * which may add bracket-sized clones to the shared charset dictionary passed in. After read the
 * object is used through getters, and also through setSize, setSrcUnitSize and linkCharset, which
 * change it.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Text.RegularExpressions;

using hi2txt.wellano.common.xml;
using hi2txt.wellano.hi2txt.model.format;
using hi2txt.lang_common.util;
using hi2txt.lang_java;
using hi2txt.lang_java.nio;

using static hi2txt.lang_java.MyJavaExtensions;
using static hi2txt.wellano.hi2txt.Log;
using static hi2txt.wellano.hi2txt.model.XMLTags;
using static hi2txt.lang_common.util.StringX;
using static hi2txt.lang_java.util.regex.Matcher;

namespace hi2txt.wellano.hi2txt.model
{
    public class InputDataDefinition
    {
        /// <summary>
        /// Decoding kind: 'raw' unless the type attribute overrides it; 'int' and 'text' also lower
        /// the default base to 10.
        /// </summary>
        public string mType = "raw";
        /// <summary>
        /// Names of the byte, nibble and bitmask transformation steps, in order; read fills it with
        /// nine names and swap-skip-order can only reorder them, never add or drop one.
        /// </summary>
        protected List<string> mSwapSkipOrder = new List<string>();
        /// <summary>
        /// True once a profile or the src-unit-size attribute has fixed the unit size; while false,
        /// InputInteger replaces mSrcUnitSize on every read with the full extracted length in bits.
        /// </summary>
        protected bool mSrcUnitSizeUser;
        protected string mNibbleSkip;
        protected string mNibbleTrim;
        /// <summary>
        /// Bits per source unit fed to base conversion: 8 by default, 16 under the base-40 and
        /// base-32 profiles.
        /// </summary>
        protected int mSrcUnitSize = 8;
        protected int mSize;
        protected string mId;
        /// <summary>
        /// Default 16 for raw, 10 for int and text, then the profile's base, then the base
        /// attribute, each later one winning.
        /// </summary>
        protected int mBase = 16;
        /// <summary>
        /// Number of codes each source unit is split into by InputText; 3 under the base-40 and
        /// base-32 profiles.
        /// </summary>
        protected int mDstUnitSize = 1;
        protected string mByteSkip;
        protected ByteOrder mEndianness = ByteOrder.BIG_ENDIAN;
        protected string mByteTrim;
        protected string mByteTrunc;
        /// <summary>
        /// Stays 1 when no byte-swap attribute is given.
        /// </summary>
        protected int mByteSwap = 1;
        protected bool mBitSwap;
        /// <summary>
        /// After read this is never null or empty: it holds the attribute value, 'loop_index'
        /// inside a loop, or '0'.
        /// </summary>
        protected string mTableIndex;
        protected List<Format> mTableIndexFormats = new List<Format>();
        protected List<Format> mFormats = new List<Format>();
        /// <summary>
        /// Group 1 is the charset name, group 2 the first signed number and group 3 the optional
        /// second, so 'name[3]' leaves group 3 empty.
        /// </summary>
        private const string PATTERN_CHARSET = @"(.+)\[(\-?\d+),?(\-?\d+)?\]";
        protected List<Charset> mCharsets = new List<Charset>();
        protected string mBitmaskId;
        protected Bitmask mBitmask;
        /// <summary>
        /// InputText maps a code that no charset matches to the character code / mAsciiStep +
        /// mAsciiOffset, with integer division.
        /// </summary>
        protected int mAsciiStep = 1;
        protected int mAsciiOffset;

        public static InputDataDefinition read(XmlNode xml, bool pIsInLoop, IDictionary<string, Charset> pCharsets, IDictionary<string, Bitmask> pBitmasks, IDictionary<string, wellano.hi2txt.model.format.Format> pFormats, XmlNode pRoot)
        {
            InputDataDefinition idd = new InputDataDefinition();

            idd.mType = XMLFactory.getAttributeN(xml, "type") ?? idd.mType;
            // Runs before the profile switch, so a base-40 or base-32 profile still replaces the
            // base of 10 set here.
            switch (idd.mType)
            {
            case "int":
            case "text":
                {
                    idd.mBase = 10;
                }
                break;
            }

            idd.mSwapSkipOrder = new List<string>();
            idd.mSwapSkipOrder.add("byte-swap");
            idd.mSwapSkipOrder.add("bit-swap");
            idd.mSwapSkipOrder.add("byte-skip");
            idd.mSwapSkipOrder.add("endianness");
            idd.mSwapSkipOrder.add("byte-trunc");
            idd.mSwapSkipOrder.add("byte-trim");
            idd.mSwapSkipOrder.add("nibble-skip");
            idd.mSwapSkipOrder.add("nibble-trim");
            idd.mSwapSkipOrder.add("bitmask");

            string decodingProfile = XMLFactory.getAttributeN(xml, "decoding-profile");
            switch (decodingProfile)
            {
            case "base-40":
                idd.mSrcUnitSize = 16;
                idd.mBase = 40;
                idd.mDstUnitSize = 3;
                idd.mAsciiOffset = 64;
                idd.mSrcUnitSizeUser = true;
                break;
            case "base-32":
                idd.mSrcUnitSize = 16;
                idd.mBase = 32;
                idd.mDstUnitSize = 3;
                idd.mAsciiOffset = 64;
                idd.mSrcUnitSizeUser = true;
                break;
            case "bcd":
                idd.mNibbleSkip = "odd";
                idd.mBase = 16;
                break;
            case "bcd-le":
                idd.mEndianness = ByteOrder.LITTLE_ENDIAN;
                idd.mNibbleSkip = "odd";
                idd.mBase = 16;
                break;
            }

            // Each listed known name is removed and appended, so listed names end up last in the
            // given order: 'endianness;byte-swap' leaves the other seven in default order followed
            // by endianness, then byte-swap. Unknown names are ignored and a repeated name is
            // moved again.
            string pSwapSkipOrder = readAttribute(xml, "elt", "swap-skip-order", null, Presence.OPTIONAL);
            if (pSwapSkipOrder != null)
            {
                foreach (string s in pSwapSkipOrder.split(";"))
                {
                    if (idd.mSwapSkipOrder.Remove(s))
                    {
                        idd.mSwapSkipOrder.Add(s);
                    }
                }
            }

            idd.mSize = readAttributeAsInteger(xml, "elt", "size", idd.mSize, Presence.MANDATORY);
            idd.mId = XMLFactory.getAttributeN(xml, "id");

            // Only these two spellings are recognised; any other value, or none, keeps big endian
            // or the little endian set by the bcd-le profile.
            string strEndianness = XMLFactory.getAttributeN(xml, "endianness");
            switch (strEndianness)
            {
            case "big_endian":
                idd.mEndianness = ByteOrder.BIG_ENDIAN;
                break;
            case "little_endian":
                idd.mEndianness = ByteOrder.LITTLE_ENDIAN;
                break;
            }

            string byteSkip = XMLFactory.getAttributeN(xml, "byte-skip");
            if (byteSkip != null)
            {
                // Accepts odd, even, any four-digit pattern from 0001 to 1111, or anything
                // starting with 0x; 0000 and every other value is logged as an error and leaves
                // mByteSkip null.
                if ((byteSkip.equals("odd"))||(byteSkip.equals("even"))||
                    (byteSkip.equals("0001"))||(byteSkip.equals("0010"))||
                    (byteSkip.equals("0011"))||(byteSkip.equals("0100"))||
                    (byteSkip.equals("0101"))||(byteSkip.equals("0110"))||
                    (byteSkip.equals("0111"))||(byteSkip.equals("1000"))||
                    (byteSkip.equals("1001"))||(byteSkip.equals("1010"))||
                    (byteSkip.equals("1011"))||(byteSkip.equals("1100"))||
                    (byteSkip.equals("1101"))||(byteSkip.equals("1110"))||
                    (byteSkip.equals("1111"))||(byteSkip.startsWith("0x")))
                        idd.mByteSkip = byteSkip;
                else
                    err("elt byte-skip attribute '" + byteSkip + "' is invalid (must be 'even', 'odd', '0001', '0010'"
                                + ", '0011', '0100', '0101'"
                                + ", '0110', '0111', '1000'"
                                + ", '1001', '1010', '1011'"
                                + ", '1100', '1101', '1110'"
                                + ", '1111', '0xAB'");
            }

            idd.mByteTrunc = readAttribute(xml, "elt", "byte-trunc", idd.mByteTrunc, Presence.OPTIONAL);
            idd.mByteTrim = readAttribute(xml, "elt", "byte-trim", idd.mByteTrim, Presence.OPTIONAL);

            string pNibbleSkip = XMLFactory.getAttributeN(xml, "nibble-skip");
            // The literal string 'null' counts as absent, so it does not clear the 'odd' set by
            // the bcd profiles.
            if (pNibbleSkip != null && !pNibbleSkip.equals("null"))
            {
                idd.mNibbleSkip = pNibbleSkip;
            }
            idd.mNibbleTrim = readAttribute(xml, "elt", "nibble-trim", idd.mNibbleTrim, Presence.OPTIONAL);

            idd.mByteSwap = readAttributeAsInteger(xml, "elt", "byte-swap", idd.mByteSwap, Presence.OPTIONAL);
            idd.mBitSwap = readAttributeAsBoolean(xml, "elt", "bit-swap", idd.mBitSwap, Presence.OPTIONAL);

            idd.mTableIndex = XMLFactory.getAttributeN(xml, "table-index");
            if ((idd.mTableIndex == null)||(idd.mTableIndex.isEmpty()))
            {
                if (pIsInLoop)
                {
                    idd.mTableIndex = "loop_index";
                }
                else
                {
                    idd.mTableIndex = "0";
                }
            }

            // Two separate lists are filled: table-index-format attributes go to
            // mTableIndexFormats and format attributes to mFormats.
            OutputField.loadFormats(xml, "elt", pFormats, idd.mTableIndexFormats, "table-index-format", pRoot);
            OutputField.loadFormats(xml, "field", pFormats, idd.mFormats, "format", pRoot);

            // Several charsets may be listed with ';' between them; they are linked in that order,
            // which InputText uses as match priority. Nothing is linked when no dictionary is
            // supplied.
            string pCharset = readAttribute(xml, "elt", "charset", null, Presence.OPTIONAL);
            if (pCharset != null && !pCharset.isEmpty() && pCharsets != null)
            {
                foreach (string s in pCharset.split(";"))
                {
                    idd.linkCharset(s, pCharsets);
                }
            }

            // mBitmask stays null when the bitmask attribute is absent or no bitmask dictionary is
            // supplied.
            idd.mBitmaskId = readAttribute(xml, "elt", "bitmask", null, Presence.OPTIONAL);
            if ((idd.mBitmaskId != null)&&(pBitmasks != null))
            {
                idd.mBitmask = pBitmasks[valueOf(idd.mBitmaskId)];
            }

            // Read after the type and profile defaults, so an explicit base wins over both.
            idd.mBase = readAttributeAsInteger(xml, "elt", "base", idd.mBase, Presence.OPTIONAL);

            String strSrcUnitSize = XMLFactory.getAttributeN(xml, "src-unit-size");
            // An empty value is reported here, but the parse below is still attempted.
            if ((strSrcUnitSize != null) && (strSrcUnitSize.isEmpty()))
            {
                err("elt src-unit-size attribute is invalid (empty)");
            }

            if (strSrcUnitSize != null)
            {
                try
                {
                    // A value that fails to parse is logged and leaves both the size and the user
                    // flag as the profile or default set them.
                    idd.mSrcUnitSize = IntegerX.valueOf(strSrcUnitSize);
                    idd.mSrcUnitSizeUser = true;
                }
                catch (FormatException nfe)
                {
                    err(nfe.Message);
                    printStackTrace(nfe);
                }
            }

            // Like base, these override the profile presets because they are read last.
            idd.mDstUnitSize = readAttributeAsInteger(xml, "elt", "dst-unit-size", idd.mDstUnitSize, Presence.OPTIONAL);

            idd.mAsciiOffset = readAttributeAsInteger(xml, "elt", "ascii-offset", idd.mAsciiOffset, Presence.OPTIONAL);
            idd.mAsciiStep = readAttributeAsInteger(xml, "elt", "ascii-step", idd.mAsciiStep, Presence.OPTIONAL);
            return idd;
        }

        /// <summary>
        /// A plain id is looked up directly. An id written as name[a,b] or name[a] reuses a clone
        /// registered under "name_a_b", and creates and registers that clone on first use. Both
        /// numbers may be negative, and name[0,0] behaves as a plain lookup of name.
        /// An id that is not found adds nothing.
        /// </summary>
        public void linkCharset(string pCharsetId, IDictionary<string, Charset> pCharsets)
        {
            Charset c = null;
            // Bracketed ids go through PATTERN_CHARSET to get the base name and sizes; any other
            // id is a plain dictionary lookup.
            if (pCharsetId.matches(".+\\[.+\\]"))
            {
                MatchCollection m = (System.Text.RegularExpressions.Regex.Matches(pCharsetId, PATTERN_CHARSET));
                if (matches(m))
                {
                    string id = m[0].Groups[1].Value;
                    int size1 = 0;
                    if (groupCount(m) > 1)
                    {
                        string len1 = group(m, 2);
                        if (len1 != null && !len1.isEmpty())
                        {
                            size1 = IntegerX.valueOf(len1);
                        }
                    }
                    int size2 = 0;
                    if (groupCount(m) > 2)
                    {
                        string len2 = group(m, 3);
                        if (len2 != null && !len2.isEmpty())
                        {
                            size2 = IntegerX.valueOf(len2);
                        }
                    }

                    // When both sizes are zero, the id is looked up as it is.
                    if ((size1 != 0) || (size2 != 0))
                    {
                        // Example: 'digits[2,-1]' gives id 'digits', size1 2 and size2 -1, so the
                        // key tried first is 'digits_2_-1'; 'digits[4]' tries 'digits_4_0'.
                        c = get(pCharsets, id + "_" + size1 + "_" + size2);
                        if (c == null)
                        {
                            // On a miss the base charset is cloned with both sizes; the clone
                            // keeps the bracketed id as its raw id and is stored in the shared
                            // dictionary under its own id, so later calls with the same dictionary
                            // can reuse it.
                            c = get(pCharsets, id);
                            if (c != null)
                            {
                                c = c.clone(size1, size2);
                                if (c != null)
                                {
                                    c.setRawId(pCharsetId);
                                    pCharsets[c.getId()] = c;
                                }
                            }
                            else
                            {
                                // Only a missing base charset is reported; a plain id that is not
                                // found, or a clone that comes back null, is skipped silently.
                                err("Unable to find pre-defined charset '" + pCharsetId + '\'');
                            }
                        }
                    }
                    else
                    {
                        c = get(pCharsets, id);
                    }
                }
            }
            else
            {
                c = get(pCharsets, pCharsetId);
            }
            if (c != null)
            {
                // Charsets accumulate in call order, and linking the same charset twice adds it
                // twice.
                mCharsets.add(c);
            }
        }

        public int getSize()
        {
            return mSize;
        }

        public void setSize(int pSize)
        {
            this.mSize = pSize;
        }

        public string getId()
        {
            return mId;
        }

        public string getTableIndex()
        {
            return mTableIndex;
        }

        public List<Format> getTableIndexFormats()
        {
            return mTableIndexFormats;
        }

        public List<Format> getFormats()
        {
            return mFormats;
        }

        /// <summary>
        /// Returns the live list, so a caller's changes alter this definition.
        /// </summary>
        public List<string> getSwapSkipOrder()
        {
            return mSwapSkipOrder;
        }

        public int getByteSwap()
        {
            return mByteSwap;
        }

        public bool getBitSwap()
        {
            return mBitSwap;
        }

        public string getByteSkip()
        {
            return mByteSkip;
        }

        public ByteOrder getEndianness()
        {
            return mEndianness;
        }

        public string getByteTrim()
        {
            return mByteTrim;
        }

        public string getByteTrunc()
        {
            return mByteTrunc;
        }

        public string getNibbleSkip()
        {
            return mNibbleSkip;
        }

        public string getNibbleTrim()
        {
            return mNibbleTrim;
        }

        public Bitmask getBitmask()
        {
            return mBitmask;
        }

        public int getSrcUnitSize()
        {
            return mSrcUnitSize;
        }

        /// <summary>
        /// InputInteger calls this on every read and, when mSrcUnitSizeUser is false, stores the
        /// latest extracted bit length here.
        /// </summary>
        public void setSrcUnitSize(int size)
        {
            mSrcUnitSize = size;
        }

        public bool getSrcUnitSizeUser()
        {
            return mSrcUnitSizeUser;
        }

        public int getDstUnitSize()
        {
            return mDstUnitSize;
        }

        public int getBase()
        {
            return mBase;
        }

        /// <summary>
        /// Returns the live list in link order; InputText tries the charsets in exactly this order.
        /// </summary>
        public List<Charset> getCharsets()
        {
            return mCharsets;
        }

        public int getAsciiStep()
        {
            return mAsciiStep;
        }

        public int getAsciiOffset()
        {
            return mAsciiOffset;
        }

        public string getType()
        {
            return mType;
        }
    }
}
