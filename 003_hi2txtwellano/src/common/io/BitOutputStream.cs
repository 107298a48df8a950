/*
 * Packs single bits into bytes for an OutputStream. writeBit sets bits in iBuffer and emits a byte
 * once eight are collected, and flush writes any partial byte. close must be called to get the
 * last incomplete byte out, after which writes throw "Already closed".
 */
using System.Runtime.CompilerServices;
using hi2txt.lang_java;
using hi2txt.lang_java.io;

namespace hi2txt.wellano.common.io
{
	public class BitOutputStream
	{
		private OutputStream iOs;
		private const short BIG_ENDIAN = 0;
		private const short LITTLE_ENDIAN = 1;
		private short mBitOrder = BitOutputStream.LITTLE_ENDIAN;
		private int iBuffer;
		private int iBitCount;
		public BitOutputStream(OutputStream aOs) : this(aOs, BitOutputStream.LITTLE_ENDIAN)
		{
		}
		public BitOutputStream(OutputStream aOs, short bitOrder) : base()
		{
			this.iOs = aOs;
			this.mBitOrder = bitOrder;
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void writeBit(int aBit)
		{
			if (this.iOs == null)
			{
				throw new System.IO.IOException("Already closed");
			}
			if (aBit != 0 && aBit != 1)
			{
				throw new System.IO.IOException(aBit + " is not a bit");
			}
			// In LITTLE_ENDIAN order the first bit goes to position 7, so a partial byte flushed
			// after the bits 1, 0, 1 is 0xA0, with the low bits zero.
			this.iBuffer |= aBit << ((this.mBitOrder == BitOutputStream.LITTLE_ENDIAN) ? (7 - this.iBitCount) : this.iBitCount);
			this.iBitCount++;
			if (this.iBitCount == 8)
			{
				this.flush();
			}
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void write(int aBit)
		{
			this.writeBit(aBit);
		}
		public void flush()
		{
			if (this.iBitCount > 0)
			{
				this.iOs.write((byte)this.iBuffer);
				this.iBitCount = 0;
				this.iBuffer = 0;
			}
		}
		public void close()
		{
			this.flush();
			this.iOs.close();
			this.iOs = null;
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void writeBits(int aValue, short aNumBits)
		{
			// Writes the low aNumBits of aValue, high bit first; writeBits(5, 3) writes 1, 0, 1.
			for (int i = aNumBits - 1; i >= 0; i--)
			{
				this.writeBit(aValue >> i & 1);
			}
		}
		/// <summary>
		/// Returns the position of the highest set bit plus one, so 5 gives 3 and 255 gives 8. 0 is
		/// special-cased to 1 because the loop would end at -1, and any negative value gives 32.
		/// </summary>
		public static int getRequiredNumOfBits(int aMaxValue)
		{
			if (aMaxValue == 0)
			{
				return 1;
			}
			int bit;
			for (bit = 31; bit >= 0; bit--)
			{
				if ((aMaxValue & 1 << bit) != 0)
				{
					break;
				}
			}
			return bit + 1;
		}
	}
}
