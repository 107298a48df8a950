/*
 * Divides the first operand by each later one, cuts the quotient to a whole number after every
 * step and prints an integer.
 */
using hi2txt.wellano.common.xml;
using hi2txt.lang_common.math;
using hi2txt.lang_common.util;
using hi2txt.lang_java;
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Globalization;
namespace hi2txt.wellano.hi2txt.model.format
{
	internal class FormatOperationDivideTrunc : FormatOperation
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
					if (d2 != FormatOperation.DECIMAL_NULL && d2.CompareTo(decimal.Zero) != 0)
					{
						// Unlike divide and divide_round there is no catch here, so an
						// OverflowException from decimal.Divide leaves apply.
						dInput = decimal.Divide(dInput, d2);
						// Truncation is toward zero: 7 / 2 gives 3 and -7 / 2 gives -3; zero
						// divisors are skipped by the check above.
						dInput = decimal.Truncate(dInput);
					}
				}
			}
			if (dInput != FormatOperation.DECIMAL_NULL)
			{
				// new BigInteger also drops the fraction of an operand that never went through a
				// division, so "2.7" alone gives 2.
				output = StringX.valueOf(new BigInteger(dInput));
			}
			return output;
		}
	}
}
