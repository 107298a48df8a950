/*
 * Converts a value to an integer string through BigIntegerX.stringToBigInteger and
 * StringX.valueOf.
 */
using System.Collections.Generic;
using System.Numerics;
using hi2txt;
using hi2txt.lang_common.math;
using hi2txt.lang_common.util;
using hi2txt.lang_java;

namespace hi2txt.wellano.hi2txt.model.format
{
	internal class FormatOperationTrunc : FormatOperation
	{
		public override string apply(string input, IDictionary<string, IList<object>> pDataSeries, int pIndex, int pOrderedIndex, bool inputAsOperationInput)
		{
			string output = null;
			// The input is the value unless inputAsOperationInput is set and explicit fields
			// exist, and a last field then replaces it. Unlike FormatOperationRound, no
			// cleanForNumericTarget or rounding is applied here, so the text goes to the
			// conversion as it is.
			if (!inputAsOperationInput || !this.hasExplicitFields())
			{
				if (input != null && input.length() > 0)
				{
					output = input;
				}
			}
			if (this.mFields != null && this.mFields.size() > 0)
			{
				output = StringX.valueOf(OutputField.getValue(this.mFields.get(this.mFields.size() - 1), pDataSeries, pIndex, pOrderedIndex, inputAsOperationInput ? input : null));
			}
			BigInteger value = BigIntegerX.stringToBigInteger(output);
			output = StringX.valueOf(value);
			return output;
		}
	}
}
