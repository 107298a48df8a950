/*
 * A single mask is a string of '0'/'1' characters, one for each input bit in order. Each '1'
 * copies the matching input bit to the output, and each '0' drops it. The stream overload appends
 * the kept bits to a caller-owned bit stream, so several masks can share one output. The
 * byte-array overload packs the bits on their own and then right-aligns them to whole bytes
 * through getByteArrayFromBitOutputStream.
 */
using System;
using System.Xml;

using hi2txt.wellano.common.io;
using hi2txt.wellano.common.xml;
using hi2txt.lang_common.io;
using hi2txt.lang_common.util;
using hi2txt.lang_java;
using hi2txt.lang_java.io;
using hi2txt.lang_java.lang;
using hi2txt.lang_java.math;


namespace hi2txt.wellano.hi2txt.model
{
	public class BitmaskMask
	{
		protected string mValue;

		public BitmaskMask()
		{
		}

		public bool setValue(string mask)
		{
			if (mask == null)
			{
				Log.err("character mask attribute is invalid (missing)");
				return false;
			}

			// Every character other than 0 or 1 is stripped, so separators are allowed; e.g. "1100
			// 0011" becomes "11000011".
			mValue = mask.replaceAll("[^01]", "");

			return true;
		}

		public bool loadDescription(XmlNode pXML)
		{
			string mask = XMLFactory.getAttributeN(pXML, "mask");

			return setValue(mask);
		}

		public void format(byte[] data, BitOutputStream bos)
		{
			BitInputStream bis = new BitInputStream(new ByteArrayInputStream(data));

			if (mValue != null)
			{
				for (int i = 0; i < mValue.length(); i++)
				{
					char ch = mValue.charAt(i);
					try
					{
						// Each mask character consumes one input bit, whether that bit is kept or
						// not. When the input runs out, the error is logged and the loop goes on
						// to the next character.
						int nbr = bis.read();

						if (ch == '1')
						{
							bos.write(nbr);
						}
					}
					catch (System.IO.EndOfStreamException)
					{
						Log.err("mask defines too many bits (" + (mValue != null ? mValue.Length : 0)
								+ ") for the selected input data (" + (data.Length * 8)
								+ "): try to use a bigger size for input data or less data for the mask");
					}
				}
			}
		}

		public byte[] format(byte[] data)
		{
			BitInputStream bis = new BitInputStream(new ByteArrayInputStream(data));
			ByteArrayOutputStream baos = new ByteArrayOutputStream();
			BitOutputStream bos = new BitOutputStream(baos);

			int size = 0;

			byte[] baData;

			if (mValue != null)
			{
				for (int i = 0; i < mValue.length(); i++)
				{
					char ch = mValue.charAt(i);
					try
					{
						int nbr = bis.read();

						if (ch == '1')
						{
							bos.write(nbr);
							// Counts the kept bits so the padding needed to reach a whole byte can
							// be worked out afterwards.
							size++;
						}
					}
					catch (System.IO.EndOfStreamException)
					{
						Log.err("mask defines too many bits (" + (mValue != null ? mValue.Length : 0)
								+ ") for the selected input data (" + (data.Length * 8)
								+ "): try to use a bigger size for input data or less data for the mask");
					}
				}
			}

			baData = getByteArrayFromBitOutputStream(bos, baos, size);

			bos.close();

			return baData;
		}

		public static byte[] getByteArrayFromBitOutputStream(BitOutputStream bos, ByteArrayOutputStream byos, int nbrOfBitsRead)
		{
			try
			{
				bos.flush();
				byos.flush();
			}
			catch (System.IO.IOException ex)
			{
				Log.err(ex.Message);
			}

			// Complete with zero bits to fit with byte (size%8==0)
			byte[] data = byos.toByteArray();
			// Number of bits missing to fill the last byte; e.g. 11 kept bits give 8-3 = 5, while
			// 16 give 8, which the next line turns into 0.
			int bitCompletion = 8-(nbrOfBitsRead%8);
			bitCompletion = (bitCompletion==8?0:bitCompletion);
			if (bitCompletion > 0)
			{
				// Treats the bytes as one unsigned number and shifts it right by bitCompletion
				// bits; with 5 padding bits, dividing by 2^5 = 32 drops the 5 low bits and
				// right-aligns the kept ones.
				byte[] newData = BigIntegerUtil.toByteArray(System.Numerics.BigInteger.Divide(BigIntegerUtil.createUnsigned(data), BigIntegerUtil.valueOf((long)System.Math.Pow(2, bitCompletion))));	// remove bits: divide by 2 power of bits to remove
				// The shift can shorten the number's byte form, so it is left-padded with zero
				// bytes back to the flushed length.
				if (newData.Length < data.Length)
				{
					byte[] newDataBuffer = new byte[data.Length];
					for (int i=0; i<data.Length; i++)
						newDataBuffer[i] = 0;
					Array.Copy(newData, 0, newDataBuffer, data.Length - newData.Length, newData.Length);	// truncate left part to fit with data's length
					newData = newDataBuffer;
				}

				return newData;

			}
			else
			{
				return data;
			}
		}
	}
}
