/*
 * Strips a repeated character from one or both ends of a value. apply picks the value and the trim
 * character from input and fields, then dispatches on the "direction" attribute. The static
 * trimLeft, trimRight and trim helpers do the work and can also be called directly.
 */
using System.Collections.Generic;
using hi2txt;
using hi2txt.lang_common.util;
using hi2txt.lang_java;

namespace hi2txt.wellano.hi2txt.model.format
{
	internal class FormatOperationTrim : FormatOperation
	{
		private const char DEFAULT_TRIM_WHITESPACE = ' ';
		public FormatOperationTrim() : base()
		{
			// Right is the default direction.
			this.addAttribute("direction", "right");
		}
		public override string apply(string input, IDictionary<string, IList<object>> pDataSeries, int pIndex, int pOrderedIndex, bool inputAsOperationInput)
		{
			string output = null;
			if (!inputAsOperationInput || !this.hasExplicitFields())
			{
				if (input != null)
				{
					output = input;
				}
			}
			string trimstr = null;
			if (this.mFields != null)
			{
				// Scanning from the end makes the last field the trim text and the first field the
				// value, so fields V, X give value V trimmed of X.
				for (int i = this.mFields.size() - 1; i >= 0; i--)
				{
					OutputField field = this.mFields.get(i);
					if (trimstr == null)
					{
						trimstr = StringX.valueOf(OutputField.getValue(field, pDataSeries, pIndex, pOrderedIndex, inputAsOperationInput ? input : null));
					}
					else
					{
						output = StringX.valueOf(OutputField.getValue(field, pDataSeries, pIndex, pOrderedIndex, inputAsOperationInput ? input : null));
					}
				}
			}
			if (trimstr == null)
			{
				trimstr = DEFAULT_TRIM_WHITESPACE.ToString();
			}
			string direction = this.getAttribute("direction");
			// Only the first character of trimstr is used, so "xy" trims 'x'; any direction other
			// than "both" or "right" trims the left end.
			if (direction.equals("both"))
			{
				output = trim(output, trimstr.charAt(0));
			}
			else if (direction.equals("right"))
			{
				output = trimRight(output, trimstr.charAt(0));
			}
			else
			{
				output = trimLeft(output, trimstr.charAt(0));
			}
			return output;
		}
		public static string trimLeft(string str)
		{
			return trimLeft(str, DEFAULT_TRIM_WHITESPACE);
		}
		/// <summary>
		/// Null passes through, and the same instance is returned when nothing is trimmed.
		/// trimLeft("00042", '0') gives "42", and a string of only '0' gives "".
		/// </summary>
		public static string trimLeft(string str, char trimChar)
		{
			if (str == null)
			{
				return str;
			}
			int iStrLen = str.length();
			int iTrimCount = 0;
			for (; iTrimCount < iStrLen; iTrimCount++)
			{
				if (str.charAt(iTrimCount) != trimChar)
				{
					break;
				}
			}
			if (iTrimCount == 0)
			{
				return str;
			}
			else
			{
				return str.substring(iTrimCount);
			}
		}
		public static string trimRight(string str)
		{
			return trimRight(str, DEFAULT_TRIM_WHITESPACE);
		}
		/// <summary>
		/// iTrimCount ends at the last character to keep: "42000" with '0' stops at index 1 and
		/// returns "42". An all-'0' string ends at -1 and returns "", and an empty string is
		/// returned as is.
		/// </summary>
		public static string trimRight(string str, char trimChar)
		{
			if (str == null)
			{
				return str;
			}
			int iStrLen = str.length() - 1;
			int iTrimCount = iStrLen;
			for (; iTrimCount >= 0; iTrimCount--)
			{
				if (str.charAt(iTrimCount) != trimChar)
				{
					break;
				}
			}
			if (iTrimCount < iStrLen)
			{
				return str.substring(0, iTrimCount + 1);
			}
			return str;
		}
		/// <summary>
		/// Trims the right side first, then the left, so "--a--" with '-' gives "a".
		/// </summary>
		public static string trim(string str, char trimChar)
		{
			return trimLeft(trimRight(str, trimChar), trimChar);
		}
	}
}
