/*
 * Replaces every occurrence of the src attribute with the dst attribute in one text value, taken
 * from the input or, when fields exist, from the last field.
 */
using hi2txt.wellano.hi2txt.model;
using hi2txt.lang_common.util;
using System.Collections.Generic;
using hi2txt.lang_java;
namespace hi2txt.wellano.hi2txt.model.format
{
	internal class FormatOperationReplace : FormatOperation
	{
		public override string apply(string input, System.Collections.Generic.IDictionary<string, System.Collections.Generic.IList<object>> pDataSeries, int pIndex, int pOrderedIndex, bool inputAsOperationInput)
		{
			string output = null;
			string line = null;
			if (!inputAsOperationInput || !hasExplicitFields())
			{
				if (input != null)
				{
					line = input;
				}
			}
			if (mFields != null)
			{
				IEnumerator<OutputField> iterator = mFields.GetEnumerator();
				while (iterator.MoveNext())
				{
					OutputField field = iterator.Current;
					line = StringX.valueOf(OutputField.getValue(field, pDataSeries, pIndex, pOrderedIndex, inputAsOperationInput ? input : null));
				}
			}
			// getAttribute never returns null, so only line can fail the check below; a missing
			// attribute reads as "".
			string src = getAttribute("src");
			string dst = getAttribute("dst");
			if (src != null && dst != null && line != null)
			{
				line = line.replaceAll(src, dst);
			}
			if (line != null)
			{
				output = line;
			}
			return output;
		}
	}
}
