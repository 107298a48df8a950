/*
 * Rounds a numeric value to an integer, half away from zero. The value comes from input unless
 * inputAsOperationInput is set and explicit fields exist, and a last field, when present, replaces
 * it. The text is cleaned with cleanForNumericTarget, parsed with the invariant culture and
 * written back through BigInteger, so no decimal places remain: "2.5" gives "3" and "-2.5" gives
 * "-3".
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using hi2txt;
using hi2txt.lang_common.math;
using hi2txt.lang_common.util;
using hi2txt.lang_java;

namespace hi2txt.wellano.hi2txt.model.format
{
	internal class FormatOperationRound : FormatOperation
	{
		public override string apply(string input, IDictionary<string, IList<object>> pDataSeries, int pIndex, int pOrderedIndex, bool inputAsOperationInput)
		{
			string output = null;
			if (!inputAsOperationInput || !this.hasExplicitFields())
			{
				if (input != null && input.length() > 0)
				{
					output = input;
				}
			}
			if (this.mFields != null && this.mFields.Count > 0)
			{
				output = StringX.valueOf(OutputField.getValue(this.mFields[this.mFields.Count - 1], pDataSeries, pIndex, pOrderedIndex, inputAsOperationInput ? input : null));
			}
			
			BigInteger lo = new BigInteger();
			bool modifi = false;
			try
			{
				decimal n = decimal.Parse(FormatOperation.cleanForNumericTarget(output), System.Globalization.CultureInfo.InvariantCulture);
				
				n = decimal.Round(n, 0, MidpointRounding.AwayFromZero);

				lo = new BigInteger(n);
				modifi = true;
			}
			catch (System.ArithmeticException loE)
			{
				Log.err(loE.Message);
			}
			if (modifi)
			{
				output = StringX.valueOf(lo);
			}
			return output;
		}
	}
}
