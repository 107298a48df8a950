/*
 * Shifts an integer value right by one or more counts. The decimal built from 12344321 marks "no
 * value yet". The input, when used, becomes the starting value; the first field fills the value if
 * it is still unset, and each further field is a shift count. E.g. with no input and fields "20"
 * and "2", 20 >> 2 gives "5". If nothing is set, the output stays null.
 */
using System.Collections.Generic;
using System.Numerics;
using hi2txt;
using hi2txt.lang_common.util;
using hi2txt.lang_java;

namespace hi2txt.wellano.hi2txt.model.format
{
	internal class FormatOperationShift : FormatOperation
	{
		public override string apply(string input, IDictionary<string, IList<object>> pDataSeries, int pIndex, int pOrderedIndex, bool inputAsOperationInput)
		{
			string output = null;
			if (input != null && input.length() > 0)
			{
				input = FormatOperation.cleanForNumericTarget(input);
			}
			decimal shifted = new decimal(12344321, 0, 0, true, (byte)4);
			if (!inputAsOperationInput || !this.hasExplicitFields())
			{
				if (input != null && input.length() > 0)
				{
					// Non-numeric text makes decimal.Parse throw, and the exception leaves this
					// method.
					shifted = decimal.Parse(input, System.Globalization.CultureInfo.InvariantCulture);
				}
			}
			if (this.mFields != null)
			{
				foreach (OutputField field in this.mFields)
				{
					string valueStr = StringX.valueOf(OutputField.getValue(field, pDataSeries, pIndex, pOrderedIndex, inputAsOperationInput ? input : null));
					decimal n = decimal.Parse(FormatOperation.cleanForNumericTarget(valueStr), System.Globalization.CultureInfo.InvariantCulture);
					
					decimal operand = new decimal(12344321, 0, 0, true, (byte)4);
					if (shifted == new decimal(12344321, 0, 0, true, (byte)4))
					{
						shifted = n;
					}
					else
					{
						operand = n;
					}
					if (operand != new decimal(12344321, 0, 0, true, (byte)4))
					{
						// Both sides pass through BigInteger, which drops any fraction, so 20.9
						// shifted by 1.7 is 20 >> 1, i.e. 10.
						shifted = (decimal)( new BigInteger(shifted) >> ((int)(new BigInteger(operand))));
					}
				}
			}
			if (shifted != new decimal(12344321, 0, 0, true, (byte)4))
			{
				output = StringX.valueOf(new BigInteger(shifted));
			}
			return output;
		}
	}
}
