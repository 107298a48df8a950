/*
 * Describes one output field and works out the value it shows on a given line. loadDescription
 * reads the field's id, source, display level, format chain and constant text from an XML element,
 * and the static loadFormats resolves format ids against a shared dictionary, adding new entries
 * to it. At output time getValue picks either the constant text or one entry of the named data
 * series and passes it through format, which chains the field's formats in order. getNbrOfValues
 * and mustDisplay let the owning table size its lines and filter columns.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using hi2txt.wellano.hi2txt.model.format;
using hi2txt.lang_java;
using hi2txt.wellano.hi2txt.model;
using hi2txt.wellano.common.xml;
using hi2txt.wellano.hi2txt;
using hi2txt.lang_common.util;
using hi2txt.lang_java.math;
namespace hi2txt.wellano.hi2txt.model
{
	public class OutputField : OutputData
	{
		public OutputField()
		{
		}
		
		public OutputField(String pId, String pTextContent)
		{
			mId = pId;
			mTextContent = pTextContent;
		}
		
		public virtual IList<Format> getFormats()
		{
			return mFormats;
		}
		
		public virtual String getId()
		{
			return mId;
		}
		
		public virtual String getSrc()
		{
			return mSrc;
		}
		
		public virtual String getType()
		{
			return mType;
		}
		
		/// <summary>
		/// Hidden ids are rejected first, then, when a keep list is non-empty, ids missing from it.
		/// After that the requested level is compared with the field's own display attribute. For
		/// example, a request of "extra" shows fields marked "extra", "always" or unmarked, but
		/// hides "debug". A request of "always" shows only "always" and unmarked fields. A null or
		/// unknown request shows everything.
		/// </summary>
		public virtual bool mustDisplay(String pRequestedDisplay, IList<String> pHideColumns, IList<String> pKeepColumns)
		{
			if (pHideColumns.Contains(getId()))
			{
				return false;
			}
			if (pKeepColumns.size() > 0 && !pKeepColumns.contains(getId()))
			{
				return false;
			}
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
		
		/// <summary>
		/// mType is set first because the attribute reads below use it as the element name.
		/// InnerText overwrites any text given to the constructor, so an element with text becomes
		/// a constant-valued field in getValue.
		/// </summary>
		public virtual OutputField loadDescription(XmlNode pXML, IDictionary<String, Format> pFormats, XmlNode pRoot)
		{
			mType = pXML.Name;
			mId = XMLTags.readAttribute(pXML, mType, "id", mId, XMLTags.Presence.OPTIONAL);
			mSrc = XMLTags.readAttribute(pXML, mType, "src", mSrc, XMLTags.Presence.OPTIONAL);
			loadFormats(pXML, mType, pFormats, mFormats, pRoot);
			mDisplay = XMLTags.readAttribute(pXML, mType, "display", mDisplay, XMLTags.Presence.OPTIONAL);
			mTextContent = pXML.InnerText;
			return this;
		}
		
		public static bool loadFormats(XmlNode pXML, String pNodeParentName, IDictionary<String, Format> pInputFormatsDefinition, IList<Format> pOutputFormatsReference, XmlNode pRoot)
		{
			return loadFormats(pXML, pNodeParentName, pInputFormatsDefinition, pOutputFormatsReference, "format", pRoot);
		}
		
		/// <summary>
		/// The attribute holds format ids separated by ';'. Each id is resolved in the shared
		/// dictionary, then from a matching format element under pRoot, then as an auto format that
		/// is added to the dictionary once. An empty attribute logs an error and returns false. An
		/// absent attribute, or a null dictionary, adds nothing and returns true. Unknown ids are
		/// logged but still give true.
		/// </summary>
		public static bool loadFormats(XmlNode pXML, String pNodeParentName, IDictionary<String, Format> pInputFormatsDefinition, IList<Format> pOutputFormatsReference, String pFormatTag, XmlNode pRoot)
		{
			String formatsAsString = XMLFactory.getAttributeN(pXML, pFormatTag);
			if (formatsAsString != null && formatsAsString.isEmpty())
			{
				Log.err(pNodeParentName + " " + pFormatTag + " attribute is invalid (defined but empty)");
				return false;
			}
			if (formatsAsString != null)
			{
				String[] formatsArray = formatsAsString.split(";");
				
				foreach (String fmt in formatsArray)
				{
					String formatID = fmt != null && fmt.equals("0x")?"hexadecimal_string":fmt;
					
					bool success = false;
					if (pInputFormatsDefinition != null)
					{
						Format format = MyJavaExtensions.get<String, Format>(pInputFormatsDefinition, formatID);
						if (format == null)
						{
							format = CmdTxt.addFormat(XMLFactory.XPath_getNode(pRoot, "format[@id=\"" + formatID + "\"]"), pInputFormatsDefinition, pRoot);
						}
						
						if (format != null)
						{
							pOutputFormatsReference.add(format);
							success = true;
						}
						
						if (!success)
						{
							format = Format.createAutoFormat(formatID);
							if (format != null)
							{
								if (!pInputFormatsDefinition.containsKey(format.getId()))
								{
									Log.trace("format defined :" + format.getId());
									pInputFormatsDefinition.Add(format.getId(), format);
								}
								pOutputFormatsReference.add(format);
							}
							else
							{
								Log.err(pNodeParentName + " " + pFormatTag + " attribute is invalid (the specified " + pFormatTag + " '" + formatID + "' is unknown)");
							}
						}
					}
				}
			}
			return true;
		}
		
		/// <summary>
		/// The formats form a pipeline: the first gets the raw value and each later one gets the
		/// previous string. For example, with formats [A, B], o becomes B(A(o)). With no formats
		/// the value is only stringified, and null stays null.
		/// </summary>
		public virtual String format(Object o, IDictionary<String, IList<Object>> pDataSeries, int pIndex, int pOrderedIndex)
		{
			String valStr = null;
			if (mFormats != null && mFormats.size() > 0)
			{
				bool first = true;
				
				foreach (Format fmt in mFormats)
				{
					valStr = fmt.format(first?o:valStr, pDataSeries, pIndex, pOrderedIndex);
					first = false;
				}
			}
			else
			{
				valStr = o != null?StringX.valueOf(o):null;
			}
			return valStr;
		}
		
		/// <summary>
		/// Non-empty constant text wins over any data. Otherwise the series is looked up by src, or
		/// by id when src is null, and the entry at pOrderedIndex is taken. An empty or missing
		/// series falls back to the special sources "index" and "unsorted_index", or else to
		/// pParentValue when src is null. Every result goes through the field's format chain.
		/// </summary>
		public static Object getValue(OutputField pField, IDictionary<String, IList<Object>> pDataSeries, int pIndex, int pOrderedIndex, String pParentValue)
		{
			String fieldSrc = pField.getSrc();
			
			Object readValue = null;
			if (pField.mTextContent != null && pField.mTextContent.length() > 0)
			{
				readValue = pField.mTextContent;
			}
			else
			{
				IList<Object> values = null;
				if (fieldSrc != null)
				{
					values = MyJavaExtensions.get<String, IList<Object>>(pDataSeries, fieldSrc);
				}
				else
				{
					values = MyJavaExtensions.get<String, IList<Object>>(pDataSeries, pField.getId());
				}
				
				if (values == null || values.size() <= 0)
				{
					if (fieldSrc != null)
					{
						// Handle special variables
						if (fieldSrc.Equals("index"))
						{
							// "index" yields pIndex and "unsorted_index" yields pOrderedIndex,
							// each as a big integer so the formats treat it as a number.
							readValue = BigIntegerUtil.valueOf(pIndex);
						}
						else if (fieldSrc.equals("unsorted_index"))
						{
							readValue = BigIntegerUtil.valueOf(pOrderedIndex);
						}
					}
					else if (pParentValue != null)
					{
						readValue = pParentValue;
					}
				}
				else if (pOrderedIndex < values.size())
				{
					readValue = values[pOrderedIndex];
				}
				else
				{
					// Past the end of its series, a field whose element is not "column" repeats
					// the first value on every line, while a column shows an empty cell.
					String fieldType = pField.getType();
					if (fieldType != null && !fieldType.equals("column") && values.size() > 0)
					{
						readValue = values[0];
					}
					else
					{
						readValue = "";
					}
				}
				
				// A key that exists for the id but gives no value still produces "" rather than
				// null, so formats get an empty string.
				if (readValue == null && pField.getId() != null && pDataSeries.containsKey(pField.getId()))
				{
					readValue = "";
				}
			}
			
			readValue = pField.format(readValue, pDataSeries, pIndex, pOrderedIndex);
			
			return readValue;
		}
		
		/// <summary>
		/// Constant text counts as one value. A src field counts its series. Otherwise the count is
		/// the longest series named by a multi-field format, falling back to the series under the
		/// field's own id.
		/// </summary>
		public static int getNbrOfValues(OutputField pField, IDictionary<String, IList<Object>> pDataSeries)
		{
			int nbrOfValues = 0;
			if (pField.mTextContent != null && pField.mTextContent.length() > 0)
			{
				nbrOfValues = 1;
			}
			else
			{
				IList<Object> values = null;
				String src = pField.getSrc();
				if (src != null)
				{
					values = MyJavaExtensions.get<String, IList<Object>>(pDataSeries, src);
					if (values != null && values.size() > nbrOfValues)
					{
						nbrOfValues = values.size();
					}
				}
				else
				{
					if (pField.mFormats != null)
					{
						foreach (Format format in pField.mFormats)
						{
							IList<String> fields = format.getFields();
							if (fields != null && fields.size() > 1)
							{
								foreach (String fieldStr in fields)
								{
									values = MyJavaExtensions.get<String, IList<Object>>(pDataSeries, fieldStr);
									if (values != null && values.size() > nbrOfValues)
									{
										nbrOfValues = values.size();
									}
								}
							}
						}
					}
					if (nbrOfValues <= 0)
					{
						values = MyJavaExtensions.get<String, IList<Object>>(pDataSeries, pField.getId());
						if (values != null && values.size() > nbrOfValues)
						{
							nbrOfValues = values.size();
						}
					}
				}
			}
			return nbrOfValues;
		}
		
		public virtual bool isImplicitField()
		{
			return mId != null && mId.endsWith("_tc");
		}
		
		public virtual bool isScore()
		{
			String tid = getId();
			return tid != null && tid.equalsIgnoreCase("SCORE");
		}
		
		private String mId = null;
		private String mSrc = null; //id of the input data
		private String mDisplay = null;
		private String mTextContent = null;
		private String mType = null;
		/// <summary>
		/// Formats in application order, filled by loadDescription through loadFormats.
		/// </summary>
		private IList<Format> mFormats = new List<Format>();
	}
	
}
