/*
 * Appends a suffix to a value unless the value counts as empty.
 */
using System.Collections.Generic;
using hi2txt;
using hi2txt.lang_common.util;
using hi2txt.lang_java;

namespace hi2txt.wellano.hi2txt.model.format
{
	internal class FormatOperationSuffix : FormatOperation
	{
		public FormatOperationSuffix() : base()
		{
			// By default only null or "" counts as empty, and an empty value is left as it is
			// rather than consumed.
			this.addAttribute("empty", "");
			this.addAttribute("consume", "no");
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
			string suffix = null;
			if (this.mFields != null)
			{
				// Scanning from the end makes the last field the suffix, while earlier fields
				// overwrite output down to the first, so fields A, B, C give value A and suffix C.
				for (int i = this.mFields.size() - 1; i >= 0; i--)
				{
					OutputField field = this.mFields.get(i);
					if (suffix == null)
					{
						suffix = StringX.valueOf(OutputField.getValue(field, pDataSeries, pIndex, pOrderedIndex, inputAsOperationInput ? input : null));
					}
					else
					{
						output = StringX.valueOf(OutputField.getValue(field, pDataSeries, pIndex, pOrderedIndex, inputAsOperationInput ? input : null));
					}
				}
			}
			if (!this.isEmpty(output))
			{
				{
					if (suffix != null && !suffix.isEmpty())
					{
						output += suffix;
					}
				}
			}
			else if (XMLTags.isAttributeTrue(this.getAttribute("consume")))
			{
				output = (output != null) ? "" : null;
			}
			return output;
		}
		/// <summary>
		/// Compares against the current "empty" attribute, so setting it to "0" makes "0" count as
		/// empty too.
		/// </summary>
		private bool isEmpty(string str)
		{
			string empty = this.getAttribute("empty");
			return str == null || str.equals(empty);
		}
	}
}
