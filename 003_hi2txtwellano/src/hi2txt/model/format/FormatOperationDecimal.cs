/*
 * Shared left-to-right fold for binary numeric operations: subclasses supply operation, and apply
 * gathers and combines the operands.
 */
using hi2txt.wellano.common.xml;
using hi2txt.lang_common.util;
using hi2txt.lang_java;
using System.Collections.Generic;
using System.Globalization;
namespace hi2txt.wellano.hi2txt.model.format
{
	internal abstract class FormatOperationDecimal : FormatOperation
	{
		public abstract decimal operation(decimal d1, decimal d2);

		public override string apply(string input, System.Collections.Generic.IDictionary<string, System.Collections.Generic.IList<object>> pDataSeries, int pIndex, int pOrderedIndex, bool inputAsOperationInput)
		{
			string output = null;
			if (input != null && input.length() > 0)
			{
				input = FormatOperation.cleanForNumericTarget(input);
			}
			// The accumulator starts as DECIMAL_NULL. The input, or failing that the first field,
			// seeds it, and each later field is combined with operation(acc, field); e.g. max with
			// input 3 and fields 7 and 5 gives 7.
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
					// Parsing uses the invariant culture, so "." is the decimal separator; text
					// that does not parse throws FormatException out of apply.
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
					if (d2 != FormatOperation.DECIMAL_NULL)
					{
						dInput = operation(dInput, d2);
					}
				}
			}
			// With no operand at all the result is null.
			if (dInput != FormatOperation.DECIMAL_NULL)
			{
				output = StringX.valueOf(dInput);
			}
			return output;
		}
	}
}
