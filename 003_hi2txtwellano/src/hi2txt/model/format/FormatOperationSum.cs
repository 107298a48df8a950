/*
 * Adds numbers in decimal from the input and the fields. The decimal built from 12344321 marks "no
 * value yet": the first number found becomes the sum and each later one is added, and if none is
 * found the output is null. Every text goes through cleanForNumericTarget before parsing, and a
 * non-numeric one makes decimal.Parse throw.
 */
using System.Collections.Generic;
using hi2txt;
using hi2txt.lang_common.util;
using hi2txt.lang_java;

namespace hi2txt.wellano.hi2txt.model.format
{
	internal class FormatOperationSum : FormatOperation
	{
		public override string apply(string input, IDictionary<string, IList<object>> pDataSeries, int pIndex, int pOrderedIndex, bool inputAsOperationInput)
		{
			string output = null;
			if (input != null && input.length() > 0)
			{
				input = FormatOperation.cleanForNumericTarget(input);
			}
			decimal sum = new decimal(12344321, 0, 0, true, (byte)4);
			if (!inputAsOperationInput || !this.hasExplicitFields())
			{
				if (input != null && input.length() > 0)
				{
					sum = decimal.Parse(input, System.Globalization.CultureInfo.InvariantCulture);
				}
			}
			if (this.mFields != null)
			{
				// A single "column" field is summed down its whole series, ignoring pIndex: values
				// 1, 2, 3 give 6, plus the input when that is used.
				if (this.mFields.size() == 1 && this.mFields.get(0).getType().equals("column"))
				{
					OutputField field = this.mFields.get(0);
					int loop = OutputField.getNbrOfValues(field, pDataSeries);
					for (int i = 0; i < loop; i++)
					{
						// Both index arguments take i, so every row of the series is read in
						// stored order.
						string valueStr = StringX.valueOf(OutputField.getValue(field, pDataSeries, i, i, inputAsOperationInput ? input : null));
						decimal n = decimal.Parse(FormatOperation.cleanForNumericTarget(valueStr), System.Globalization.CultureInfo.InvariantCulture);
						
						decimal operand = new decimal(12344321, 0, 0, true, (byte)4);
						if (sum == new decimal(12344321, 0, 0, true, (byte)4))
						{
							sum = n;
						}
						else
						{
							operand = n;
						}
						if (operand != new decimal(12344321, 0, 0, true, (byte)4))
						{
							sum = decimal.Add(sum, operand); 
						}
					}
				}
				else
				{
					// Otherwise each field contributes its value at the current row; e.g. fields
					// 1.5 and 2, with the input 3 in use, give 6.5.
					foreach (OutputField field in this.mFields)
					{
						decimal n = decimal.Parse(FormatOperation.cleanForNumericTarget(StringX.valueOf(OutputField.getValue(field, pDataSeries, pIndex, pOrderedIndex, inputAsOperationInput ? input : null))), System.Globalization.CultureInfo.InvariantCulture);
						
						decimal operand = new decimal(12344321, 0, 0, true, (byte)4);
						if (sum == new decimal(12344321, 0, 0, true, (byte)4))
						{
							sum = n;
						}
						else
						{
							operand = n;
						}
						if (operand != new decimal(12344321, 0, 0, true, (byte)4))
						{
							sum = decimal.Add(sum, operand); 
						}
					}
				}
			}
			if (sum != new decimal(12344321, 0, 0, true, (byte)4))
			{
				output = StringX.valueOf(sum);
			}
			return output;
		}
	}
}
