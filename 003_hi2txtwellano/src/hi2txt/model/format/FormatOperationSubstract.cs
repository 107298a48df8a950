/*
 * Supplies subtraction, first minus second, as the decimal operation of a FormatOperationDecimal:
 * 7.5 and 2 give 5.5.
 */
using hi2txt;
using hi2txt.lang_common.util;
using hi2txt.lang_java;

namespace hi2txt.wellano.hi2txt.model.format
{
	internal class FormatOperationSubstract : FormatOperationDecimal
	{
		public override decimal operation(decimal d1, decimal d2)
		{
			return decimal.Subtract(d1, d2);
		}
	}
}
