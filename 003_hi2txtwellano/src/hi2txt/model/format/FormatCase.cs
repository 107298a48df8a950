/*
 * Decides whether an input string matches one configured case and what text that case produces.
 * loadDescription must run first: it fills the source value, the optional comparison operator, two
 * format lists and the default flag from the case element. A source starting with "0x" is compared
 * as an unsigned integer built from its hex bytes. Otherwise, with an operator both sides are
 * compared as 64-bit integers, and without one the strings must be exactly equal.
 */
using hi2txt.wellano.common.xml;
using hi2txt.lang_common.math;
using hi2txt.lang_common.util;
using hi2txt.lang_java.lang;
using hi2txt.lang_java.math;
using System.Collections.Generic;
using System.Numerics;
using System.Xml;
using System;
using hi2txt.lang_java;
namespace hi2txt.wellano.hi2txt.model.format
{
	internal class FormatCase
	{
		private string mSrc;
		private string mOperator;
		private IList<Format> mOperationFormats = new System.Collections.Generic.List<Format>();
		private string mDst;
		private System.Collections.Generic.IList<Format> mFormats = new System.Collections.Generic.List<Format>();
		private bool mDefault;
		public bool loadDescription(XmlNode pXML, IDictionary<string, Format> pFormats, XmlNode pRoot)
		{
			// src is mandatory but may be empty. mOperationFormats is used only to reshape the
			// input before numeric comparisons in isMatching, and mFormats only to build the
			// output in getOutput.
			mSrc = XMLTags.readAttribute(pXML, "case", "src", null, XMLTags.Presence.MANDATORY, XMLTags.Content.EMPTY_ALLOWED);
			mOperator = XMLTags.readAttribute(pXML, "case", "operator", null, XMLTags.Presence.OPTIONAL);
			OutputField.loadFormats(pXML, "case", pFormats, mOperationFormats, "operator-format", pRoot);
			mDst = XMLTags.readAttribute(pXML, "case", "dst", null, XMLTags.Presence.OPTIONAL, XMLTags.Content.EMPTY_ALLOWED);
			mDefault = XMLTags.readAttributeAsBoolean(pXML, "case", "default", false, XMLTags.Presence.OPTIONAL);
			OutputField.loadFormats(pXML, "case", pFormats, mFormats, pRoot);
			// A case with neither dst nor formats is only logged and loading still reports
			// success; getOutput then returns null.
			if (mDst == null && mFormats.Count <= 0)
			{
				Log.err("case must have a dst or a format attribute");
			}
			return true;
		}
		public bool isDefault()
		{
			return mDefault;
		}
		public string getOutput(string pInput)
		{
			// Without formats the result is dst as is. With formats, dst is discarded: the first
			// format receives the raw input and each later one the previous result, so formats [A,
			// B] give B(A(input)).
			string output = mDst;
			bool useInputForFormat = true;
			if (mFormats != null && mFormats.Count > 0)
			{
				IEnumerator<Format> iterator = mFormats.GetEnumerator();
				while (iterator.MoveNext())
				{
					Format format = iterator.Current;
					output = format.format(useInputForFormat ? pInput : output, null, -1, -1);
					useInputForFormat = false;
				}
			}
			return output;
		}
		/// <summary>
		/// Chains every format in list order starting from pInput, with no data series and index
		/// -1; a null or empty list returns pInput unchanged.
		/// </summary>
		public static string format(string pInput, IList<Format> pFormats)
		{
			string output = pInput;
			if (pFormats != null && pFormats.Count > 0)
			{
				IEnumerator<Format> iterator = pFormats.GetEnumerator();
				while (iterator.MoveNext())
				{
					Format format = iterator.Current;
					output = format.format(output, null, -1, -1);
				}
			}
			return output;
		}
		public bool isMatching(string pInput)
		{
			// A null input matches nothing, whatever the operator.
			if (pInput == null)
			{
				return false;
			}
			string src = mSrc;
			// Each pair of hex digits becomes one byte, e.g. "0x1F" keeps "1F" and yields (1 << 4)
			// + 15 = 31. replaceAll removes every "0x", not just the leading one.
			if (mSrc.StartsWith("0x"))
			{
				src = src.replaceAll("0x", "");
				byte[] bytes = new byte[src.Length / 2];
				for (int i = 0; i < src.Length; i += 2)
				{
					string srcSubstr = src.substring(i, i + 2);
					bytes[i / 2] = unchecked((byte)((Character.digit(srcSubstr.charAt(0), 16) << 4) + Character.digit(srcSubstr.charAt(1), 16)));
				}
				int equivalentDecimalSrc = (int)BigIntegerUtil.createUnsigned(bytes);
				// The input is not parsed as text here: its raw bytes are read as one unsigned
				// integer, run through the operator formats and parsed back to int before
				// comparing.
				int equivalentDecimalInput = (int)BigIntegerUtil.createUnsigned(pInput.getBytes());
				equivalentDecimalInput = IntegerX.valueOf(FormatCase.format(StringX.valueOf(equivalentDecimalInput), mOperationFormats));
				if (mOperator != null)
				{
					switch (mOperator)
					{
					case "<":
						return equivalentDecimalInput < equivalentDecimalSrc;

					case "==":
						return equivalentDecimalInput == equivalentDecimalSrc;

					case ">":
						return equivalentDecimalInput > equivalentDecimalSrc;

					case ">=":
						return equivalentDecimalInput >= equivalentDecimalSrc;

					case "<=":
						return equivalentDecimalInput <= equivalentDecimalSrc;

					case "!=":
						return equivalentDecimalInput != equivalentDecimalSrc;
					}
				}
				else
				{
					return equivalentDecimalSrc == equivalentDecimalInput;
				}
			}
			// Only the input passes through the operator formats; src is parsed as it stands. A
			// FormatException on either side is logged and counts as no match.
			if (mOperator != null)
			{
				BigInteger bInput;
				try
				{
					pInput = FormatCase.format(StringX.valueOf(pInput), mOperationFormats);
					bInput = BigIntegerUtil.valueOf(System.Convert.ToInt64(pInput));
				}
				catch (FormatException)
				{
					Log.err("unable to convert number from format case input '" + pInput + "' into a valid integer");
					return false;
				}
				BigInteger bSrc;
				try
				{
					bSrc = BigIntegerUtil.valueOf(System.Convert.ToInt64(src));
				}
				catch (FormatException)
				{
					Log.err("unable to convert number from format case src '" + src + "' into a valid integer");
					return false;
				}
				switch (mOperator)
				{
				case "<":
					return bInput.CompareTo(bSrc) < 0;

				case "==":
					return bInput.CompareTo(bSrc) == 0;

				case ">":
					return bInput.CompareTo(bSrc) > 0;

				case ">=":
					return bInput.CompareTo(bSrc) >= 0;

				case "<=":
					return bInput.CompareTo(bSrc) <= 0;

				case "!=":
					return bInput.CompareTo(bSrc) != 0;
				}
			}
			return pInput.Equals(src);
		}
	}
}
