/*
 * Joins the input and every field value into one string in order, e.g. input "A" with fields "B"
 * and "C" gives "ABC".
 */
using hi2txt.lang_common.util;
using hi2txt.lang_java;
using System.Collections.Generic;
namespace hi2txt.wellano.hi2txt.model.format
{
	internal class FormatOperationConcat : FormatOperation
	{
		public override string apply(string input, System.Collections.Generic.IDictionary<string, System.Collections.Generic.IList<object>> pDataSeries, int pIndex, int pOrderedIndex, bool inputAsOperationInput)
		{
			string output = null;
			if (!inputAsOperationInput || !hasExplicitFields())
			{
				if (input != null)
				{
					output = (output != null ? output : "") + input;
				}
			}
			if (mFields != null)
			{
				IEnumerator<OutputField> iterator = mFields.GetEnumerator();
				while (iterator.MoveNext())
				{
					OutputField field = iterator.Current;
					object value = OutputField.getValue(field, pDataSeries, pIndex, pOrderedIndex, inputAsOperationInput ? input : null);
					// Null field values are skipped. If nothing contributes, the result stays null
					// rather than "".
					if (value != null)
					{
						output = (output != null ? output : "") + (value != null ? value.ToString() : null);
					}
				}
			}
			return output;
		}
	}
}
