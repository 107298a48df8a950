/*
 * Each instance owns a fresh temporary folder. Tests write descriptions and dumps into it, then
 * Run starts the built hi2txt.dll with dotnet there and stores the output, errors and exit code of
 * the latest run. Dispose deletes the folder and everything in it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;

/// <summary>
/// Runs the built hi2txt program in a folder of the test's own, as a user runs it.
/// </summary>
public sealed class Hi2txt : IDisposable
{
	public readonly string Dir = Directory.CreateTempSubdirectory("hi2txt").FullName;
	public string Out, Err;
	public int ExitCode;

	public string File(string relativePath, string content)
	{
		string path = Path.Combine(Dir, relativePath);
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		System.IO.File.WriteAllText(path, content);
		return path;
	}

	public string Bytes(string relativePath, params byte[] content)
	{
		// File makes the parent folders and an empty file, which the bytes then replace.
		string path = File(relativePath, "");
		System.IO.File.WriteAllBytes(path, content);
		return path;
	}

	public void Zip(string relativePath, string entryName, string content)
	{
		using ZipArchive zip = ZipFile.Open(Path.Combine(Dir, relativePath), ZipArchiveMode.Create);
		using StreamWriter writer = new StreamWriter(zip.CreateEntry(entryName).Open());
		writer.Write(content);
	}

	public string Run(params string[] args)
	{
		ProcessStartInfo start = new ProcessStartInfo("dotnet") { WorkingDirectory = Dir, RedirectStandardOutput = true, RedirectStandardError = true };
		start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "hi2txt.dll"));
		foreach (string arg in args) start.ArgumentList.Add(arg);
		using Process process = Process.Start(start);
		// Standard error is read in the background while standard output is read to the end, so a
		// child that fills either pipe can't stall.
		var err = process.StandardError.ReadToEndAsync();
		// Line endings are normalized so that expected text can use \n.
		Out = process.StandardOutput.ReadToEnd().Replace("\r\n", "\n");
		Err = err.Result;
		process.WaitForExit();
		ExitCode = process.ExitCode;
		return Out;
	}

	public void Dispose() => Directory.Delete(Dir, true);
}
