using hi2txt.lang_common.math;
using hi2txt.lang_common.util;
using hi2txt.lang_java;
using System.Collections.Generic;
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
			if (input != null && MyJavaExtensions.length(input) > 0)
			{
				input = global::hi2txt.wellano.hi2txt.model.format.FormatOperation.cleanForNumericTarget(input);
			}
			decimal dInput = global::hi2txt.wellano.hi2txt.model.format.FormatOperation.DECIMAL_NULL;
			if (!inputAsOperationInput || !hasExplicitFields())
			{
				if (input != null && MyJavaExtensions.length(input) > 0)
				{
					dInput = decimal.Parse(input, global::System.Globalization.CultureInfo.InvariantCulture);
				}
			}
			if (mFields != null)
			{
				global::System.Collections.Generic.IEnumerator<global::hi2txt.wellano.hi2txt.model.OutputField> iterator = mFields.GetEnumerator();
				while (iterator.MoveNext())
				{
					OutputField field = iterator.Current;
					decimal dField = decimal.Parse(global::hi2txt.wellano.hi2txt.model.format.FormatOperation.cleanForNumericTarget(global::hi2txt.lang_common.util.StringX.valueOf(global::hi2txt.wellano.hi2txt.model.OutputField.getValue(field, pDataSeries, pIndex, pOrderedIndex, inputAsOperationInput ? input : null))), global::System.Globalization.CultureInfo.InvariantCulture);
					decimal d2 = global::hi2txt.wellano.hi2txt.model.format.FormatOperation.DECIMAL_NULL;
					if (dInput == global::hi2txt.wellano.hi2txt.model.format.FormatOperation.DECIMAL_NULL)
					{
						dInput = dField;
					}
					else
					{
						d2 = dField;
					}
					if (d2 != global::hi2txt.wellano.hi2txt.model.format.FormatOperation.DECIMAL_NULL && d2.CompareTo(decimal.Zero) != 0)
					{
						// Element 1 of the pair is the remainder; element 0 is the quotient.
						dInput = global::hi2txt.lang_java.math.BigDecimalUtil.divideAndRemainder(dInput, d2)[1];
					}
				}
			}
			if (dInput != global::hi2txt.wellano.hi2txt.model.format.FormatOperation.DECIMAL_NULL)
			{
				output = global::hi2txt.lang_common.util.StringX.valueOf(dInput);
			}
			return output;
		}
	}
}
