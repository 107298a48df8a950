/*
 * Decodes a numeric field by reading the extracted bytes as fixed-size units, converting each unit
 * from the definition's base and joining the resulting decimal digits into one BigInteger.
 * fixBadScoreValue runs first and, when the base is 16 or more, zeroes data holding a nibble above
 * 9 and marks the content broken, so read returns false. getDecodedValue passes the number through
 * the inherited format step and parses the result back into an integer.
 */
using System;
using System.Numerics;
using hi2txt.wellano.common.io;
using hi2txt.lang_java.io;
using hi2txt.lang_java.math;
using static hi2txt.wellano.hi2txt.Log;
using static hi2txt.lang_java.MyJavaExtensions;


namespace hi2txt.wellano.hi2txt.model
{
    public class InputInteger : InputData
    {
		protected BigInteger mDecodedValue;

		public InputInteger(InputDataDefinition pDefinition) : base(pDefinition)
        {
        }

        public override object getDecodedValue()
        {

            // format can yield a string that is not a plain integer: an empty result counts as 0,
            // and a non-integer one such as a decimal is logged and also gives 0.
            string decoded = format(mDecodedValue);

            try
            {
                return BigIntegerUtil.valueOf (decoded.Length > 0 ? decoded : "0");
            }
            catch (FormatException)
            {
                err("unable to convert '" + decoded + "' into an integer: is it a decimal number, perhaps resulting from a wrong division?");
            }
            return BigIntegerUtil.valueOf (0);
        }

        public override bool read(byte[] pData, int pDataCursor)
        {
            return read(pData, pDataCursor, getSize());
        }

        public override bool read(byte[] pData, int pDataCursor, int pMaxSize)
        {
            bool result = true;
            // Reset first, so a read that extracts nothing yields zero rather than the previous
            // value.
            mDecodedValue = BigInteger.Zero;
            if ((getId() != null)&&(pMaxSize > 0))
            {
                byte[] bytes = extractBytes(pData, pDataCursor, pMaxSize);
                if (bytes.Length > 0)
                {
                    bytes = fixBadScoreValue(bytes);
                    // Without a user-set unit size the whole extraction becomes one unit, e.g. 3
                    // bytes give a single 24-bit unit.
                    mDefinition.setSrcUnitSize(!mDefinition.getSrcUnitSizeUser() ? (bytes.Length * 8) : mDefinition.getSrcUnitSize());
                    BitInputStream bitInputStream = new BitInputStream(new ByteArrayInputStream(bytes));
                    // Kept as a float so a trailing partial unit still gets an iteration: 3 bytes
                    // with 16-bit units give 1.5, so the loop runs twice.
                    float elts = ((float) (bytes.Length * 8)) / (mDefinition.getSrcUnitSize());
                    for (int nb=0; nb < elts; nb ++)
                    {
                        // Digits are joined as strings without padding, so units converting to 12
                        // and then 5 give 125, not 1205.
                        BigInteger n = bytesStreamToBigInteger(bitInputStream, mDefinition.getSrcUnitSize());
                        // Each unit's digits follow those of the units before it.
                        mDecodedValue = BigIntegerUtil.valueOf(mDecodedValue.ToString() + convertFromBase(n, mDefinition.getBase()).ToString());
                    }
                }
            }
            // Once hasBrokenContent is set, for instance by fixBadScoreValue in this read, the
            // result is false even though a value was computed from the zeroed bytes.
            if (!hasBrokenContent)
            {
                return result;
            }
            else return false;
        }

        /// <summary>
        /// Checks both nibbles of every byte; a single nibble from A to F, as in 0x1A, marks the
        /// content broken, logs the bytes in hex and zeroes the whole array in place. Bases below
        /// 16 skip the check entirely.
        /// </summary>
        public byte[] fixBadScoreValue(byte[] data)
        {
            if (mDefinition.getBase() >= 16)
            {
                var convertsCorrectlyAsBase = true;
                for (int i = 0; i < data.Length; i++)
                {
                    if (((data[i] & 0x0F) >= 10)||(((data[i] >> 4) & 0x0F)>= 10))
                    {
                        convertsCorrectlyAsBase = false;
                        break;
                    }
                }
                if (!convertsCorrectlyAsBase)
                {
                    hasBrokenContent = true;
                    err("Wrong " + mDefinition.getId() + " value (0x"
                            + InputRaw.bytesToHexadecimal(data, 0, data.Length) + ") encoding detected: it can be due to a temporary corrupted .hi or nvram file");
                    for (int i = 0; i < data.Length; i++)
                    {
                        data[i] = 0;
                    }
                }
            }
            return data;
        }
    }
}
