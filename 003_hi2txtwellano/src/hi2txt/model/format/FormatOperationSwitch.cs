/*
 * Maps a value through a list of cases loaded from XML. createAndLoadDescription keeps, in
 * document order, every case whose loadDescription succeeds. apply then returns the output of the
 * first case matching the input.
 */
using System.Collections.Generic;
using System.Xml;
using hi2txt.lang_java;

namespace hi2txt.wellano.hi2txt.model.format
{
	internal class FormatOperationSwitch : FormatOperation
	{
		protected IList<FormatCase> mCases;
		protected FormatCase mCaseDefault;
		public static FormatOperation createAndLoadDescription(IList<XmlNode> cases, IDictionary<string, Format> pFormats, XmlNode pRoot)
		{
			// A null or empty case list gives null rather than an operation.
			if (cases != null && !cases.isEmpty())
			{
				FormatOperationSwitch result = new FormatOperationSwitch();
				foreach (XmlNode caseNode in cases)
				{
					FormatCase formatCase = new FormatCase();
					if (formatCase.loadDescription(caseNode, pFormats, pRoot))
					{
						if (result.mCases == null)
						{
							result.mCases = new List<FormatCase>();
						}
						result.mCases.add(formatCase);
						if (formatCase.isDefault())
						{
							// With several default cases the last one loaded is used; defaults
							// also stay in mCases, so they are tested in their turn.
							result.mCaseDefault = formatCase;
						}
					}
				}
				return result;
			}
			return null;
		}
		public override string apply(string input, IDictionary<string, IList<object>> pDataSeries, int pIndex, int pOrderedIndex, bool inputAsOperationInput)
		{
			string result = input;
			if (this.mCases != null)
			{
				bool matchFound = false;
				foreach (FormatCase formatCase in this.mCases)
				{
					if (formatCase.isMatching(result))
					{
						result = formatCase.getOutput(input);
						matchFound = true;
						break;
					}
				}
				// When no case matches and there is no default, or when no case loaded at all, the
				// input is returned unchanged.
				if (!matchFound && this.mCaseDefault != null)
				{
					result = this.mCaseDefault.getOutput(input);
				}
			}
			return result;
		}
	}
}
