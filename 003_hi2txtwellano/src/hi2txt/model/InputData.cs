/*
 * Base class for one decodable element of binary input. It keeps the element's definition, creates
 * the int, text or raw reader named by its type, and supplies the static byte helpers those
 * readers use. extractBytes cuts the element's bytes out of the data at a cursor and runs them
 * through the swap, skip, trim, truncate and mask steps in the order the definition lists. Decoded
 * values become text by chaining the definition's formats, and setSize lets the real extracted
 * length replace the defined size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using hi2txt.wellano.common.io;
using hi2txt.wellano.common.utils;
using hi2txt.lang_common.io;
using hi2txt.lang_common.math;
using hi2txt.lang_common.util;
using hi2txt.lang_java;
using hi2txt.lang_java.io;
using hi2txt.lang_java.nio;
using static hi2txt.lang_java.util.Arrays;
using BigInteger = System.Numerics.BigInteger;

namespace hi2txt.wellano.hi2txt.model {
	public abstract class InputData {
		/// <summary>
		/// A value of -1 means no override, so getSize falls back to the definition's size.
		/// </summary>
		protected int mForcedSize = -1;

		protected InputDataDefinition mDefinition;

		public bool hasBrokenContent;

		public InputData(InputDataDefinition pDefinition) {
			mDefinition = pDefinition;
		}

		/// <summary>
		/// Any type other than "int", "text" or "raw" yields null.
		/// </summary>
		public static InputData create(InputDataDefinition pDefinition) {
			switch (pDefinition.mType) {
			case "int":
				return new InputInteger(pDefinition);
			case "text":
				return new InputText(pDefinition);
			case "raw":
				return new InputRaw(pDefinition);
			}
			return null;
		}

		public abstract object getDecodedValue();

		public int getDecodedValueAsInt() {
			return IntegerX.objectToInt(getDecodedValue());
		}

		public string getId() {
			return mDefinition.getId();
		}

		public int getSize() {
			return (mForcedSize == -1) ? mDefinition.getSize() : mForcedSize;
		}

		public void setSize(int pSize) {
			mForcedSize = pSize;
		}

		public string getTableIndex() {
			return mDefinition.getTableIndex();
		}

		/// <summary>
		/// Runs the index through the table-index formats and parses the text back to an int. If
		/// that text is not a number, the error is logged and the index is returned unchanged.
		/// </summary>
		public int tableIndexFormat(int i) {
			string tableIndexTemp = format(i, mDefinition.getTableIndexFormats());
			try {
				return IntegerX.valueOf(tableIndexTemp);
			} catch (FormatException e) {
				Log.err("elt '" + getId() + "':" + e.Message);
				Log.printStackTrace(e);
			}
			return i;
		}

		public abstract bool read(byte[] pData, int pDataCursor);

		public abstract bool read(byte[] pData, int pDataCursor, int pSize);

		public string format(object o) {
			return format(o, mDefinition.getFormats());
		}

		/// <summary>
		/// Formats are chained: the first receives o, and each later one receives the previous
		/// result. With no formats, null becomes an empty string.
		/// </summary>
		public static string format(object o, IList<format.Format> pFormats) {
			string decodedVal = null;
			bool first = true;
			if (pFormats != null && pFormats.size() > 0) {
				foreach (format.Format format in pFormats) {
					decodedVal = format.format(first ? o : decodedVal, null, 0, 0);
					first = false;
				}
			} else {
				decodedVal = o != null ? StringX.valueOf(o) : "";
			}
			return decodedVal;
		}

		public bool hasFormatOperationLoopIndex() {
			bool res = false;
			List<format.Format> pFormats = mDefinition.getFormats();
			if (pFormats != null && pFormats.size() > 0) {
				foreach (format.Format format in pFormats) {
					if (format.hasOperationLoopIndex()) {
						res = true;
						break;
					}
				}
			}
			return res;
		}

		/// <summary>
		/// Ids are separated by ";" and looked up in pInputFormatsDefinition; unknown ids are
		/// logged and skipped. Returns null, not an empty list, when no id resolves.
		/// </summary>
		protected static List<format.Format> getFormatsFromIds(string pNodeParentName, string pFormatTag, string pFormatIds, IDictionary<string, format.Format> pInputFormatsDefinition, System.Xml.XmlNode pRoot) {
			List<format.Format> res = null;
			if (pFormatIds != null) {
				string[] fmtIds = pFormatIds.split(";");
				foreach (string fmtId in fmtIds) {
					bool hasError = false;
					if (pInputFormatsDefinition != null) {
						format.Format fmt = MyJavaExtensions.get(pInputFormatsDefinition, StringX.valueOf(fmtId));
						if (fmt != null) {
							if (res == null) {
								res = new List<format.Format>();
							}
							res.add(fmt);
						} else {
							hasError = true;
						}
					} else {
						hasError = true;
					}
					if (hasError) {
						Log.err(pNodeParentName + " " + pFormatTag + " attribute is invalid (the specified value '" + fmtId + "' is unknown)");
					}
				}
			}
			return res;
		}

		/// <summary>
		/// Clips the length to what remains after offset: with 10 bytes, offset 8 and length 4, it
		/// returns the 2 bytes at indexes 8 and 9.
		/// </summary>
		public static byte[] getBytesRange(byte[] data, int offset, int length) {
			return copyOfRange(data, offset, offset + Math.Min(length, data.Length - offset));
		}

		/// <summary>
		/// Keeps the bytes for which the skip rule holds. In the four-character patterns each "1"
		/// marks a kept position in every group of four, leftmost first, so "1000" keeps indexes 0,
		/// 4 and 8. "odd" keeps odd indexes, so {A,B,C,D,E,F} gives {B,D,F}, and "even" keeps the
		/// rest. A "0x.." value drops every byte equal to it, null keeps all, and any other value
		/// keeps none.
		/// </summary>
		public static byte[] bytesSkip(byte[] data, string skip) {
			byte[] ret = new byte[data.Length];
			int j = 0;

			for (int i = 0; i < data.Length; i++) {
				if (skip == null || (skip.equals("odd") && (i + 1) % 2 == 0)
						|| (skip.equals("even") && (i + 1) % 2 != 0)
						|| (skip.equals("0001") && i % 4 == 3)
						|| (skip.equals("0010") && i % 4 == 2)
						|| (skip.equals("0011") && (i % 4 == 2 || i % 4 == 3))
						|| (skip.equals("0100") && i % 4 == 1)
						|| (skip.equals("0101") && (i % 4 == 1 || i % 4 == 3))
						|| (skip.equals("0110") && (i % 4 == 1 || i % 4 == 2))
						|| (skip.equals("0111") && (i % 4 == 1 || i % 4 == 2 || i % 4 == 3))
						|| (skip.equals("1000") && i % 4 == 0)
						|| (skip.equals("1001") && (i % 4 == 0 || i % 4 == 3))
						|| (skip.equals("1010") && (i % 4 == 0 || i % 4 == 2))
						|| (skip.equals("1011") && (i % 4 == 0 || i % 4 == 2 || i % 4 == 3))
						|| (skip.equals("1100") && (i % 4 == 0 || i % 4 == 1))
						|| (skip.equals("1101") && (i % 4 == 0 || i % 4 == 1 || i % 4 == 3))
						|| (skip.equals("1110") && (i % 4 == 0 || i % 4 == 1 || i % 4 == 2))
						|| (skip.equals("1111") && (i % 4 == 0 || i % 4 == 1 || i % 4 == 2 || i % 4 == 3))
						|| (skip.startsWith("0x") && skipAsByte(skip) != data[i])) {
					if (i < data.Length) {
						ret[j] = data[i];
						j++;
					}
				}
			}
			return copyOf(ret, j);
		}

		/// <summary>
		/// Drops only leading bytes equal to the skip value; once another byte is copied, trimOnly
		/// keeps every later byte. {00,00,12,00} with "0x00" gives {12,00}.
		/// </summary>
		public static byte[] bytesTrim(byte[] data, string skip) {
			byte[] ret = new byte[data.Length];
			int j = 0;
			bool trimOnly = false;
			for (int i = 0; i < data.Length; i++) {
				if (trimOnly || skip == null || (skipAsByte(skip) != data[i])) {
					if (i < data.Length) {
						ret[j] = data[i];
						j++;
						trimOnly = true;
					}
				}
			}
			return copyOf(ret, j);
		}

		/// <summary>
		/// Copies bytes up to, but not including, the first one equal to the trunc value:
		/// {41,42,00,43} with "0x00" gives {41,42}.
		/// </summary>
		public static byte[] bytesTrunc(byte[] data, string trunc) {
			byte[] ret = new byte[data.Length];
			int j = 0;
			for (int i = 0; i < data.Length; i++) {
				if (trunc != null && skipAsByte(trunc) == data[i]) {
					break;
				}
				if (i < data.Length) {
					ret[j] = data[i];
					j++;
				}
			}
			return copyOf(ret, j);
		}

		/// <summary>
		/// Parses the hex digits after "0x" and keeps the low eight bits; a value without "0x"
		/// gives 0.
		/// </summary>
		private static byte skipAsByte(string pSkip) {
			if (pSkip.startsWith("0x")) {
				return (byte)IntegerX.parseInt(pSkip.replaceFirst("0x", ""), 16);
			}
			return 0;
		}

		/// <summary>
		/// Builds an eight-character mask for each data byte, "00001111" for "odd" and "11110000"
		/// for "even", and applies it through Bitmask. Any other value returns the data unchanged.
		/// </summary>
		public static byte[] nibbleSkip(byte[] data, string skip) {
			//generate the skipMask nibble mask from the 'skip' argument
			string skipMask = "";
			if (skip.equals("odd")) {
				for (int i = 0; i < data.Length; i++) {
					skipMask += "00001111";
				}
			} else if (skip.equals("even")) {
				for (int i = 0; i < data.Length; i++) {
					skipMask += "11110000";
				}
			}

			Bitmask skippingBitmask;

			// Compute the mask from the skip mask.
			if (skipMask.length() > 0) {
				skippingBitmask = new Bitmask(skipMask);

				// Apply the mask
				data = skippingBitmask.format(data);
			}

			return data;
		}

		/// <summary>
		/// Repeats the last digit, so a single-nibble value such as "0xF" becomes the byte "0xFF".
		/// Leading whole bytes of that value are trimmed, and then a matching high nibble in the
		/// first remaining byte is cleared: {FF,F1,23} gives {F1,23} and then {01,23}.
		/// </summary>
		public static byte[] nibbleTrim(byte[] data, string trim) {
			trim = trim + (trim == null || trim.isEmpty() ? trim : trim.charAt(trim.length() - 1).ToString());
			byte[] res = bytesTrim(data, trim);
			if (trim != null && res != null && res.Length > 0 && (byte)(res[0] >> 4) == (skipAsByte(trim) & 0x0F)) {
				res[0] &= unchecked((byte)0x0F);
			}
			return res;
		}

		/// <summary>
		/// Reverses the array in place and returns the same array.
		/// </summary>
		public static byte[] reverseBytes(byte[] data) {
			for (int i = 0; i < data.Length / 2; i++) {
				if (i < data.Length - 1 - i) {
					byte b = data[i];
					data[i] = data[data.Length - 1 - i];
					data[data.Length - 1 - i] = b;
				}
			}
			return data;
		}

		/// <summary>
		/// Within each complete group of pUnitSize bytes, moves the first byte to the end and
		/// shifts the others down by one. For size 2 this swaps pairs, so {A,B,C,D} gives
		/// {B,A,D,C}. A trailing partial group, null input or a size below 2 is left unchanged.
		/// Works in place.
		/// </summary>
		public static byte[] reverseBytesFromAtomicUnit(byte[] bytes, int pUnitSize) {
			if (bytes != null&&pUnitSize>=2) {
				int j = bytes.Length / pUnitSize;
				for (int i = 0; i < j; i++) {
					byte b = bytes[i * pUnitSize + 0];
					for (int k = 0; k < pUnitSize - 1; k++) {
						bytes[i * pUnitSize + k] = bytes[i * pUnitSize + k + 1];
					}
					bytes[i * pUnitSize + pUnitSize - 1] = b;
				}
			}
			return bytes;
		}

		/// <summary>
		/// Mirrors the bit order by shifting the low bit of aByte into value eight times: 0x01
		/// gives 0x80, and 0x0F gives 0xF0.
		/// </summary>
		public static byte reverseBits(byte aByte) {
			int value = 0;
			for (int i = 0; i < 8; i++) {
				value = value << 1;
				value += aByte & 1;
				aByte = (byte)(aByte >> 1);
			}
			return (byte)value;
		}

		public static byte[] reverseBits(byte[] bytes) {
			if (bytes != null) {
				for (int i = 0; i < bytes.Length; i++) {
					bytes[i] = reverseBits(bytes[i]);
				}
			}
			return bytes;
		}

		/// <summary>
		/// Makes length reads from bis into a BitOutputStream and builds an unsigned BigInteger
		/// from the result. Read errors, end of stream included, are ignored and the loop
		/// continues.
		/// </summary>
		public static BigInteger bytesStreamToBigInteger(BitInputStream bis, int length) {
			ByteArrayOutputStream bytesOS = new ByteArrayOutputStream();
			BitOutputStream bos = new BitOutputStream(bytesOS);
			for (int i = 0; i < length; i++) {
                try {
					bos.write (bis.read());
				} catch (System.IO.EndOfStreamException) {
				} catch (System.IO.IOException) {
				}
			}
			return lang_java.math.BigIntegerUtil.createUnsigned(BitmaskMask.getByteArrayFromBitOutputStream(bos, bytesOS, length));
		}

		/// <summary>
		/// With length above 1, divides by radix length times and fills the digits from the right,
		/// dropping higher ones: 1234 with length 3 and radix 10 gives [2,3,4]. With length 1,
		/// radix 10 stores the whole value, radix 16 stores the result of convertFromBase, and any
		/// other radix leaves 0.
		/// </summary>
		public static int[] splitFromBase(BigInteger integer, int length, int radix) {
			int[] tab = new int[length];
            if (length <= 1)
            {
                if (radix == 10)
                {
					tab [0] = (int)integer;
				} else if (radix == 16) {
					tab [0] = (int)convertFromBase (integer, radix);
				}
			} else {
				for (int j = 0; j < length; j++) {
					int divRem;
					BigInteger[] divideAndRemainder = lang_java.math.BigIntegerUtil.divideAndRemainder (integer, lang_java.math.BigIntegerUtil.valueOf (radix));
					divRem = (int)divideAndRemainder[1];
					BigInteger div = divideAndRemainder[0];
					tab [tab.Length - 1 - j] = divRem;
					integer = div;
				}
			}
			return tab;
		}

		/// <summary>
		/// Writes each base-radix digit in decimal, most significant first, with the final zero
		/// quotient in front. For 18 and radix 16 the remainders are 2 and then 1, giving the
		/// string "012", so hex 0x12 reads as 12. A digit above 9 adds two characters.
		/// </summary>
		public static BigInteger convertFromBase(BigInteger integer, int radix) {
			string sValue = "";
			int divRem;
			BigInteger div = lang_java.math.BigIntegerUtil.valueOf(-1);
			do {
				BigInteger[] divideAndRemainder = lang_java.math.BigIntegerUtil.divideAndRemainder(integer, lang_java.math.BigIntegerUtil.valueOf(radix));
				divRem = (int)divideAndRemainder[1];
				div = divideAndRemainder[0];
				sValue = StringX.valueOf(divRem) + sValue;
				integer = div;
			} while (div.CompareTo(lang_java.math.BigIntegerUtil.valueOf(0)) > 0);
			sValue = div.ToString() + sValue;
			return lang_java.math.BigIntegerUtil.valueOf(sValue);
		}

		/// <summary>
		/// Whenever the extracted length differs from getSize, setSize records it so later getSize
		/// calls match the data. Each step named by getSwapSkipOrder takes the previous step's
		/// output, so the listed order changes the result; empty data skips every step.
		/// </summary>
		protected byte[] extractBytes(byte[] pData, int pDataCursor, int pMaxSize) {
			byte[] data = getBytesRange(pData, pDataCursor, pMaxSize);
			if (data != null && getSize() != data.Length) {
				setSize(data.Length);
			}
			if (data.Length > 0) {
				foreach (string swapSkipOrder in mDefinition.getSwapSkipOrder()) {
					if (swapSkipOrder != null) {
						switch (swapSkipOrder) {
						case "byte-swap": {
								data = reverseBytesFromAtomicUnit(data, mDefinition.getByteSwap());
							}
							break;
						case "bit-swap": {
								if (mDefinition.getBitSwap()) {
									data = reverseBits(data);
								}
							}
							break;
						case "byte-skip": {
								data = bytesSkip(data, mDefinition.getByteSkip());
							}
							break;
						// Data is reversed only for little-endian definitions; otherwise the bytes
						// stay in order.
						case "endianness": {
								if (mDefinition.getEndianness() == ByteOrder.LITTLE_ENDIAN) {
									data = reverseBytes(data);
								}
							}
							break;
						case "byte-trim": {
								data = bytesTrim(data, mDefinition.getByteTrim());
							}
							break;
						case "byte-trunc": {
								data = bytesTrunc(data, mDefinition.getByteTrunc());
							}
							break;
						case "nibble-skip": {
								if (mDefinition.getNibbleSkip() != null) {
									data = nibbleSkip(data, mDefinition.getNibbleSkip());
								}
							}
							break;
						case "nibble-trim": {
								if (mDefinition.getNibbleTrim() != null) {
									data = nibbleTrim(data, mDefinition.getNibbleTrim());
								}
							}
							break;
						case "bitmask": {
								if (mDefinition.getBitmask() != null) {
									data = mDefinition.getBitmask().format(data);
								}
							}
							break;
						}
					}
				}
			}
			return data;
		}
	}
}
