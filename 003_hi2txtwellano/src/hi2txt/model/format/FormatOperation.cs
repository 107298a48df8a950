/*
 * Base of the format operations. The static factory picks a subclass from the XML element name,
 * then loadDescription copies every attribute and builds the operand fields. Subclasses implement
 * apply, reading operands from mFields through OutputField.getValue and options through
 * getAttribute. Subclass constructors run before loadDescription, so defaults they set with
 * addAttribute are overwritten by XML attributes of the same name. Numeric subclasses share
 * cleanForNumericTarget and the DECIMAL_NULL marker.
 */
using hi2txt.wellano.common.xml;
using hi2txt.wellano.hi2txt.model;
using hi2txt.lang_common.util;
using hi2txt.lang_java.math;
using hi2txt.lang_java;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
namespace hi2txt.wellano.hi2txt.model.format
{
	public abstract class FormatOperation
	{
		/// <summary>
		/// Options read by subclasses; null until the first addAttribute.
		/// </summary>
		protected IDictionary<string, string> mAttributes;
		/// <summary>
		/// Operands in document order; null when the element had neither field children nor
		/// non-empty text.
		/// </summary>
		protected IList<OutputField> mFields;
		/// <summary>
		/// Marks "no operand yet" in the decimal folds; a real operand equal to this value is also
		/// taken as missing.
		/// </summary>
		public const decimal DECIMAL_NULL = -1234.4321m;

		/// <summary>
		/// Unknown element names return null and load nothing. Several names share a class:
		/// suffix/postfix, add/increment and decrement/substract.
		/// </summary>
		public static FormatOperation createAndLoadDescription(XmlNode pXML, IDictionary<string, Format> pFormats, XmlNode pRoot)
		{
			FormatOperation op = null;
			if ("concat".Equals(pXML.Name))
			{
				op = new FormatOperationConcat();
			}
			else
			{
				if ("divide".Equals(pXML.Name))
				{
					op = new FormatOperationDivide();
				}
				else
				{
					if ("multiply".Equals(pXML.Name))
					{
						op = new FormatOperationMultiply();
					}
					else
					{
						if ("pad".Equals(pXML.Name))
						{
							op = new FormatOperationPad();
						}
						else
						{
							if ("trim".Equals(pXML.Name))
							{
								op = new FormatOperationTrim();
							}
							else
							{
								if ("prefix".Equals(pXML.Name))
								{
									op = new FormatOperationPrefix();
								}
								else
								{
									if ("suffix".Equals(pXML.Name) || "postfix".Equals(pXML.Name))
									{
										op = new FormatOperationSuffix();
									}
									else
									{
										if ("add".Equals(pXML.Name) || "increment".Equals(pXML.Name))
										{
											op = new FormatOperationAdd();
										}
										else
										{
											if ("sum".Equals(pXML.Name))
											{
												op = new FormatOperationSum();
											}
											else
											{
												if ("decrement".Equals(pXML.Name) || "substract".Equals(pXML.Name))
												{
													op = new FormatOperationSubstract();
												}
												else
												{
													if ("max".Equals(pXML.Name))
													{
														op = new FormatOperationMax();
													}
													else
													{
														if ("min".Equals(pXML.Name))
														{
															op = new FormatOperationMin();
														}
														else
														{
															if ("trunc".Equals(pXML.Name))
															{
																op = new FormatOperationTrunc();
															}
															else
															{
																if ("divide_trunc".Equals(pXML.Name))
																{
																	op = new FormatOperationDivideTrunc();
																}
																else
																{
																	if ("divide_round".Equals(pXML.Name))
																	{
																		op = new FormatOperationDivideRound();
																	}
																	else
																	{
																		if ("round".Equals(pXML.Name))
																		{
																			op = new FormatOperationRound();
																		}
																		else
																		{
																			if ("remainder".Equals(pXML.Name))
																			{
																				op = new FormatOperationRemainder();
																			}
																			else
																			{
																				if ("replace".Equals(pXML.Name))
																				{
																					op = new FormatOperationReplace();
																				}
																				else
																				{
																					if ("shift".Equals(pXML.Name))
																					{
																						op = new FormatOperationShift();
																					}
																					else
																					{
																						if ("uppercase".Equals(pXML.Name))
																						{
																							op = new FormatOperationUppercase();
																						}
																						else
																						{
																							if ("lowercase".Equals(pXML.Name))
																							{
																								op = new FormatOperationLowercase();
																							}
																							else
																							{
																								if ("capitalize".Equals(pXML.Name))
																								{
																									op = new FormatOperationCapitalize();
																								}
																								else
																								{
																									if ("loopindex".Equals(pXML.Name))
																									{
																										op = new FormatOperationLoopIndex();
																									}
																									else
																									{
																										if ("script".Equals(pXML.Name))
																										{
																											op = new FormatOperationScript();
																										}
																									}
																								}
																							}
																						}
																					}
																				}
																			}
																		}
																	}
																}
															}
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
			if (op != null)
			{
				// The element name is also passed as the parent id, so an implicit field is named,
				// e.g., "add_add_tc".
				op.loadDescription(pXML, pFormats, pXML.Name, pRoot);
			}
			return op;
		}

		/// <summary>
		/// Creates the map lazily, and a repeated name overwrites the earlier value. Returns this
		/// so calls chain, as in the pad and prefix constructors.
		/// </summary>
		public FormatOperation addAttribute(string name, string value)
		{
			if (mAttributes == null)
			{
				mAttributes = new System.Collections.Generic.Dictionary<string, string>();
			}
			mAttributes[name] = value;
			return this;
		}

		public bool loadDescription(XmlNode pXML, IDictionary<string, Format> pFormats, string pParentId, XmlNode pRoot)
		{
			XmlAttributeCollection attrNodes = pXML.Attributes;
			for (int i = 0; i < attrNodes.Count; i++)
			{
				XmlNode attrNode = attrNodes[i];
				addAttribute(attrNode.Name, attrNode.Value);
			}
			// Only field, column or txt children count as operands. When there are none, the
			// element text becomes one implicit field, so <add>5</add> adds a field holding "5".
			System.Collections.Generic.List<XmlNode> fieldNodes = XMLFactory.getChildrenByTagName(pXML, new string[] { "field", "column", "txt" });
			if (fieldNodes.Count == 0)
			{
				addImplicitField(pParentId, pXML.Name, pXML.InnerText);
			}
			foreach (XmlNode fieldNode in fieldNodes)
			{
				OutputField field = new OutputField().loadDescription(fieldNode, pFormats, pRoot);
				if (mFields == null)
				{
					mFields = new System.Collections.Generic.List<OutputField>();
				}
				mFields.Add(field);
			}
			return true;
		}

		public FormatOperation addImplicitField(string parent, string operation, string value)
		{
			// Null or empty text adds nothing and leaves mFields as it was, possibly null.
			if (value != null && value.Length > 0)
			{
				OutputField field = new OutputField(parent + "_" + operation + "_tc", value);
				if (mFields == null)
				{
					mFields = new System.Collections.Generic.List<OutputField>();
				}
				mFields.Add(field);
			}
			return this;
		}

		/// <summary>
		/// Unlike the overload above, this always adds a field, with a null value.
		/// </summary>
		public FormatOperation addImplicitField(string parent, string operation)
		{
			OutputField field = new OutputField(parent + "_" + operation + "_tc", null);
			if (mFields == null)
			{
				mFields = new System.Collections.Generic.List<OutputField>();
			}
			mFields.Add(field);
			return this;
		}

		/// <summary>
		/// Never returns null: a missing map or key yields "", so callers can compare the result
		/// directly.
		/// </summary>
		public string getAttribute(string pId)
		{
			string value = null;
			if (mAttributes != null)
			{
				value = MyJavaExtensions.get(mAttributes, pId);
			}
			return value != null ? value : "";
		}

		/// <summary>
		/// Empty or missing values give 0. Unparsable text is logged and also gives 0, e.g.
		/// max="abc" makes max 0.
		/// </summary>
		public int getAttributeAsInteger(string pId)
		{
			int result = 0;
			string value = getAttribute(pId);
			if (value != null && !value.isEmpty())
			{
				try
				{
					result = IntegerX.valueOf(value);
				}
				catch (FormatException)
				{
					Log.err(pId + " '" + value + "' cannot be converted into a valid integer");
				}
			}
			return result;
		}

		/// <summary>
		/// True only when a field list exists and every field reports isImplicitField; with no list
		/// it is false.
		/// </summary>
		public bool hasOnlyImplicitFields()
		{
			bool res = true;
			if (mFields != null)
			{
				IEnumerator<OutputField> iterator = mFields.GetEnumerator();
				while (iterator.MoveNext())
				{
					OutputField field = iterator.Current;
					if (!field.isImplicitField())
					{
						res = false;
						break;
					}
				}
			}
			else
			{
				res = false;
			}
			return res;
		}

		public bool hasNonImplicitFields()
		{
			bool res = false;
			if (mFields != null)
			{
				IEnumerator<OutputField> iterator = mFields.GetEnumerator();
				while (iterator.MoveNext())
				{
					OutputField field = iterator.Current;
					if (field.isImplicitField())
					{
						res = true;
						break;
					}
				}
			}
			return res;
		}

		public bool hasExplicitFields()
		{
			return !hasNonImplicitFields();
		}

		/// <summary>
		/// Returns the internal list itself, which is null when no field was added.
		/// </summary>
		public System.Collections.Generic.IList<OutputField> getFields()
		{
			return mFields;
		}

		/// <summary>
		/// Subclasses start from input unless inputAsOperationInput is set and hasExplicitFields()
		/// is true. With inputAsOperationInput set, input is also passed to each field's getValue.
		/// A null result means no value.
		/// </summary>
		public abstract string apply(string input, System.Collections.Generic.IDictionary<string, System.Collections.Generic.IList<object>> pDataSeries, int pIndex, int pOrderedIndex, bool inputAsOperationInput);

		public static string cleanForNumericTarget(string str)
		{
			if (str == null)
			{
				return null;
			}
			char[] chars = str.trim().Where(c =>
				{
					return !char.IsControl(c);
				}).ToArray<char>();

			return new string(chars);
		}
	}
}
