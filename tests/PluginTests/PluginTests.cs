using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Xunit;

/// <summary>
/// The plug-ins' LEDBLinky folder beside them (the test's output folder), with the LEDBlinky stand-in
/// running on its own window folder, as LEDBlinky normally already runs.
/// </summary>
public sealed class LEDBlinkyFixture : IDisposable
{
	public static readonly string Folder = Path.Combine(Path.GetDirectoryName(typeof(GameEx.Plugin).Assembly.Location), "LEDBLinky");
	public readonly string Windows = StartWindowFolder();
	readonly Process standIn;

	public LEDBlinkyFixture() => standIn = StartStandIn(Windows);

	static string StartWindowFolder()
	{
		string windows = Path.Combine(Path.GetTempPath(), "user32-" + Guid.NewGuid().ToString("N"));
		Environment.SetEnvironmentVariable("USER32_WINDOWS_DIR", windows);
		return windows;
	}

	public static Process StartStandIn(string windows)
	{
		Process process = Process.Start(new ProcessStartInfo(Path.Combine(Folder, "LEDBlinky.exe")) { UseShellExecute = false, RedirectStandardOutput = true });
		WaitFor(() => File.Exists(Path.Combine(windows, "TfrmLEDBlinky")));
		return process;
	}

	public static void WaitFor(Func<bool> condition)
	{
		// Polls up to 200 times at 50 ms, about ten seconds, then asserts once more so a timeout
		// fails the test.
		for (int i = 0; i < 200 && !condition(); i++) Thread.Sleep(50);
		Assert.True(condition());
	}

	public void Dispose()
	{
		standIn.Kill();
		// The name-prefix pattern also removes the '-none' and '-front-end' folders that tests
		// derive from Windows.
		foreach (string dir in Directory.GetDirectories(Path.GetTempPath(), Path.GetFileName(Windows) + "*")) Directory.Delete(dir, true);
	}
}

[CollectionDefinition("plugins", DisableParallelization = true)]
public class PluginCollection : ICollectionFixture<LEDBlinkyFixture> { }

[Collection("plugins")]
public class PluginTests
{
	static readonly string Folder = LEDBlinkyFixture.Folder;
	static readonly string Messages = Path.Combine(Folder, "messages.log");
	readonly LEDBlinkyFixture fixture;

	public PluginTests(LEDBlinkyFixture fixture) => this.fixture = fixture;

	/// <summary>
	/// Writes Settings.ini (none when null) and empties the logs; gives the plug-in's log file.
	/// </summary>
	static string Settings(string ini)
	{
		// Clearing old logs lets tests match whole log files without lines left by earlier tests.
		foreach (string file in new[] { "Settings.ini", "LEDBlinky.log", "plugin.log" }) File.Delete(Path.Combine(Folder, file));
		if (ini != null) File.WriteAllText(Path.Combine(Folder, "Settings.ini"), ini);
		// Without Settings.ini there is no LogFile setting, so the plug-in's output is expected in
		// LEDBlinky.log.
		return Path.Combine(Folder, ini == null ? "LEDBlinky.log" : "plugin.log");
	}

	/// <summary>
	/// The messages the LEDBlinky stand-in receives while the action runs.
	/// </summary>
	static string[] Sent(Action action)
	{
		// Counting the existing lines first means only lines appended during the action are
		// returned; a missing file counts as zero lines.
		int before = File.Exists(Messages) ? File.ReadAllLines(Messages).Length : 0;
		action();
		return File.Exists(Messages) ? File.ReadAllLines(Messages).Skip(before).ToArray() : new string[0];
	}

	static IntPtr Pointer<T>(T structure)
	{
		// Copies the struct into unmanaged memory sized by Marshal.SizeOf and returns the raw
		// pointer the plug-in calls take.
		IntPtr pointer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(T)));
		Marshal.StructureToPtr(structure, pointer, false);
		return pointer;
	}

	static IntPtr GameExGame(string emulator, string rom) => Pointer(new GameEx.Plugin.Game_Info { EmulatorName = emulator, ROMName = rom });

	static IntPtr PinballXGame(string system, string game, string parameters = "") => Pointer(new PinballX.Plugin.PlugInInfo_1 { SystemName = system, GameName = game, Parameters = parameters });

	static GameEx.Plugin GameExPlugin(string feOptions = "FERunGameFromSS=0")
	{
		Settings("[OtherSettings]\nLogFile=plugin.log\n[FEOptions]\n" + feOptions + "\n[MAMEConfig]\nMame_cfg_folder=cfg\n");
		GameEx.Plugin plugin = new GameEx.Plugin();
		Assert.True(plugin.Initialize(IntPtr.Zero));
		return plugin;
	}

	static PinballX.Plugin PinballXPlugin()
	{
		Settings("[OtherSettings]\nLogFile=plugin.log\nVerbose=1\n");
		PinballX.Plugin plugin = new PinballX.Plugin();
		Assert.True(plugin.Initialize(Pointer(new PinballX.PinballXInfo { Version = "5.0" })));
		return plugin;
	}

	[Fact]
	public void GameExInitializeWithoutSettingsFails()
	{
		string log = Settings(null);
		Assert.False(new GameEx.Plugin().Initialize(IntPtr.Zero));
		Assert.Matches(@"LEDBlinky_GX64\.dll> Missing \[.*Settings\.ini\]\.", File.ReadAllText(log));
	}

	[Fact]
	public void PinballXInitializeWithoutSettingsFails()
	{
		string log = Settings(null);
		Assert.False(new PinballX.Plugin().Initialize(Pointer(new PinballX.PinballXInfo { Version = "5.0" })));
		Assert.Matches(@"LEDBlinky_PX64\.dll> Missing \[.*Settings\.ini\]\.", File.ReadAllText(log));
	}

	[Fact]
	public void GameExInitializeReadsSettingsAndStartsLEDBlinky()
	{
		// Initialize itself sends two messages: FE_START as ASYNC 1 and EMULATOR_SELECTED MAME as
		// ASYNC 7.
		Assert.Equal(new[] { "ASYNC 1", "ASYNC 7~MAME" }, Sent(() => GameExPlugin()));
		Assert.Matches(@"\] LEDBlinky_GX64\.dll> LEDBlinky GameEx Plugin v7\.0\.0\n.*> Sending event message \[FE_START\]\.\n.*> Sending event message \[EMULATOR_SELECTED MAME\]\.\n$",
			File.ReadAllText(Path.Combine(Folder, "plugin.log")));
	}

	[Fact]
	public void PinballXInitializeReadsSettingsAndStartsLEDBlinky()
	{
		Assert.Equal(new[] { "ASYNC 1", "ASYNC 7~PinballX" }, Sent(() => PinballXPlugin()));
		Assert.Matches(@"\] LEDBlinky_PX64\.dll> LEDBlinky PinballX Plugin v7\.0\.0\n.*> Sending event message \[FE_START\]\.\n.*> Sending event message \[EMULATOR_SELECTED PinballX\]\.\n$",
			File.ReadAllText(Path.Combine(Folder, "plugin.log")));
	}

	[Fact]
	public void WithoutLEDBlinkyWindowThePluginStartsLEDBlinky()
	{
		// This folder has no TfrmLEDBlinky file, so the plug-in finds no LEDBlinky window and
		// starts the program with this variable in its environment.
		string windows = fixture.Windows + "-none";
		Environment.SetEnvironmentVariable("USER32_WINDOWS_DIR", windows);
		try
		{
			Settings("[OtherSettings]\nLogFile=plugin.log\n");
			GameEx.Plugin plugin = new GameEx.Plugin();
			// Under Mono the idle wait answers at once, so this first call gives up; the next finds the program it started.
			Assert.False(plugin.Initialize(IntPtr.Zero));
			Assert.Contains("Timeout expired waiting for LEDBlinky.exe to become idle.", File.ReadAllText(Path.Combine(Folder, "plugin.log")));
			LEDBlinkyFixture.WaitFor(() => File.Exists(Path.Combine(windows, "TfrmLEDBlinky")));
			Assert.Equal(new[] { "ASYNC 8" }, Sent(() => plugin.Event_MenuChange(1)));
		}
		finally
		{
			Environment.SetEnvironmentVariable("USER32_WINDOWS_DIR", fixture.Windows);
			// Finds the program the plug-in started by scanning /proc for any process whose
			// environment holds this folder. The trailing NUL separates environ entries, so only
			// the whole value matches. Processes that exit or cannot be read are skipped.
			foreach (string pid in Directory.GetDirectories("/proc").Select(Path.GetFileName).Where(name => name.All(char.IsDigit)))
			{
				try { if (File.ReadAllText("/proc/" + pid + "/environ").Contains("USER32_WINDOWS_DIR=" + windows + "\0")) Process.GetProcessById(int.Parse(pid)).Kill(); }
				catch (IOException) { }
				catch (UnauthorizedAccessException) { }
			}
		}
	}

	[Fact]
	public void GameExEvents()
	{
		GameEx.Plugin plugin = GameExPlugin();
		IntPtr pacman = GameExGame("MAME", "pacman");
		// Traced: MenuChange gives 8, EmulatorLoad gives 7~mame as passed, and GameSelect gives 9
		// with the ROM upper-cased. The repeated select is dropped as a duplicate, the nes run
		// adds ~NES, exit gives 4 and screensaver 1 gives 5. The run during the screensaver sends
		// nothing, screensaver 2 gives 6 and App_Exit gives 2.
		Assert.Equal(new[] { "ASYNC 8", "ASYNC 7~mame", "ASYNC 9~PACMAN", "ASYNC 3~PACMAN", "ASYNC 3~SMB~NES", "ASYNC 4", "ASYNC 5", "ASYNC 6", "ASYNC 2" }, Sent(() =>
		{
			plugin.Event_MenuChange(1);
			plugin.Event_EmulatorLoad("mame");
			plugin.Event_GameSelect(pacman);
			plugin.Event_GameSelect(pacman);
			plugin.Event_GameRun(pacman);
			plugin.Event_GameRun(GameExGame("nes", "smb"));
			plugin.Event_GameExit(pacman);
			plugin.Event_ScreenSaver(1);
			plugin.Event_GameRun(pacman);
			plugin.Event_ScreenSaver(2);
			plugin.Event_App_Exit();
		}));
		Assert.Contains("> Skipping duplicate message: [9~PACMAN].", File.ReadAllText(Path.Combine(Folder, "plugin.log")));
	}

	[Fact]
	public void GameExRunsGameFromScreensaverWhenSet()
	{
		GameEx.Plugin plugin = GameExPlugin("FERunGameFromSS=1");
		// With FERunGameFromSS=1, the run during the screensaver is sent, unlike in GameExEvents.
		Assert.Equal(new[] { "ASYNC 5", "ASYNC 3~PACMAN" }, Sent(() =>
		{
			plugin.Event_ScreenSaver(1);
			plugin.Event_GameRun(GameExGame("MAME", "pacman"));
		}));
	}

	[Fact]
	public void PinballXEvents()
	{
		PinballX.Plugin plugin = PinballXPlugin();
		IntPtr bally = PinballXGame("Visual Pinball", "Bally", "-play bally.vpx");
		// The first select from Visual Pinball sends 7~VISUAL PINBALL before its 9 message. The
		// Future Pinball run puts the system after the game name, and the run inside the
		// screensaver sends nothing.
		Assert.Equal(new[] { "ASYNC 7~VISUAL PINBALL", "ASYNC 9~ATTACK", "ASYNC 9~BALLY", "ASYNC 3~BALLY", "ASYNC 3~XENO~FUTURE PINBALL", "ASYNC 4", "ASYNC 5", "ASYNC 6", "ASYNC 2" }, Sent(() =>
		{
			plugin.Event_GameSelect(PinballXGame("Visual Pinball", "Attack"));
			plugin.Event_GameSelect(bally);
			plugin.Event_GameRun(bally);
			plugin.Event_GameRun(PinballXGame("Future Pinball", "Xeno"));
			plugin.Event_GameExit(bally);
			plugin.Event_ScreenSaver(1);
			plugin.Event_GameRun(bally);
			plugin.Event_ScreenSaver(2);
			plugin.Event_App_Exit();
		}));
		// Event_Parameters returns the Parameters string stored in the game struct.
		Assert.Equal("-play bally.vpx", plugin.Event_Parameters(bally));
	}

	[Fact]
	public void ConfigureStartsLEDBlinkyConfig()
	{
		// The name starts with the fixture folder's name, so Dispose removes it. Configure is
		// expected to find plugins/LEDBLinky/LEDBlinkyConfig.exe under the current directory.
		string working = fixture.Windows + "-front-end";
		string config = Path.Combine(working, "plugins", "LEDBLinky");
		Directory.CreateDirectory(config);
		File.Copy(Path.Combine(Folder, "LEDBlinkyConfig.exe"), Path.Combine(config, "LEDBlinkyConfig.exe"), true);
		string before = Directory.GetCurrentDirectory();
		Directory.SetCurrentDirectory(working);
		try
		{
			new GameEx.Plugin().Configure();
			LEDBlinkyFixture.WaitFor(() => File.Exists(Path.Combine(config, "LEDBlinkyConfig.log")));
			new PinballX.Plugin().Configure();
			// Waiting for two lines makes sure the second launch has written before the contents
			// are compared.
			LEDBlinkyFixture.WaitFor(() => File.ReadAllLines(Path.Combine(config, "LEDBlinkyConfig.log")).Length == 2);
			Assert.Equal(new[] { "3", "6" }, File.ReadAllLines(Path.Combine(config, "LEDBlinkyConfig.log")));
		}
		finally
		{
			// The current directory belongs to the whole process, so it is restored even when an
			// assertion fails.
			Directory.SetCurrentDirectory(before);
		}
	}
}
