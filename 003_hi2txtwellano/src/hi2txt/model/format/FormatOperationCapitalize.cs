/*
 * Upper-cases the first character of one text value and leaves the rest as is, so "hello world"
 * becomes "Hello world".
 */
using hi2txt.lang_common.util;
using hi2txt.lang_java.lang;
using hi2txt.lang_java;
using System.Collections.Generic;
namespace hi2txt.wellano.hi2txt.model.format
{
	internal class FormatOperationCapitalize : FormatOperation
	{
		public override string apply(string input, System.Collections.Generic.IDictionary<string, System.Collections.Generic.IList<object>> pDataSeries, int pIndex, int pOrderedIndex, bool inputAsOperationInput)
		{
			string output = null;
			string line = null;
			if (!inputAsOperationInput || !hasExplicitFields())
			{
				if (input != null)
				{
					line = input;
				}
			}
			// Each field overwrites line, so only the last field's value is capitalized; with no
			// fields the input is used.
			if (mFields != null)
			{
				IEnumerator<OutputField> iterator = mFields.GetEnumerator();
				while (iterator.MoveNext())
				{
					OutputField field = iterator.Current;
					line = StringX.valueOf(OutputField.getValue(field, pDataSeries, pIndex, pOrderedIndex, inputAsOperationInput ? input : null));
				}
			}
			if (line != null)
			{
				line = capitalize(line);
			}
			if (line != null)
			{
				output = line;
			}
			return output;
		}

		private string capitalize(string line)
		{
			// Empty text is returned unchanged.
			if (line.Length > 0)
			{
				return Character.toUpperCase(line.charAt(0)).ToString() + (line.Length > 1 ? line.substring(1) : "");
			}
			return line;
		}
	}
}
