/*
 * End-to-end tests of the hi2txt program. Each test writes a description and a dump into a fresh
 * Hi2txt folder, runs the program with -r on the dump and -descr on the description folder, and
 * compares the program's standard output, standard error and exit code. Decode covers the usual
 * case of one description named after the dump. The lookup and structure tests write their own
 * files and call Run directly.
 */
using System.IO;
using Xunit;

public class DecodeTests
{
	const string Alpha = "<charset id='alpha'><char src='0x00' dst=' '/><char src='0x01' dst='A'/><char src='0x02' dst='B'/><char src='0x03' dst='C'/></charset>";

	// A loop of three score and name entries, printed best first with a rank.
	const string Scores = "<hi2txt>" + Alpha
		+ "<structure><loop count='3'><elt id='score' type='int' size='3' base='16'/><elt id='name' type='text' size='3' charset='alpha'/></loop></structure>"
		+ "<output><table sort='SCORE' sort-order='desc' line-ignore='SCORE:0'>"
		+ "<column id='RANK' src='index' format='+1'/><column id='SCORE' src='score'/><column id='NAME' src='name'/></table></output></hi2txt>";

	/// <summary>
	/// Each entry is three score bytes read as hex digits followed by three charset codes. 00 12 50
	/// is 1250 "ABC", 00 99 00 is 9900 "CCC", and the all-zero entry is score 0, which line-ignore
	/// drops.
	/// </summary>
	static readonly byte[] ScoresDump = { 0x00, 0x12, 0x50, 1, 2, 3, 0x00, 0x99, 0x00, 3, 3, 3, 0, 0, 0, 0, 0, 0 };

	/// <summary>
	/// The description is named after the dump, game.xml for game.hi, so the program finds it by
	/// game name.
	/// </summary>
	static string Decode(Hi2txt h, string description, byte[] dump, params string[] options)
	{
		h.File("descr/game.xml", description);
		h.Bytes("game.hi", dump);
		return h.Run(new[] { "-r", "game.hi", "-descr", "descr" }.Concat(options));
	}

	[Fact]
	public void DecodesAndPrintsSortedTable()
	{
		using Hi2txt h = new Hi2txt();
		// The descending sort puts 9900 first, and RANK is the index after sorting plus one.
		Assert.Equal("RANK|SCORE|NAME\n1|9900|CCC\n2|1250|ABC\n", Decode(h, Scores, ScoresDump));
		Assert.Equal(0, h.ExitCode);
		Assert.Equal("", h.Err);
	}

	[Fact]
	public void DecodingProfilesCharsetsBitmaskAndBrokenBcd()
	{
		using Hi2txt h = new Hi2txt();
		string description = "<hi2txt><charset id='digits'><char src='0x00' dst='0'/><char src='0x01' dst='1'/><char src='0x022' dst='2'/></charset>"
			+ "<bitmask id='low'><character mask='0000 1111'/></bitmask><structure>"
			+ "<elt id='bcd' type='int' size='3' decoding-profile='bcd'/>"
			+ "<elt id='bcdle' type='int' size='2' decoding-profile='bcd-le'/>"
			+ "<elt id='b40' type='text' size='2' decoding-profile='base-40'/>"
			+ "<elt id='cloned' type='text' size='2' charset='digits[48,1]'/>"
			+ "<elt id='masked' type='int' size='1' bitmask='low'/>"
			+ "<elt id='odd' type='text' size='1' charset='digits'/>"
			+ "<elt id='trimmed' type='int' size='3' base='16' nibble-trim='0xf'/>"
			+ "<elt id='units' type='int' size='3' src-unit-size='8'/>"
			+ "<elt id='broken' type='int' size='1' base='16'/>"
			+ "<elt id='after' type='raw' size='1'/></structure><output>"
			+ "<field id='bcd'/><field id='bcdle'/><field id='b40'/><field id='cloned'/><field id='masked'/><field id='odd'/><field id='trimmed'/><field id='units'/><field id='broken'/><field id='after'/></output></hi2txt>";
		// 1683 = 1*1600 + 2*40 + 3 is "ABC" in base 40; 0x30 and 0x31 are the cloned charset's 0 and 1.
		// src '0x022' drops its odd last character; nibble-trim drops FF and the F nibble; 8-bit units are digits.
		Assert.Equal("bcd|123\nbcdle|54\nb40|ABC\ncloned|01\nmasked|2\nodd|2\ntrimmed|123\nunits|123\nbroken|0\nafter|7E\n",
			Decode(h, description, new byte[] { 1, 2, 3, 4, 5, 0x06, 0x93, 0x30, 0x31, 0xF2, 2, 0xFF, 0xF1, 0x23, 1, 2, 3, 0xAB, 0x7E }));
		// The nibbles A and B of 0xAB are not decimal digits, so broken is 0 and the error is
		// reported while decoding goes on: after still reads 0x7E. masked is 0xF2 AND 0000 1111,
		// which is 2.
		Assert.Contains("ERROR: Wrong broken value (0xAB) encoding detected", h.Err);
	}

	[Fact]
	public void LoopsAndTableIndexes()
	{
		using Hi2txt h = new Hi2txt();
		// The three rows are filled by different index rules. rev is stored last row first, and
		// name takes the row given by the pos just read. v2i goes to the row where rev holds the
		// same value, i2v from loop pass i goes to row order[i], and fixed goes to row 1 + 1 = 2.
		string description = "<hi2txt><structure>"
			+ "<loop count='3' table-index='loop_reverse_index'><elt id='rev' type='int' size='1'/></loop>"
			+ "<loop count='3'><elt id='pos' type='int' size='1' table-index='itself'/><elt id='name' type='text' size='1' table-index='last'/></loop>"
			+ "<loop count='3'><elt id='v2i' type='int' size='1' table-index='index_from_value:rev'/></loop>"
			+ "<loop count='3'><elt id='order' type='int' size='1'/><elt id='rank' size='0' format='LoopIndex;+1'/></loop>"
			+ "<loop count='3'><elt id='i2v' type='int' size='1' table-index='value_from_index:order'/></loop>"
			+ "<elt id='fixed' type='int' size='1' table-index='1' table-index-format='+1'/>"
			+ "<loop start='24' count='2' step='4' skip-first-bytes='1'><elt id='stepped' type='int' size='1'/></loop>"
			+ "<loop count='2' skip-first-bytes='1' skip-last-bytes='2'><elt id='skipped' type='int' size='1'/></loop>"
			+ "<elt size='1'/><elt id='end' type='int' size='1'/></structure>"
			+ "<output><table><column id='rev'/><column id='name'/><column id='v2i'/><column id='i2v'/><column id='rank'/><column id='fixed'/><column id='stepped'/><column id='skipped'/><column id='end'/></table></output></hi2txt>";
		// Bytes 10, 11, 12 give rev 12, 11, 10, and pos 2, 0, 1 put X, Y, Z in rows 2, 0, 1. v2i
		// 10, 12, 11 find rev's rows 2, 0, 1, and order 2, 0, 1 sends 21, 22, 23 to rows 2, 0, 1.
		// Bytes 19 to 23 are never read.
		byte[] dump = { 10, 11, 12, 2, (byte)'X', 0, (byte)'Y', 1, (byte)'Z', 10, 12, 11, 2, 0, 1, 21, 22, 23, 7, 0, 0, 0, 0, 0,
			0xFF, 1, 0xFF, 0xFF, 0xFF, 2, 0xFF, 0xFF, 0xFF, 3, 0xFF, 0xFF, 0xFF, 4, 0xFF, 0xFF, 0xFF, 5 };
		// The stepped loop reads bytes 25 and 29, one per 4-byte step after skipping one, and ends
		// at 32. From there each skipped pass skips 1, reads 1 and skips 2, reading bytes 33 and
		// 37. Byte 40 is the unnamed elt and byte 41 is end.
		Assert.Equal("rev|name|v2i|i2v|rank|fixed|stepped|skipped|end\n12|Y|12|22|1||1|3|5\n11|Z|11|23|2||2|4|\n10|X|10|21|3|7|||\n", Decode(h, description, dump));
	}

	// Five scores 30, 10, 50, 0, 20 with their ranks as read.
	static string Table(string attributes, string columns = "<column id='N' src='unsorted_index' format='+1'/><column id='S' src='s'/>") =>
		"<hi2txt><structure><loop count='5'><elt id='s' type='int' size='1'/></loop></structure><output><table " + attributes + ">" + columns + "</table></output></hi2txt>";

	/// <summary>
	/// N is the read position plus one, so each line shows its reading order whatever the sort.
	/// </summary>
	static readonly byte[] Five = { 30, 10, 50, 0, 20 };

	/// <summary>
	/// line-ignore drops a line when its S compares true against the given value, with equality by
	/// default, so with '&lt;' and 20 the 10 and the 0 go. lines-max cuts after sorting, keeping 50
	/// and 30.
	/// </summary>
	[Theory]
	[InlineData("sort='S' sort-order='asc'", "4|0 2|10 5|20 1|30 3|50")]
	[InlineData("sort='S' sort-order='desc' lines-max='2'", "3|50 1|30")]
	[InlineData("line-ignore='S:0'", "1|30 2|10 3|50 5|20")]
	[InlineData("line-ignore='S:20' line-ignore-operator='&lt;'", "1|30 3|50 5|20")]
	[InlineData("line-ignore='S:20' line-ignore-operator='&lt;='", "1|30 3|50")]
	[InlineData("line-ignore='S:20' line-ignore-operator='&gt;'", "2|10 4|0 5|20")]
	[InlineData("line-ignore='S:20' line-ignore-operator='&gt;='", "2|10 4|0")]
	[InlineData("line-ignore='S:50' line-ignore-operator='!='", "3|50")]
	public void SortingLineIgnoreAndLinesMax(string attributes, string lines)
	{
		using Hi2txt h = new Hi2txt();
		Assert.Equal("N|S\n" + lines.Replace(' ', '\n') + "\n", Decode(h, Table(attributes), Five));
	}

	[Theory]
	[InlineData("S|E", "-display", "extra")]
	[InlineData("S|E|D", "-display", "debug")]
	[InlineData("S", "-keep-field", "S", "-display", "debug")]
	[InlineData("S|D", "-hide-field", "E", "-display", "debug")]
	public void DisplayLevelsWithKeepAndHideLists(string header, params string[] options)
	{
		using Hi2txt h = new Hi2txt();
		string columns = "<column id='S' src='s'/><column id='E' src='s' display='extra'/><column id='D' src='s' display='debug'/>";
		// Without a sort the first line is the first score, 30. The header shows which columns the
		// display level and the field lists let through.
		Assert.StartsWith(header + "\n30", Decode(h, Table("", columns), Five, options));
	}

	[Fact]
	public void TableDisplayKeepValueAndKeepFirst()
	{
		using Hi2txt h = new Hi2txt();
		// A table whose display level is above the default prints nothing, not even its header.
		// -keep-value keeps only lines where S is 20, -keep-first also keeps the first line, and a
		// value no line has gives empty output.
		Assert.Equal("", Decode(h, Table("display='extra'"), Five));
		Assert.Equal("N|S\n5|20\n", Decode(h, Table(""), Five, "-keep-value", "S:20"));
		Assert.Equal("N|S\n1|30\n5|20\n", Decode(h, Table(""), Five, "-keep-value", "S:20", "-keep-first"));
		Assert.Equal("", Decode(h, Table(""), Five, "-keep-value", "S:99"));
	}

	[Fact]
	public void Formats()
	{
		using Hi2txt h = new Hi2txt();
		// s is big-endian 0x04D2, which is 1234, and formats joined by ';' apply left to right.
		// 1234 / 7 = 176.2857 gives 176.29, or "  176.286" at width 9. 1234 / 3 * 10 = 4113.3
		// rounds to 4113, and 1234 meets the '>=' 20 case, many.
		string description = "<hi2txt><format id='zero5' formatter='%05d'/><format id='two' formatter='%.2f'/><format id='wide' formatter='%9.3f'/><format id='wided' formatter='%10d'/>"
			+ "<format id='grade'><case src='1' dst='one'/><case src='20' operator='&gt;=' dst='many'/><case src='' default='true' dst='some'/></format>"
			+ "<format id='triple'><script>script:var result = INPUT * 3;</script></format>"
			+ "<format id='tenfold'><multiply>10</multiply><round/></format>"
			+ "<structure><elt id='s' type='int' size='2'/></structure><output>"
			+ "<field id='plus' src='s' format='+1'/><field id='pad' src='s' format='PadL6 '/><field id='zero' src='s' format='zero5'/>"
			+ "<field id='ratio' src='s' format='/7;two'/><field id='case' src='s' format='grade'/><field id='js' src='s' format='triple'/>"
			+ "<field id='ops' src='s' format='/3;tenfold'/><field id='hex' src='s' format='0x'/><field id='wide' src='s' format='/7;wide'/><field id='wided' src='s' format='wided'/><txt id='note'>hello</txt></output></hi2txt>";
		Assert.Equal("plus|1235\npad|  1234\nzero|01234\nratio|176.29\ncase|many\njs|3702\nops|4113\nhex|0x4d2\nwide|  176.286\nwided|      1234\nnote|hello\n",
			Decode(h, description, new byte[] { 0x04, 0xD2 }));
	}

	[Fact]
	public void DescriptionLookupThroughSameasZipAndHiscoredatClones()
	{
		using Hi2txt h = new Hi2txt();
		// game.xml inside the zip points to parent.xml. own.xml points to a description that
		// doesn't exist and still decodes with its own structure. hiscore.dat lists clone and
		// parent under one entry.
		h.File("descr/parent.xml", Scores);
		h.Zip("descr/hi2txt.zip", "game.xml", "<hi2txt><sameas id='parent'/></hi2txt>");
		h.File("descr/own.xml", Scores.Replace("<hi2txt>", "<hi2txt><sameas id='gone'/>"));
		h.File("hiscore.dat", "clone:\nparent:\n@:maincpu,program,4c00,3,0,40\n");
		h.Bytes("game.hi", ScoresDump);
		h.Bytes("nvram/clone/nvram", ScoresDump);
		string table = "RANK|SCORE|NAME\n1|9900|CCC\n2|1250|ABC\n";
		Assert.Equal(table, h.Run("-r", "game.hi", "-descr", "descr"));
		h.Bytes("own.hi", ScoresDump);
		Assert.Equal(table, h.Run("-r", "own.hi", "-descr", "descr"));
		Assert.Equal(table, h.Run("-r", "nvram/clone/nvram", "-descr", "descr", "-hiscoredat", "hiscore.dat"));
		// Without hiscore.dat, the name taken from the nvram folder, clone, has no description of
		// its own.
		h.Run("-r", "nvram/clone/nvram", "-descr", "descr");
		Assert.Contains("ERROR: no description found for 'clone'.", h.Err);
		Assert.Equal(1, h.ExitCode);
	}

	[Fact]
	public void StructureFitsTheDumpByFileKindAndChecks()
	{
		using Hi2txt h = new Hi2txt();
		// Each structure names the output element it prints with. game.hi fits the .hi structure
		// with its 2 bytes, nvram/game/eeprom fits the nvram one, whose first byte is skipped, and
		// hi/game.dat fits neither.
		h.File("descr/game.xml", "<hi2txt>"
			+ "<structure file='.hi' output='hi'><check size='2'/><elt id='v' type='int' size='1'/></structure>"
			+ "<structure file='nvram' output='nv'><check definition='eeprom'/><elt size='1'/><elt id='v' type='int' size='1'/></structure>"
			+ "<output id='hi'><field id='hi' src='v'/></output><output id='nv'><field id='nv' src='v'/></output></hi2txt>");
		h.Bytes("game.hi", 1, 2);
		h.Bytes("hi/game.dat", 1, 2, 3);
		h.Bytes("nvram/game/eeprom", 1, 2);
		Assert.Equal("hi|1\n", h.Run("-r", "game.hi", "-descr", "descr"));
		Assert.Equal("nv|2\n", h.Run("-r", "nvram/game/eeprom", "-descr", "descr"));
		h.Run("-r", "hi/game.dat", "-descr", "descr");
		Assert.Contains("ERROR: no structure of the description fits 'game.dat'.", h.Err);
		Assert.Equal(1, h.ExitCode);
	}

	[Fact]
	public void DescriptionDeclaringADtdIsValidated()
	{
		using Hi2txt h = new Hi2txt();
		h.File("descr/hi2txt.dtd", "<!ELEMENT hi2txt (structure?, output?)><!ELEMENT structure (elt*)><!ELEMENT elt EMPTY>"
			+ "<!ATTLIST elt id CDATA #IMPLIED type CDATA #IMPLIED size CDATA #REQUIRED><!ELEMENT output (field*)><!ELEMENT field EMPTY><!ATTLIST field id CDATA #IMPLIED src CDATA #IMPLIED>");
		string head = "<?xml version='1.0'?>\n<!DOCTYPE hi2txt SYSTEM \"hi2txt.dtd\">\n";
		Assert.Equal("v|7\n", Decode(h, head + "<hi2txt><structure><elt id='v' type='int' size='1'/></structure><output><field id='v'/></output></hi2txt>", new byte[] { 7 }));
		// This description lacks the size attribute the DTD requires, and the run fails with exit
		// code 1.
		Decode(h, head + "<hi2txt><structure><elt id='v' type='int'/></structure></hi2txt>", new byte[] { 7 });
		Assert.Contains("ERROR: unable to find DTD file", h.Err);
		Assert.Equal(1, h.ExitCode);
	}

	[Fact]
	public void MissingDumpIsAnError()
	{
		using Hi2txt h = new Hi2txt();
		// No files are written, so the dump named by -r doesn't exist.
		h.Run("-r", "missing.hi");
		Assert.Contains("ERROR: hiscore file 'missing.hi' doesn't exist.", h.Err);
		Assert.Equal(1, h.ExitCode);
	}
}

static class Args
{
	/// <summary>
	/// Joins Decode's fixed arguments and the caller's options into one array for Run.
	/// </summary>
	public static string[] Concat(this string[] first, string[] second) => System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Concat(first, second));
}
