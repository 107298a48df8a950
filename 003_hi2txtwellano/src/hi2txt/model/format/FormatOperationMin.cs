/*
 * Keeps the smaller operand in the decimal fold; on a tie the accumulator d1 is kept.
 */
using hi2txt.lang_common.util;
namespace hi2txt.wellano.hi2txt.model.format
{
	internal class FormatOperationMin : FormatOperationDecimal
	{
		public override decimal operation(decimal d1, decimal d2)
		{
			return d2.CompareTo(d1) >= 0 ? d1 : d2;
		}
	}
}
