/*
 * Turns a table description from XML into a set of output fields and decides which data lines the
 * table prints and in what order. loadDescription reads the sort, ignore, line-limit and display
 * settings. getMaxLines takes the longest data series the fields reach as the line count, and
 * getSortedIterationOrder turns it into an array of source line indexes, sorted by one field when
 * configured. For each line, isIgnored applies the line limit, keep-first, keep-value filters and
 * the ignore rule, and the array overload drops the whole table when all lines are dropped.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using hi2txt.wellano.common.xml;
using hi2txt.wellano.hi2txt.model.format;
using hi2txt.lang_common.util;
using hi2txt.lang_java.util;
using hi2txt.lang_java;

namespace hi2txt.wellano.hi2txt.model
{
	/// <summary>
	/// The dictionary maps each field id to its OutputField, and the lookups for sort, ignore and
	/// keep values go through it.
	/// </summary>
	public class OutputTable:Dictionary<String, OutputField>, OutputData
	{
		public OutputTable()
		{
		}
		
		public virtual OutputTable loadDescription(XmlNode pXML, IDictionary<String, Format> pFormats, XmlNode pRoot)
		{
			mId = XMLTags.readAttribute(pXML, "table", "id", mId, XMLTags.Presence.OPTIONAL);
			
			mSort = XMLTags.readAttribute(pXML, "table", "sort", mSort, XMLTags.Presence.OPTIONAL);
			mSortOrder = XMLTags.readAttribute(pXML, "table", "sort-order", mSortOrder, XMLTags.Presence.OPTIONAL);
			if (mSortOrder != null && !mSortOrder.equals("asc") && !mSortOrder.equals("desc"))
			{
				Log.err("table sort-order attribute must be 'asc' or 'desc'");
			}
			
			OutputField.loadFormats(pXML, "table", pFormats, mSortFormats, "sort-format", pRoot);
			
			// The value is split at the last ':', so "rank:0" gives field "rank" and value "0",
			// and "a:b:c" gives field "a:b" and value "c". Without a colon the value is "", so the
			// rule matches empty cells.
			String ignore = XMLFactory.getAttributeN(pXML, "line-ignore");
			if (ignore != null && !ignore.isEmpty())
			{
				int p = ignore.lastIndexOf(":");
				if (p >= 0)
				{
					mIgnoreValue = ignore.substring(p + 1);
					mIgnore = ignore.substring(0, p);
				}
				else
				{
					mIgnoreValue = "";
					mIgnore = ignore;
				}
			}
			
			mIgnoreOperator = XMLTags.readAttribute(pXML, "table", "line-ignore-operator", mIgnoreOperator, XMLTags.Presence.OPTIONAL);
			
			// Left at -1 when absent, and isIgnored treats that as no limit.
			mMaxNbrOfLines = XMLTags.readAttributeAsInteger(pXML, "table", "lines-max", mMaxNbrOfLines, XMLTags.Presence.OPTIONAL);
			mDisplay = XMLTags.readAttribute(pXML, "table", "display", mDisplay, XMLTags.Presence.OPTIONAL);
			return this;
		}
		
		public virtual bool mustDisplay(String pRequestedDisplay)
		{
			if (pRequestedDisplay != null)
			{
				switch (pRequestedDisplay)
				{
					case "always":
						if (mDisplay != null)
						{
							return mDisplay.equals("always");
						}
						break;
					
					case "extra":
						if (mDisplay != null && !mDisplay.equals("always"))
						{
							return mDisplay.equals("extra");
						}
						return true;
					
					case "debug":
						if (mDisplay != null && !mDisplay.equals("always") && !mDisplay.equals("extra"))
						{
							return mDisplay.equals("debug");
						}
						return true;
					
					default:
						return true;

				}
				return true;
			}
			return true;
		}
		
		public virtual bool isIgnored(IDictionary<String, IList<Object>> pDataSeries, int pLineIndex, int pOrderedLineIndex, String pParentValue, int pNumberOfLineAlreadyPrinted, IList<String> pKeepColumns, IList<String> pKeepValues, bool pKeepFirst)
		{
			if (mMaxNbrOfLines >= 0 && pNumberOfLineAlreadyPrinted >= mMaxNbrOfLines)
			{
				return true;
			}
			
			if (pLineIndex == 0 & pKeepFirst)
			{
				return false;
			}
			
			if (pKeepValues != null)
			{
				
				foreach (String keepValue in pKeepValues)
				{
					// Each entry has the form "field:value", and only the part before the second
					// ':' counts as the value. A line is dropped when any named field's formatted
					// value differs from it, ignoring case. Entries without a colon or naming an
					// unknown field are skipped.
					String[] keepField = keepValue.split(":");
					if (keepField.Length > 1)
					{
						String keepTag = keepField[0];
						String keepFieldValue = keepField[1];
						OutputField field = MyJavaExtensions.get<String, OutputField>(this, keepTag);
						if (field != null)
						{
							Object readValue = OutputField.getValue(field, pDataSeries, pLineIndex, pOrderedLineIndex, pParentValue);
							readValue = readValue == null?"":readValue;
							if (!StringX.valueOf(readValue).equalsIgnoreCase(keepFieldValue))
							{
								return true;
							}
						}
					}
				}
			}
			
			if (mIgnore != null)
			{
				OutputField field = MyJavaExtensions.get<String, OutputField>(this, mIgnore);
				if (field != null)
				{
					Object readValue = OutputField.getValue(field, pDataSeries, pLineIndex, pOrderedLineIndex, pParentValue);
					readValue = readValue == null?"":readValue;
					
					if (mIgnoreValue != null)
					{
						// The operator defaults to "==". For example, with "score:100" and "<", a
						// line whose value is 50 is dropped. If either side is not a decimal
						// number the numeric operators keep the line, and an unknown operator also
						// keeps it.
						String ignoreOperator = mIgnoreOperator;
						if (ignoreOperator == null || ignoreOperator.length() <= 0)
						{
							ignoreOperator = "==";
						}
						switch (ignoreOperator)
						{
							
							case "<":
								try
								{
									return decimal.Parse(StringX.valueOf(readValue), CultureInfo.InvariantCulture).CompareTo(decimal.Parse(StringX.valueOf(mIgnoreValue), CultureInfo.InvariantCulture)) < 0;
								}
								catch (FormatException)
								{
									return false;
								}
							
							case "==":
								return StringX.valueOf(readValue).equals(mIgnoreValue);
							
							case ">":
								try
								{
									return decimal.Parse(StringX.valueOf(readValue), CultureInfo.InvariantCulture).CompareTo(decimal.Parse(StringX.valueOf(mIgnoreValue), CultureInfo.InvariantCulture)) > 0;
								}
								catch (FormatException)
								{
									return false;
								}
							
							case ">=":
								try
								{
									return decimal.Parse(StringX.valueOf(readValue), CultureInfo.InvariantCulture).CompareTo(decimal.Parse(StringX.valueOf(mIgnoreValue), CultureInfo.InvariantCulture)) >= 0;
								}
								catch (FormatException)
								{
									return false;
								}
							
							case "<=":
								try
								{
									return decimal.Parse(StringX.valueOf(readValue), CultureInfo.InvariantCulture).CompareTo(decimal.Parse(StringX.valueOf(mIgnoreValue), CultureInfo.InvariantCulture)) <= 0;
								}
								catch (FormatException)
								{
									return false;
								}
							
							case "!=":
								return !StringX.valueOf(readValue).equals(mIgnoreValue);

						}
					}
				}
			}
			return false;
		}
		
		public virtual String getId()
		{
			return mId;
		}
		
		/// <summary>
		/// The table counts as ignored only if every line would be, and an empty array counts as
		/// ignored. Each line is checked with its position used as both indexes, a null parent
		/// value and zero lines printed.
		/// </summary>
		public virtual bool isIgnored(IDictionary<String, IList<Object>> pDataSeries, int[] linesOrder, IList<String> pKeepColumns, IList<String> pKeepValues, bool pKeepFirst)
		{
			for (int i = 0; i < linesOrder.Length; i++)
			{
				if (!isIgnored(pDataSeries, i, i, null, 0, pKeepColumns, pKeepValues, pKeepFirst))
				{
					return false; // ignore table only if ALL lines are ignored
				}
			}
			return true;
		}
		
		/// <summary>
		/// The line count is the largest number of values any field reaches. Fields that reach none
		/// fall back to the series named by their formats' fields, including single-field formats,
		/// which getNbrOfValues skips.
		/// </summary>
		public virtual int getMaxLines(IDictionary<String, IList<Object>> pDataSeries)
		{
			OutputTable outputTableDef = this;
			int nMaxLines = 0;
			
			foreach (String fieldId in outputTableDef.Keys)
			{
				OutputField field = outputTableDef[fieldId];
				int nbrOfValues = OutputField.getNbrOfValues(field, pDataSeries);
				if (nbrOfValues > 0)
				{
					if (nbrOfValues > nMaxLines)
					{
						nMaxLines = nbrOfValues;
					}
				}
				else
				{
					foreach (Format format in field.getFormats())
					{
						IList<String> fields = format.getFields();
						if (fields != null)
						{
							foreach (String fieldStr in fields)
							{
								IList<Object> values = MyJavaExtensions.get<String, IList<Object>>(pDataSeries, fieldStr);
								if (values != null && values.size() > nMaxLines)
								{
									nMaxLines = values.size();
								}
							}
						}
					}
				}
			}
			return nMaxLines;
		}

		/// <summary>
		/// Returns source line indexes in output order. For example, sort values [30, 10, 20]
		/// ascending give [1, 2, 0]. Without a sort, with at most one line or with an unknown sort
		/// field, it returns 0..n-1.
		/// </summary>
		public virtual int[] getSortedIterationOrder(IDictionary<String, IList<Object>> pDataSeries)
		{
			int[] indexes = null;
			
			int nMaxLines = getMaxLines(pDataSeries);

			if (mSort != null && nMaxLines > 1)
			{
				OutputField sortOutputField = MyJavaExtensions.get<String, OutputField>(this, mSort);
				if (sortOutputField != null)
				{
					List<IndexValue> values = new List<IndexValue>();
					
					for (int i = 0; i < nMaxLines; ++i)
					{
						Object sortValue = OutputField.getValue(sortOutputField, pDataSeries, i, i, null);
						// A missing sort value sorts as 0.
						values.add(new IndexValue(i, sortValue != null?sortValue:0));
					}
					
					short order = mSortOrder != null && mSortOrder.equals("desc")?IndexValueComparator.ORDER_DESC:IndexValueComparator.ORDER_ASC;
					
					Collections.sort<IndexValue>(values, new IndexValueComparator(mSortFormats).setOrder(order));
					
					indexes = new int[values.size()];
					
					for (int i = 0; i < values.size(); i++)
					{
						indexes[i] = values.get(i).getIndex();
					}
					return indexes;
				}
			}
			
			indexes = new int[nMaxLines];
			for (int i = 0; i < nMaxLines; i++)
			{
				indexes[i] = i;
			}
			return indexes;
		}
		
		private class IndexValue
		{
			private int mIndex;
			private Object mValue;
			
			public IndexValue(int index, Object value)
			{
				mIndex = index;
				mValue = value;
			}
			
			/// <summary>
			/// Runs the value through the sort formats and parses it as a decimal. A
			/// FormatException is thrown for text that is not a number, and the comparator catches
			/// it.
			/// </summary>
			public virtual decimal getValueAsInteger(IList<Format> formats)
			{
				return decimal.Parse(InputData.format(mValue, formats), CultureInfo.InvariantCulture);
			}
			
			public virtual String getValueAsString(IList<Format> formats)
			{
				return InputData.format(mValue, formats);
			}
			
			public virtual int getIndex()
			{
				return mIndex;
			}
		}
		
		private class IndexValueComparator:IComparer<IndexValue>
		{
			public const short ORDER_ASC = 0;
			public const short ORDER_DESC = 1;
			
			public IndexValueComparator(IList<Format> formats)
			{
				mFormats = formats;
			}
			
			/// <summary>
			/// Compares numerically and breaks ties by source index, so equal values keep their
			/// source order when ascending. If either value is not a number, the pair is compared
			/// as invariant-culture strings.
			/// </summary>
			public virtual int Compare(IndexValue i1, IndexValue i2)
			{
				int ret = 0;
				try
				{
					ret = i1.getValueAsInteger(mFormats).CompareTo(i2.getValueAsInteger(mFormats));
					if (ret == 0)
					{
						ret = i1.getIndex().CompareTo(i2.getIndex());
					}
				}
				catch (FormatException)
				{
					ret = String.Compare(i1.getValueAsString(mFormats), i2.getValueAsString(mFormats), StringComparison.InvariantCulture);
				}
				
				// Descending negates the whole result, tie-break included, so equal values at
				// indexes 2 and 5 come out as 5 then 2.
				return mOrder != ORDER_DESC?ret:-ret;
			}
			
			public virtual IndexValueComparator setOrder(short order)
			{
				mOrder = order;
				return this;
			}
			
			protected internal short mOrder;
			protected internal IList<Format> mFormats;
		}
		
		protected internal String mId = null;
		
		protected internal String mSort = null;
		protected internal String mSortOrder = null;
		protected internal IList<Format> mSortFormats = new List<Format>();
		
		protected internal String mIgnore = null;
		protected internal String mIgnoreValue = null;
		protected internal String mIgnoreOperator = null;
		
		protected internal int mMaxNbrOfLines = - 1;
		/// <summary>
		/// Compared with the requested level by mustDisplay, and when null the table is shown at
		/// every level.
		/// </summary>
		protected internal String mDisplay = null;    // display condition for the table
	}
	
}
