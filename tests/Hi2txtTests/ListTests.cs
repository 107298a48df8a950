/*
 * Runs the hi2txt command-line tool through the Hi2txt helper, which writes input files under a
 * working folder, and checks its game listing and its error exit code.
 */
using System.IO;
using hi2txt.lang_common.io;
using hi2txt.wellano.hi2txt.model;
using Xunit;

public class ListTests
{
	[Fact]
	public void ListsEveryDescribedGameWithItsLocation()
	{
		using Hi2txt h = new Hi2txt();
		h.File("descr/pacman.xml", "<hi2txt/>");
		h.File("descr/_template.xml", "<hi2txt/>");
		h.File("descr/ongoing/galaga.xml", "<hi2txt/>");
		h.Zip("descr/hi2txt.zip", "dkong.xml", "<hi2txt/>");
		h.File("hiscore.dat", "; comment\npacman:\npuckman:\n@:maincpu,program,4c00,3,0,40\n\ndkong:\n00:6b1d:22:0:00 ; top score\n");

		// The expected output keeps pacman, dkong from the zip and galaga from the ongoing
		// subfolder, and drops _template and puckman. It prints each hiscore.dat location under
		// its game, with the '@:maincpu,program,' prefix and the trailing comment removed.
		Assert.Equal("pacman\n    4c00:3:0:40\ndkong\n    6b1d:22:0:00\ngalaga\n", h.Run("-list", "-descr", "descr", "-hiscoredat", "hiscore.dat", "-location"));
		Assert.Equal(0, h.ExitCode);
		Assert.Single(Hiscoredat.read(new FileX(Path.Combine(h.Dir, "hiscore.dat")), "pacman"));
	}

	[Theory]
	[InlineData("-descr directory specified doesn't exist.", "-list", "-descr", "missing")]
	[InlineData("-descr_subdir directory 'missing' doesn't exist.", "-list", "-descr", ".", "-descr_subdir", "missing")]
	[InlineData("unknown command '-lst'", "-lst")]
	[InlineData("unknown command ''")]
	public void ErrorsEndWithExitCodeOne(string error, params string[] args)
	{
		using Hi2txt h = new Hi2txt();
		// The last case passes no arguments, which reports an empty command name.
		h.Run(args);
		Assert.Contains("ERROR: " + error, h.Err);
		Assert.Equal(1, h.ExitCode);
	}
}
