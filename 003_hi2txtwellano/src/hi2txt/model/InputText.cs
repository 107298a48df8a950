/*
 * Decodes a text field by reading the extracted bytes as source units, splitting each unit into
 * dst-unit-size codes in the definition's base and turning each code into characters. The
 * definition's charsets are tried in link order, and the first that matches a code supplies its
 * string. Codes that no charset matches fall back to an arithmetic mapping onto a character, using
 * the definition's ascii step and offset.
 */
using hi2txt.wellano.common.io;
using hi2txt.lang_java.io;

namespace hi2txt.wellano.hi2txt.model
{
    public class InputText : InputData
    {
        protected string mDecodedValue;

        public InputText (InputDataDefinition pDefinition) : base(pDefinition)
        {
        }

        public override object getDecodedValue()
        {
            return format(mDecodedValue);
        }

        public override bool read(byte[] pData, int pDataCursor)
        {
            return read(pData, pDataCursor, getSize());
        }

        public override bool read(byte[] pData, int pDataCursor, int pMaxSize)
        {
            bool result = true;
            if ((getId() != null)&&(pMaxSize > 0))
            {
                // Cleared only when a read actually extracts, so a skipped read keeps the previous
                // text.
                mDecodedValue = "";
                byte[] bytes = extractBytes(pData, pDataCursor, pMaxSize);
                BitInputStream bitInputStream = new BitInputStream(new ByteArrayInputStream(bytes));

                // As in InputInteger, the float bound gives a trailing partial unit its own
                // iteration.
                for (int nb=0; nb < (((float) bytes.Length) * 8)/ (mDefinition.getSrcUnitSize()); nb ++)
                {
                    int[] code = splitFromBase(bytesStreamToBigInteger(bitInputStream, mDefinition.getSrcUnitSize()), mDefinition.getDstUnitSize(), mDefinition.getBase());
                    for (int nc=0; nc < mDefinition.getDstUnitSize(); nc ++)
                    {
                        bool found = false;
                        foreach (Charset c in mDefinition.getCharsets())
                        {
                            if ((nc < code.Length)&&(c.isMatching(code[nc])))
                            {
                                string s = c.formatAsString(code[nc]);
                                // A matching charset ends the search even when it formats the code
                                // to null, in which case nothing is appended for that code.
                                found = true;
                                if (s != null)
                                {
                                    mDecodedValue = mDecodedValue + s;
                                }
                            }
                            if (found)
                            {
                                break;
                            }
                        }
                        if (!found)
                        {
                            // Fallback uses integer division: under the base-40 profile (step 1,
                            // offset 64), code 1 becomes 65, the character 'A'.
                            code[nc] = (code[nc] / mDefinition.getAsciiStep()) + mDefinition.getAsciiOffset();
                            mDecodedValue = mDecodedValue + (char) code[nc];
                        }
                    }
                }
            }
            return result;
        }
    }
}
