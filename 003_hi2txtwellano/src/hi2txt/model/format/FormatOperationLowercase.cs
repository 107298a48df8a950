/*
 * Lower-cases one text value: the input, replaced by each field in turn so that the last field
 * wins.
 */
using hi2txt.lang_common.util;
using hi2txt.lang_java;
using System.Collections.Generic;
namespace hi2txt.wellano.hi2txt.model.format
{
	internal class FormatOperationLowercase : FormatOperation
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
			// Null stays null, so the result is null when there is neither input nor field.
			if (line != null)
			{
				line = line.toLowerCase();
			}
			if (line != null)
			{
				output = line;
			}
			return output;
		}
	}
}
