/*
 * Thin wrappers over System.IO: getExtension keeps the leading dot as Path.GetExtension does,
 * getBasename drops folder and extension, and file2Bytes reads a whole file into memory.
 */
using System.IO;
using hi2txt.lang_java;
using hi2txt.lang_common.io;

namespace hi2txt.wellano.common.io
{
	public static class FileFactory
	{
		public static string getExtension(string pFileName)
		{
			return Path.GetExtension(pFileName);
		}

		public static string getBasename(string pFileName)
		{
			return Path.GetFileNameWithoutExtension(pFileName);
		}

		public static byte[] file2Bytes(FileX pFile)
		{
			return File.ReadAllBytes(pFile.getPath());
		}
	}
}
