using hi2txt.lang_common.util;
using hi2txt.lang_java;
using System;
using System.Collections.Generic;
namespace hi2txt.wellano.hi2txt.model.format
{
	/// <summary>
	/// The same fold as the decimal operations, but dividing. A zero divisor is skipped and leaves
	/// the accumulator as it was: 100 with fields 4 and 0 gives 25.
	/// </summary>
	internal class FormatOperationDivide : FormatOperation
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
						try
						{
							// An overflow raises an ArithmeticException. It is logged with both
							// operands, and the accumulator keeps its previous value.
							dInput = decimal.Divide(dInput, d2);
						}
						catch (global::System.ArithmeticException ex)
						{
							global::hi2txt.wellano.hi2txt.Log.err(ex.Message + " [" + dInput.ToString() + " / " + d2.ToString() + "] => use 'divide_trunc' operation instead of 'divide' to get an integer?");
						}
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
