/*
 * Divides the first operand by each later one in turn, keeping decimal fractions: "10" with field
 * "4" gives 2.5.
 */
using hi2txt.lang_common.util;
using hi2txt.lang_java;
using System;
using System.Collections.Generic;
using System.Globalization;
namespace hi2txt.wellano.hi2txt.model.format
{
	internal class FormatOperationDivide : FormatOperation
	{
		public override string apply(string input, System.Collections.Generic.IDictionary<string, System.Collections.Generic.IList<object>> pDataSeries, int pIndex, int pOrderedIndex, bool inputAsOperationInput)
		{
			string output = null;
			if (input != null && input.length() > 0)
			{
				input = FormatOperation.cleanForNumericTarget(input);
			}
			decimal dInput = FormatOperation.DECIMAL_NULL;
			if (!inputAsOperationInput || !hasExplicitFields())
			{
				if (input != null && input.length() > 0)
				{
					// Input that still does not parse after cleaning throws FormatException to the
					// caller.
					dInput = decimal.Parse(input, CultureInfo.InvariantCulture);
				}
			}
			if (mFields != null)
			{
				IEnumerator<OutputField> iterator = mFields.GetEnumerator();
				while (iterator.MoveNext())
				{
					OutputField field = iterator.Current;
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
					// Zero divisors are skipped, so "10" with fields "0" and "4" still gives 2.5.
					if (d2 != FormatOperation.DECIMAL_NULL && d2.CompareTo(decimal.Zero) != 0)
					{
						try
						{
							// decimal.Divide throws OverflowException, an ArithmeticException,
							// when the quotient is out of range. It is logged and the accumulator
							// keeps its previous value.
							dInput = decimal.Divide(dInput, d2);
						}
						catch (ArithmeticException ex)
						{
							Log.err(ex.Message + " [" + dInput.ToString() + " / " + d2.ToString() + "] => use 'divide_trunc' operation instead of 'divide' to get an integer?");
						}
					}
				}
			}
			if (dInput != FormatOperation.DECIMAL_NULL)
			{
				output = StringX.valueOf(dInput);
			}
			return output;
		}
	}
}
