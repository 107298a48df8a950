/*
 * One charset entry holds a numeric source code, the output string it maps to, and a flag that
 * marks it as the fallback. The source is parsed from a string of hex digits and matched by exact
 * integer equality.
 */
using hi2txt.wellano.common.xml;
using hi2txt.lang_common.util;
using hi2txt.lang_java;
using hi2txt.lang_java.io;
using hi2txt.lang_java.lang;
using hi2txt.lang_java.math;

using System.Xml;


namespace hi2txt.wellano.hi2txt.model
{
	public class CharsetChar
	{
		private const bool DEFAULT_DEFAULT = false;

		private bool		mDefault;

		private int			mSrc;
		private string		mDst;

		public CharsetChar()
		{
		}

		public CharsetChar(string pSrc, string pDst) : this(pSrc, pDst, DEFAULT_DEFAULT)
		{
		}

		public CharsetChar(string pSrc, string pDst, bool pDefault)
		{
			setSrc(pSrc);
			setDst(pDst);
			setDefault(pDefault);
		}

		public void setSrc(string pSrc)
		{
			if (pSrc != null)
			{
				// Every "0x" is removed, then the rest is read as big-endian pairs of hex digits;
				// e.g. "0x41" gives 65 and "0102" gives 258. With fewer than two digits, an error
				// is logged and the code is set to 0.
				pSrc = pSrc.replaceAll("0x", "");
				if (pSrc.length() < 2)
				{
					Log.err("Value (" + pSrc + ") of attribute src of tag char must be in base10 (nn) or base16 (0xnn) format");
					mSrc = 0;
					return;
				}

				// An odd trailing digit is ignored, since only complete pairs are read.
				byte[] buffer = new byte[pSrc.length() / 2];

				for (int i = 0; i + 1 < pSrc.length(); i += 2)
				{
					string str = pSrc.substring(i, i + 2);
					buffer[i / 2] = (byte)(
								(Character.digit(str.charAt(0), 16) << 4)
								+ Character.digit(str.charAt(1), 16));
				}

				System.Numerics.BigInteger bi = BigIntegerUtil.createUnsigned(buffer);
				// Values above int.MaxValue (more than four bytes, or a set top bit in four) make
				// this BigInteger cast throw OverflowException.
				mSrc = (int)bi;
			}
		}

		public void setDst(string pDst)
		{
			mDst = pDst;
		}

		public void setDefault(bool pDefault)
		{
			mDefault = pDefault;
		}

		public bool loadDescription(XmlNode pXML)
		{
			setSrc(XMLTags.readAttribute(pXML, "char", "src", null, XMLTags.Presence.MANDATORY));

			// The dst attribute may be absent or empty, so mDst can be null or "".
			setDst(XMLTags.readAttribute(pXML, "char", "dst", null, XMLTags.Presence.OPTIONAL, XMLTags.Content.EMPTY_ALLOWED));

			setDefault(XMLTags.readAttributeAsBoolean(pXML, "char", "default", DEFAULT_DEFAULT, XMLTags.Presence.OPTIONAL));

			return true;
		}

		public bool isDefault()
		{
			return mDefault;
		}

		public string getDst()
		{
			return mDst;
		}

		public bool isMatching(int pInput)
		{
			return mSrc == pInput;
		}

		public CharsetChar clone(int pOffset)
		{
			// Copies the output string and default flag unchanged; only the source code moves.
			return new CharsetChar() { mSrc = mSrc + pOffset, mDst = mDst, mDefault = mDefault };
		}

	}
}
