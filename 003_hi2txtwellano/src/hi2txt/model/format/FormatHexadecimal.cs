/*
 * Renders a value as hex text with a "0x" prefix: a BigInteger goes through
 * BigIntegerX.toHexaString, anything else through ToString, so a string "ff" gives "0xff". A null
 * value or empty text yields "" with no prefix.
 */
using hi2txt.lang_common.math;
using hi2txt.lang_common.util;
using System.Collections.Generic;
using System.Numerics;
namespace hi2txt.wellano.hi2txt.model.format
{
	internal class FormatHexadecimal : Format
	{
		public FormatHexadecimal()
		{
			mId = "hexadecimal_string";
		}
		public override string format(object o, IDictionary<string, System.Collections.Generic.IList<object>> pDataSeries, int pIndex, int pOrderedIndex)
		{
			string str = "";
			if (o != null)
			{
				object value = o is BigInteger ? BigIntegerX.toHexaString((BigInteger)o) : o;
				str = (value == null ? null : value.ToString()) ?? "";
				if (str.Length > 0)
				{
					str = "0x" + str;
				}
			}
			return str;
		}
	}
}
