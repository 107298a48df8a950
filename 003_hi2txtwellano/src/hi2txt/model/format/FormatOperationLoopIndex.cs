/*
 * Passes one value through unchanged: the input, or the value of the last field when fields exist.
 * pIndex and pOrderedIndex are only forwarded to OutputField.getValue.
 */
using hi2txt.lang_common.util;
using System.Collections.Generic;
namespace hi2txt.wellano.hi2txt.model.format
{
	internal class FormatOperationLoopIndex : FormatOperation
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
			if (line != null)
			{
				output = line;
			}
			return output;
		}
	}
}
