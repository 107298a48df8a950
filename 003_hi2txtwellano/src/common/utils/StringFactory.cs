/*
 * equalsS treats two nulls as equal and one null as unequal; isTrue accepts "1" exactly, and
 * "true" or "yes" in any case.
 */
using System;
using hi2txt.lang_java;

namespace hi2txt.wellano.common.utils
{
	internal static class StringFactory
	{
		public static bool equalsS(string s1, string s2)
		{
			if (s1 == null || s2 == null)
			{
				return s1 == null && s2 == null;
			}
			return s1.Equals(s2);
		}
		public static bool isTrue(string str)
		{
			return str.Equals("1") || str.equalsIgnoreCase("true") || str.equalsIgnoreCase("yes");
		}
	}
}
