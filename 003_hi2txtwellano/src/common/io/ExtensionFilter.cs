/*
 * Accepts names ending with a fixed suffix, ignoring case; the suffix is lowercased and trimmed
 * once in the constructor, so ".TXT " matches "notes.txt".
 */
using hi2txt.lang_java;
using hi2txt.lang_java.io;

namespace hi2txt.wellano.common.io
{
	public class ExtensionFilter
	{
		private string mExtension;
		public ExtensionFilter(string pExtension)
		{
			this.mExtension = pExtension.toLowerCase().trim();
		}
		public bool accept(string pName)
		{
			return pName.toLowerCase().endsWith(this.mExtension);
		}
	}
}
