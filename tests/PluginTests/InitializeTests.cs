using System;
using System.IO;
using System.Runtime.InteropServices;
using Xunit;

[CollectionDefinition("plugins", DisableParallelization = true)]
public class PluginCollection { }

[Collection("plugins")]
public class InitializeTests
{
	// The plug-ins look for LEDBLinky\ beside their own dll, which is the test's output folder.
	static readonly string Folder = Path.Combine(Path.GetDirectoryName(typeof(GameEx.Plugin).Assembly.Location), "LEDBLinky");

	static string EmptyFolderLog()
	{
		Directory.CreateDirectory(Folder);
		foreach (string file in Directory.GetFiles(Folder)) File.Delete(file);
		return Path.Combine(Folder, "LEDBlinky.log");
	}

	[Fact]
	public void GameExInitializeWithoutSettingsFails()
	{
		string log = EmptyFolderLog();
		Assert.False(new GameEx.Plugin().Initialize(IntPtr.Zero));
		Assert.Matches(@"LEDBlinky_GX64\.dll> Missing \[.*Settings\.ini\]\.", File.ReadAllText(log));
	}

	[Fact]
	public void PinballXInitializeWithoutSettingsFails()
	{
		string log = EmptyFolderLog();
		IntPtr info = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(PinballX.PinballXInfo)));
		Marshal.StructureToPtr(new PinballX.PinballXInfo { Version = "5.0" }, info, false);
		Assert.False(new PinballX.Plugin().Initialize(info));
		Assert.Matches(@"LEDBlinky_PX64\.dll> Missing \[.*Settings\.ini\]\.", File.ReadAllText(log));
	}
}
