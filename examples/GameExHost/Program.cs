// Does GameEx's part for the LEDBlinky plug-in, and nothing more:
//   mono GameExHost.exe [-configure] EMULATOR ROM...
// Run it from its own folder, which has GameEx's layout (plugins/LEDBlinky_GX64.dll, plugins/LEDBLinky/).
using System;
using System.Runtime.InteropServices;
using GameEx;

static class Program
{
	static IntPtr Pointer<T>(T structure)
	{
		IntPtr pointer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(T)));
		Marshal.StructureToPtr(structure, pointer, false);
		return pointer;
	}

	static int Main(string[] args)
	{
		Plugin plugin = new Plugin();
		if (args.Length > 0 && args[0] == "-configure")
		{
			plugin.Configure();
			return 0;
		}
		if (args.Length < 2)
		{
			Console.Error.WriteLine("usage: GameExHost.exe [-configure] EMULATOR ROM...");
			return 1;
		}
		Console.WriteLine("Initialize: " + plugin.Initialize(Pointer(new GameExInfo { GameExVersion = "17.0" })));
		plugin.Event_MenuChange(0);
		plugin.Event_EmulatorLoad(args[0]);
		IntPtr game = IntPtr.Zero;
		for (int i = 1; i < args.Length; i++)
		{
			game = Pointer(new Plugin.Game_Info { EmulatorName = args[0], GameName = args[i], ROMName = args[i] });
			plugin.Event_GameSelect(game);
		}
		plugin.Event_GameRun(game);
		plugin.Event_GameExit(game);
		plugin.Event_ScreenSaver(1);
		plugin.Event_GameRun(game);
		plugin.Event_ScreenSaver(2);
		plugin.Event_App_Exit();
		plugin.Dispose();
		return 0;
	}
}
