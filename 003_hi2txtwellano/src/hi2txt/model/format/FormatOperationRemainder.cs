/*
 * Computes the remainder of dividing the accumulator by each later operand, chaining the steps
 * left to right in the shared numeric pattern.
 */
using hi2txt.lang_common.math;
using hi2txt.lang_common.util;
using hi2txt.lang_java;
using System.Collections.Generic;
using System.Globalization;
using hi2txt.lang_java.math;
namespace hi2txt.wellano.hi2txt.model.format
{
	/// <summary>
	/// Folds the operands with the remainder of each division: 17 with field 5 gives 2. As in the
	/// divide operations, a zero divisor is skipped.
	/// </summary>
	internal class FormatOperationRemainder : FormatOperation
	{
		public override string apply(string input, System.Collections.Generic.IDictionary<string, System.Collections.Generic.IList<object>> pDataSeries, int pIndex, int pOrderedIndex, bool inputAsOperationInput)
		{
			string output = null;
			if (input != null && input.length() > 0)
			{
				input = FormatOperation.cleanForNumericTarget(input);
			}
			// Input seeds the accumulator unless inputAsOperationInput is set and
			// hasExplicitFields() is true; otherwise the first field does.
			decimal dInput = FormatOperation.DECIMAL_NULL;
			if (!inputAsOperationInput || !hasExplicitFields())
			{
				if (input != null && input.length() > 0)
				{
					dInput = decimal.Parse(input, CultureInfo.InvariantCulture);
				}
			}
			if (mFields != null)
			{
				IEnumerator<OutputField> iterator = mFields.GetEnumerator();
				while (iterator.MoveNext())
				{
					OutputField field = iterator.Current;
					// Field text is cleaned and parsed with the invariant culture; unparsable text
					// throws FormatException out of apply.
					decimal dField = decimal.Parse(FormatOperation.cleanForNumericTarget(StringX.valueOf(OutputField.getValue(field, pDataSeries, pIndex, pOrderedIndex, inputAsOperationInput ? input : null))), CultureInfo.InvariantCulture);
					decimal d2 = FormatOperation.DECIMAL_NULL;
					if (dInput == FormatOperation.DECIMAL_NULL)
					{
						dInput = dField;
					}
					else
					{
						d2 = dField;
					}
					if (d2 != FormatOperation.DECIMAL_NULL && d2.CompareTo(decimal.Zero) != 0)
					{
						// Index 1 of divideAndRemainder's result becomes the new accumulator, so
						// several fields chain: 17 with fields 10 and 4 gives 7, then 3.
						dInput = BigDecimalUtil.divideAndRemainder(dInput, d2)[1];
					}
				}
			}
			if (dInput != FormatOperation.DECIMAL_NULL)
			{
				// Without any operand the result is null.
				output = StringX.valueOf(dInput);
			}
			return output;
		}
	}
}
