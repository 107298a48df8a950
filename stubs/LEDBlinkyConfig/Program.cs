// Stand-in for LEDBlinkyConfig.exe, LEDBlinky's configuration program (run by Mono): it writes the
// arguments it was started with to LEDBlinkyConfig.log in its own folder and ends.
using System;
using System.IO;

static class Program
{
	static void Main(string[] args)
	{
		// The plug-ins start it with a Windows path, whose backslashes are folder separators here.
		File.AppendAllText(Path.Combine(Path.GetDirectoryName(typeof(Program).Assembly.Location.Replace('\\', '/')), "LEDBlinkyConfig.log"), string.Join(" ", args) + "\n");
	}
}
