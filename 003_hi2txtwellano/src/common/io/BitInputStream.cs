/*
 * Reads an InputStream one bit at a time, keeping the current byte in iBuffer and the next bit
 * position in iNextBit. readBits assembles several bits into one integer, and close releases the
 * stream so later reads throw "Already closed".
 */
using hi2txt.lang_java;
using hi2txt.lang_java.io;
using System.Runtime.CompilerServices;

namespace hi2txt.wellano.common.io
{
	public class BitInputStream
	{
		private InputStream iIs;
		private const short BIG_ENDIAN = 0;
		private const short LITTLE_ENDIAN = 1;
		private short mBitOrder = BitInputStream.LITTLE_ENDIAN;
		/// <summary>
		/// Starting at 8 makes the first readBit call fetch a byte.
		/// </summary>
		private int iNextBit = 8;
		private int iBuffer;
		public BitInputStream(InputStream aIs) : this(aIs, BitInputStream.LITTLE_ENDIAN)
		{
		}
		public BitInputStream(InputStream aIs, short bitOrder) : base()
		{
			this.iIs = aIs;
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		public int readBits(short aNumberOfBits)
		{
			int result = 0;
			for (int i = aNumberOfBits - 1; i >= 0; i--)
			{
				// The first bit read lands in the highest position, so reading 1, 0, 1 with
				// aNumberOfBits 3 yields 5.
				result |= this.readBit() << i;
			}
			return result;
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		public int readBit()
		{
			if (this.iIs == null)
			{
				throw new System.IO.IOException("Already closed");
			}
			if (this.iNextBit == 8)
			{
				this.iBuffer = this.iIs.read();
				if (this.iBuffer == -1)
				{
					throw new System.IO.EndOfStreamException();
				}
				this.iNextBit = 0;
			}
			// With LITTLE_ENDIAN, position 0 tests mask 1<<7, so each byte is consumed from its
			// most significant bit down.
			int result = this.iBuffer & 1 << ((this.mBitOrder == BitInputStream.LITTLE_ENDIAN) ? (7 - this.iNextBit) : this.iNextBit);
			this.iNextBit++;
			if (result != 0)
			{
				return 1;
			}
			return 0;
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		public int read()
		{
			return this.readBit();
		}
		public void close()
		{
			this.iIs.close();
			this.iIs = null;
		}
	}
}
