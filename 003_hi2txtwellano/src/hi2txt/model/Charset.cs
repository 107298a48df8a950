/*
 * Maps source character codes to output strings through an ordered list of CharsetChar entries.
 * The list is filled from XML `char` children or through the chaining addChar overloads. Lookups
 * scan entries in insertion order and take the first match; when nothing matches, the default
 * entry supplies the output. clone builds a copy whose entry codes are shifted by an offset plus a
 * step per position.
 */
using hi2txt.wellano.common.xml;
using hi2txt.lang_common.util;
using hi2txt.lang_java;
using hi2txt.lang_java.io;
using hi2txt.lang_java.lang;

using System.Xml;
using System.Collections.Generic;

namespace hi2txt.wellano.hi2txt.model
{
	public class Charset
	{
		private string mId;

		private IList<CharsetChar> mChars;

		private CharsetChar mCharDefault;

		private string mRawId;

		public Charset()
		{
		}

		public Charset(string pId)
		{
			setId(pId);
		}

		public void setId(string pId)
		{
			mId = pId;
		}

		public void setRawId(string pId)
		{
			mRawId = pId;
		}

		public string getRawId()
		{
			if (mRawId != null)
				return mRawId;
			return mId;
		}

		public Charset addChar(CharsetChar pChar)
		{
			if (mChars == null)
				mChars = new List<CharsetChar>();

			mChars.Add(pChar);

			if (pChar.isDefault())
			{
				// A later default entry replaces an earlier one.
				mCharDefault = pChar;
			}

			return this;
		}

		public Charset addChar(string pSrc, string pDst, bool pDefault)
		{
			return addChar(new CharsetChar(pSrc, pDst, pDefault));
		}

		public Charset addChar(string pSrc, string pDst)
		{
			return addChar(new CharsetChar(pSrc, pDst));
		}

		public bool loadDescription(XmlNode pXML)
		{
			setId(XMLTags.readAttribute(pXML, "charset", "id", null, XMLTags.Presence.MANDATORY));

			IList<XmlNode> nodes = XMLFactory.getChildrenByTagName(pXML, "char");
			if (nodes != null)
			{
				for (int i = 0; i < nodes.Count; i++)
				{
					XmlNode node = nodes[i];
					CharsetChar charset = new CharsetChar();
					if (charset.loadDescription(node))
					{
						addChar(charset);
					}
				}
			}

			return true;
		}

		public string getId()
		{
			return mId;
		}

		public bool isMatching(int pChar)
		{
			if (mChars != null)
			{
				foreach (CharsetChar ch in mChars)
				{
					if (ch.isMatching(pChar))
					{
						return true;
					}
				}
				// With a default entry present, every code counts as matching, but only once at
				// least one entry has been added.
				if (mCharDefault != null)
				{
					return true;
				}
			}

			return false;
		}

		public string formatAsString(int pCharSrc)
		{
			// Without any entries, or with no match and no default, the code itself is returned as
			// a one-character string.
			string str = ""+(char)pCharSrc;

			if (mChars != null)
			{
				bool found = false;
				foreach (CharsetChar ch in mChars)
				{
					if (ch.isMatching(pCharSrc))
					{
						str = ch.getDst();
						found = true;
						break;
					}
				}
				if (!found && mCharDefault != null)
				{
					str = mCharDefault.getDst();
				}
			}

			return str;
		}

		public Charset clone(int pOffset, int pStep)
		{
			// The clone's id records the offset and step; e.g. id "x" with offset 10 and step 2
			// gives "x_10_2".
			Charset charset = new Charset(getId() + "_" + pOffset + "_" + pStep);

			if (mChars != null)
			{
				for (int i = 0; i < mChars.Count; i++)
				{
					// Entry i's code is shifted by offset + i*step; e.g. three entries with code
					// 0, offset 65 and step 1 give codes 65, 66 and 67. Default flags are copied
					// as well.
					CharsetChar ch = mChars[i].clone(pOffset + i * pStep);
					if (ch != null)
						charset.addChar(ch);
				}
			}

			return charset;

		}
	}
}
