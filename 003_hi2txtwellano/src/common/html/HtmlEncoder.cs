/*
 * Escapes text for HTML output in two separate ways. encode swaps the five markup characters for
 * named entities, and encodeEntities turns characters above U+007F into decimal numeric
 * references. Both walk the string one character at a time into a buffer sized to the input. When
 * nothing was replaced they return the original string instance, so null and empty input come back
 * as given.
 */
using System.Collections.Generic;
using hi2txt.lang_java;

namespace hi2txt.wellano.common.html
{
	public static class HtmlEncoder
	{
		public static readonly string ESCAPE_CHARS = "<>&\"'";
		/// <summary>
		/// Entries line up by index with ESCAPE_CHARS, so the n-th character maps to the n-th
		/// entity; the two must keep the same length and order.
		/// </summary>
		public static readonly IList<string> ESCAPE_STRINGS = new List<string>() { "&lt;", "&gt;", "&amp;", "&quot;", "&apos;" };
		private static readonly string UNICODE_LOW = " ";
		private static readonly string UNICODE_HIGH = "\u007F";
		public static string encode(string content)
		{
			string result = content;
			if (content != null && content.length() > 0)
			{
				bool modified = false;
				System.Text.StringBuilder buf = new System.Text.StringBuilder(content.length());
				for (int i = 0, loop = content.length(); i < loop; i++)
				{
					string ch = content.substring(i, i + 1);
					int pos = -1;
					for (int j = 0; j < HtmlEncoder.ESCAPE_CHARS.length(); j++)
					{
						// pos ends as the index of the character in ESCAPE_CHARS, or -1 when it is
						// not there; e.g. "a<b" gives "a&lt;b".
						if (ch.compareTo(HtmlEncoder.ESCAPE_CHARS.charAt(j) + "") == 0)
						{
							pos = j;
							break;
						}
					}
					if (pos > -1)
					{
						buf.append(HtmlEncoder.ESCAPE_STRINGS.get(pos));
						modified = true;
					}
					else
					{
						buf.append(ch);
					}
				}
				if (modified)
				{
					result = buf.ToString();
				}
			}
			return result;
		}
		public static string encodeEntities(string content)
		{
			string result = content;
			if (content != null && content.length() > 0)
			{
				bool modified = false;
				System.Text.StringBuilder buf = new System.Text.StringBuilder(content.length());
				for (int i = 0, loop = content.length(); i < loop; i++)
				{
					string ch = content.substring(i, i + 1);
					// A character whose compareTo against U+007F is below 1 is copied; any other
					// is written from its UTF-16 code, so code 233 becomes "&#233;".
					if (ch.compareTo(HtmlEncoder.UNICODE_HIGH) < 1)
					{
						buf.append(ch);
					}
					else
					{
						buf.append("&#").append((int) ch.charAt(0)).append(";");
						modified = true;
					}
				}
				if (modified)
				{
					result = buf.ToString();
				}
			}
			return result;
		}
	}
}
