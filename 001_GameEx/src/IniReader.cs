using System;
using System.IO;

/// <summary>
/// Reads values from an INI file such as LEDBlinky's Settings.ini. Section and key names ignore
/// case, and a missing file, section or key gives the default.
/// </summary>
public class IniReader
{
	private readonly string sFile;

	public IniReader(string file)
	{
		sFile = file;
	}

	public string ReadString(string section, string key, string defaultValue)
	{
		if (!File.Exists(sFile))
		{
			return defaultValue;
		}

		bool bInSection = false;
		foreach (string sRawLine in File.ReadAllLines(sFile))
		{
			string sLine = sRawLine.Trim();
			if (sLine.StartsWith("[") && sLine.EndsWith("]"))
			{
				bInSection = string.Equals(sLine.Substring(1, sLine.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
				continue;
			}

			int nEquals = sLine.IndexOf('=');
			if (bInSection && !sLine.StartsWith(";") && nEquals > 0
				&& string.Equals(sLine.Substring(0, nEquals).Trim(), key, StringComparison.OrdinalIgnoreCase))
			{
				return sLine.Substring(nEquals + 1).Trim();
			}
		}

		return defaultValue;
	}

	public int ReadInteger(string section, string key, int defaultValue)
	{
		int nValue;
		return int.TryParse(ReadString(section, key, ""), out nValue) ? nValue : defaultValue;
	}
}
