/*
 * Multiplies the operands in the decimal fold; an out-of-range product throws OverflowException.
 */
using hi2txt.lang_common.util;
namespace hi2txt.wellano.hi2txt.model.format
{
	internal class FormatOperationMultiply : FormatOperationDecimal
	{
		public override decimal operation(decimal d1, decimal d2)
		{
			return decimal.Multiply(d1, d2);
		}
	}
}
