/*
 * Keeps a field as an uppercase hexadecimal string of its extracted bytes, two characters per
 * byte, with no base conversion or charsets; InputInteger also uses bytesToHexadecimal in its
 * error message.
 */
using System.Text;

using static hi2txt.lang_java.MyJavaExtensions;

namespace hi2txt.wellano.hi2txt.model
{
    public class InputRaw : InputData
    {
        protected string mDecodedValue;

        static protected char[] mHexaString = {'0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F'};

        public InputRaw(InputDataDefinition pDefinition) : base(pDefinition)
        {
        }

        public override object getDecodedValue()
        {
            return mDecodedValue;
        }

        public override bool read(byte[] pData, int pDataCursor)
        {
            return read(pData, pDataCursor, getSize());
        }

        public override bool read(byte[] pData, int pDataCursor, int pMaxSize)
        {
            bool result = true;
            // When the id is null or pMaxSize is not positive, mDecodedValue keeps what it held
            // before, which is null if nothing was ever read.
            if ((getId() != null)&&(pMaxSize > 0))
            {
                byte[] bytes = extractBytes(pData, pDataCursor, pMaxSize);
                mDecodedValue = bytesToHexadecimal(bytes, 0, bytes.Length);
            }
            return result;
        }

        /// <summary>
        /// Example: bytes 0x0F and 0xA0 give '0FA0'; a null array gives an empty string.
        /// </summary>
        public static string bytesToHexadecimal(byte[] pBytes, int pBytesOffset, int pBytesLength)
        {
            if (pBytes == null)
            {
                return "";
            }

            StringBuilder s = new StringBuilder(pBytesLength * 2);
            int high;
            for (int i = pBytesOffset; i < (pBytesOffset + pBytesLength); i++)
            {
                // Masking gives 0 to 255, so shifting right by 4 yields the high nibble's index
                // into mHexaString and & 0x0f the low one.
                high = pBytes[i] & 0xff;

                append(s, mHexaString[high >>> 4]);
                append(s, mHexaString[high & 0x0f]);
            }

            return s.ToString();
        }
    }
}
