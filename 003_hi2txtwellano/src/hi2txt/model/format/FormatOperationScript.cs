/*
 * Runs JavaScript through the Jurassic engine to format a value. apply takes its code from input
 * or from the last field. evaluateScript builds a fresh engine per call, exposes INPUT and each
 * data series as globals, runs the code and returns the global result. Code starting with
 * "script:" runs as a full script; any other text is appended to an expression that starts from
 * INPUT.
 */
using Jurassic;
using Jurassic.Library;
using hi2txt;
using hi2txt.lang_common.util;
using hi2txt.lang_java;
using System;
using System.Collections.Generic;

namespace hi2txt.wellano.hi2txt.model.format
{
	public class FormatOperationScript : FormatOperation
	{
		protected const string SCRIPT_PREFIX = "script:";
		public override string apply(string input, IDictionary<string, IList<object>> pDataSeries, int pIndex, int pOrderedIndex, bool inputAsOperationInput)
		{
			string result = null;
			string scriptcode = null;
			if (!inputAsOperationInput || !this.hasExplicitFields())
			{
				if (input != null)
				{
					scriptcode = input;
				}
			}
			if (this.mFields != null)
			{
				foreach (OutputField field in this.mFields)
				{
					scriptcode = StringX.valueOf(OutputField.getValue(field, pDataSeries, pIndex, pOrderedIndex, inputAsOperationInput ? input : null));
				}
			}
			if (scriptcode != null)
			{
				scriptcode = evaluateScript(scriptcode, input, pDataSeries, pIndex, pOrderedIndex, inputAsOperationInput);
			}
			if (scriptcode != null)
			{
				result = scriptcode;
			}
			return result;
		}
		/// <summary>
		/// The prefix test is case-sensitive, so "Script:" does not count.
		/// </summary>
		public static bool isExplicitScript(string txt)
		{
			return txt.startsWith(SCRIPT_PREFIX);
		}
		/// <summary>
		/// Treats text as a script when it carries the prefix, or when "var result = 0" followed by
		/// the text evaluates without error: "* 2" passes and ")" fails. The trial run executes the
		/// code.
		/// </summary>
		public static bool isScript(string txt)
		{
			if (isExplicitScript(txt))
			{
				return true;
			}
			try
			{
				ScriptEngine engine = new ScriptEngine()
				{
					EnableExposedClrTypes = true
				};
				engine.Evaluate("var result = 0" + txt);
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}

		public static string evaluateScript(string script, string input, IDictionary<string, IList<object>> pDataSeries, int pIndex, int pOrderedIndex, bool inputAsOperationInput)
		{
			string result = "";
			try
			{
				ScriptEngine engine = new ScriptEngine();
				engine.EnableExposedClrTypes = true;
				engine.SetGlobalValue("INPUT", input);
				// A series with one value becomes a scalar global and a longer one is passed as
				// the list itself; null or empty series are not defined.
				foreach (string globVarName in pDataSeries.Keys)
				{
					IList<object> globVarValue = pDataSeries[globVarName];
					if (globVarValue != null && globVarValue.Count > 0)
					{
						if (globVarValue.Count == 1)
						{
							engine.SetGlobalValue(globVarName, globVarValue[0]);
						}
						else
						{
							engine.SetGlobalValue(globVarName, globVarValue);
						}
					}
				}
				if (isExplicitScript(script))
				{
					// An explicit script must assign result itself, because only that global is
					// read back.
					script = script.substring(SCRIPT_PREFIX.length());
					engine.Evaluate(script);
				}
				else
				{
					// E.g. INPUT "Hi" with script " + '!'" runs "var result = INPUT + '!'", giving
					// "Hi!".
					engine.Evaluate("var result = INPUT" + script);
				}
				result = StringX.valueOf(engine.GetGlobalValue("result"));
			}
			catch (Exception ex)
			{
				// Any engine error is logged and the empty string is returned, so apply then
				// yields "" rather than null.
				Log.err(ex.Message);
			}
			return result;
		}
	}
}
