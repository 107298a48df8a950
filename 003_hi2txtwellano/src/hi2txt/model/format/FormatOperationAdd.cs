/*
 * Sums the operands through the FormatOperationDecimal fold: 3, 4 and 5 give 12.
 */
using hi2txt.lang_common.util;
namespace hi2txt.wellano.hi2txt.model.format
{
	internal class FormatOperationAdd : FormatOperationDecimal
	{
		public override decimal operation(decimal d1, decimal d2)
		{
			return decimal.Add(d1, d2);
		}
	}
}
