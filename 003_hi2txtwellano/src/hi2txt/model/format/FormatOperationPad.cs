/*
 * Pads text with a padding string up to a minimum length, on the right by default.
 */
using hi2txt.lang_common.util;
using System.Collections.Generic;
namespace hi2txt.wellano.hi2txt.model.format
{
	internal class FormatOperationPad : FormatOperation
	{
		public FormatOperationPad()
		{
			// Defaults are max 1 and direction right; XML attributes of the same name replace them
			// when loadDescription runs.
			addAttribute("max", "1").addAttribute("direction", "right");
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
			string padding = null;
			if (mFields != null)
			{
				// Fields are read backwards. The last field is the padding and any earlier field
				// replaces the text, with the first field winning. A single field is only the
				// padding, and the input stays the text.
				for (int i = mFields.Count - 1; i >= 0; i--)
				{
					OutputField field = mFields[i];
					if (padding == null)
					{
						padding = StringX.valueOf(OutputField.getValue(field, pDataSeries, pIndex, pOrderedIndex, inputAsOperationInput ? input : null));
					}
					else
					{
						output = StringX.valueOf(OutputField.getValue(field, pDataSeries, pIndex, pOrderedIndex, inputAsOperationInput ? input : null));
					}
				}
			}
			if (padding == null)
			{
				padding = " ";
			}
			if (output != null)
			{
				int max = getAttributeAsInteger("max");
				string direction = getAttribute("direction");
				int length = output.Length;
				// The repeat count is max minus the starting length, fixed before the loop, so a
				// multi-character padding can overshoot max. Any direction other than "right" pads
				// on the left: "7" with max 3, left, padding "0" gives "007".
				for (int i = 0; i < (max - length); i++)
				{
					if (direction.Equals("right"))
					{
						output = (output != null ? output : "") + padding;
					}
					else
					{
						output = padding + (output != null ? output : "");
					}
				}
			}
			return output;
		}
	}
}
