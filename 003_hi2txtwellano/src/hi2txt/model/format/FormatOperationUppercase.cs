/*
 * Upper-cases a value with toUpperCase.
 */
using System.Collections.Generic;
using hi2txt;
using hi2txt.lang_common.util;
using hi2txt.lang_java;

namespace hi2txt.wellano.hi2txt.model.format
{
	internal class FormatOperationUppercase : FormatOperation
	{
		public override string apply(string input, IDictionary<string, IList<object>> pDataSeries, int pIndex, int pOrderedIndex, bool inputAsOperationInput)
		{
			string result = null;
			string output = null;
			// The input is the value unless inputAsOperationInput is set and explicit fields
			// exist. Each field then overwrites it, so the last one wins, and a null value stays
			// null.
			if (!inputAsOperationInput || !this.hasExplicitFields())
			{
				if (input != null)
				{
					output = input;
				}
			}
			if (this.mFields != null)
			{
				foreach (OutputField field in this.mFields)
				{
					output = StringX.valueOf(OutputField.getValue(field, pDataSeries, pIndex, pOrderedIndex, inputAsOperationInput ? input : null));
				}
			}
			if (output != null)
			{
				output = output.toUpperCase();
			}
			if (output != null)
			{
				result = output;
			}
			return result;
		}
	}
}
