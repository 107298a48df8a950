// Does PinballX's part for the LEDBlinky plug-in, and nothing more:
//   mono PinballXHost.exe [-configure] SYSTEM:GAME[:PARAMETERS]...
// Run it from its own folder, which has PinballX's layout (plugins/LEDBlinky_PX64.dll, plugins/LEDBLinky/).
using System;
using System.Runtime.InteropServices;
using PinballX;

static class Program
{
	/// <summary>
	/// Copies the structure into newly allocated unmanaged memory, since the plug-in's entry points
	/// take pointers.
	/// </summary>
	static IntPtr Pointer<T>(T structure)
	{
		IntPtr pointer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(T)));
		Marshal.StructureToPtr(structure, pointer, false);
		return pointer;
	}

	static int Main(string[] args)
	{
		Plugin plugin = new Plugin();
		// Configuration alone needs no Initialize call.
		if (args.Length > 0 && args[0] == "-configure")
		{
			plugin.Configure();
			return 0;
		}
		if (args.Length < 1)
		{
			Console.Error.WriteLine("usage: PinballXHost.exe [-configure] SYSTEM:GAME[:PARAMETERS]...");
			return 1;
		}
		Console.WriteLine("Initialize: " + plugin.Initialize(Pointer(new PinballXInfo { Version = "5.0" })));
		IntPtr game = IntPtr.Zero;
		foreach (string arg in args)
		{
			// Splitting into at most three parts lets parameters hold colons: "S:G:a:b" gives S, G
			// and "a:b". A bare "S" is used as both the system and the game name.
			string[] parts = arg.Split(new[] { ':' }, 3);
			game = Pointer(new Plugin.PlugInInfo_1 { SystemName = parts[0], GameName = parts[parts.Length > 1 ? 1 : 0], Parameters = parts.Length > 2 ? parts[2] : "" });
			plugin.Event_GameSelect(game);
		}
		// The game that is run, and later exited, is the last one selected.
		plugin.Event_GameRun(game);
		Console.WriteLine("Event_Parameters: " + plugin.Event_Parameters(game));
		plugin.Event_GameExit(game);
		plugin.Event_ScreenSaver(1);
		plugin.Event_GameRun(game);
		plugin.Event_ScreenSaver(2);
		plugin.Event_App_Exit();
		plugin.Dispose();
		return 0;
	}
}
