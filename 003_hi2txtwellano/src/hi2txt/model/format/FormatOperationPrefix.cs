/*
 * Puts a prefix in front of a value unless the value counts as empty, and can turn empty values
 * into "".
 */
using hi2txt.wellano.hi2txt.model;
using hi2txt.lang_common.util;
using hi2txt.lang_java;
using System.Collections.Generic;
namespace hi2txt.wellano.hi2txt.model.format
{
	internal class FormatOperationPrefix : FormatOperation
	{
		public FormatOperationPrefix()
		{
			// empty is the text treated like null (default ""), and consume decides whether such a
			// value becomes ""; XML attributes override both.
			addAttribute("empty", "").addAttribute("consume", "no");
		}

		public override string apply(string input, System.Collections.Generic.IDictionary<string, System.Collections.Generic.IList<object>> pDataSeries, int pIndex, int pOrderedIndex, bool inputAsOperationInput)
		{
			string output = null;
			if (!inputAsOperationInput || !hasExplicitFields())
			{
				if (input != null)
				{
					output = input;
				}
			}
			string prefix = null;
			if (mFields != null)
			{
				// As in pad, the last field is the prefix, and the first other field, if any,
				// replaces the input as the value.
				for (int i = mFields.Count - 1; i >= 0; i--)
				{
					OutputField field = mFields[i];
					if (prefix == null)
					{
						prefix = StringX.valueOf(OutputField.getValue(field, pDataSeries, pIndex, pOrderedIndex, inputAsOperationInput ? input : null));
					}
					else
					{
						output = StringX.valueOf(OutputField.getValue(field, pDataSeries, pIndex, pOrderedIndex, inputAsOperationInput ? input : null));
					}
				}
			}
			// "5" with prefix "#" gives "#5". With empty="0", an input "0" gets no prefix and
			// becomes "" if consume reads as true.
			if (!isEmpty(output))
			{
				if (prefix != null && !prefix.isEmpty())
				{
					output = prefix + output;
				}
			}
			else
			{
				if (XMLTags.isAttributeTrue(getAttribute("consume")))
				{
					// A null value stays null even when consumed.
					output = output != null ? "" : null;
				}
			}
			return output;
		}

		private bool isEmpty(string str)
		{
			string empty = getAttribute("empty");
			return str == null || str.Equals(empty);
		}
	}
}
