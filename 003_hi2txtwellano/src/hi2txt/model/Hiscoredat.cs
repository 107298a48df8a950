/*
 * Parses a hiscore.dat text file into a list of HiscoredatEntry objects. Each entry groups one or
 * more game names with the memory-location lines that follow them. read works through the file
 * line by line and drops comments and instruction lines. It starts a new entry whenever a game
 * line follows an entry that already has both games and locations, and can stop early when only
 * one game is wanted. The other static methods query the resulting list: they count games and
 * entries, and find the location string or the clone list of a game by name.
 */
using System.Collections.Generic;
using System.IO;
using hi2txt.lang_common.io;
using hi2txt.lang_java;
using hi2txt.wellano.common.utils;

namespace hi2txt.wellano.hi2txt.model {
	public class Hiscoredat {
		public static IList<HiscoredatEntry> read(FileX datfile) {
			return read(datfile, (string)null);
		}

		public static IList<HiscoredatEntry> read(FileX datfile, string gameRestriction) {
			return read(datfile, false, gameRestriction);
		}

		public static IList<HiscoredatEntry> read(FileX datfile, bool validate) {
			return read(datfile, validate, (string)null);
		}

		/// <summary>
		/// Consecutive game lines that come before any location line collect into the same entry,
		/// so they share its locations. With gameRestriction set, reading stops at the first
		/// completed entry that holds that game, so the result has at most one entry.
		/// </summary>
		public static IList<HiscoredatEntry> read(FileX datfile, bool validate, string gameRestriction) {
			IList<HiscoredatEntry> entries = new List<HiscoredatEntry>();
			TextReader reader = new StreamReader(new FileStream(datfile.getPath(), FileMode.Open, FileAccess.Read));
			string line;
			HiscoredatEntry entry = new HiscoredatEntry();
			while ((line = reader.ReadLine()) != null) {
				if (!isComment(line)) {
					line = cleanLine(line);
					if (!line.isEmpty() && !isInstructionThatDoNotImpactData(line)) {
						if (isGame(line)) {
							string newGame = cleanGame(line);
							if (entry.hasLocation() && entry.hasGame()) {
								if (gameRestriction == null || entry.hasGame(gameRestriction)) {
									entries.add(entry);
									if (gameRestriction != null) {
										// The entry is reset before breaking so that the final
										// check after the loop does not add it a second time.
										entry = new HiscoredatEntry();
										break;
									}
								}
								entry = new HiscoredatEntry();
							}
							// Only entries already stored are checked here; a repeat inside the
							// current entry is dropped silently by addGame.
							if (!containsGame(entries, newGame)) {
								entry.addGame(newGame);
							} else if (validate) {
								ConsoleX.WriteLine("WARNING: hiscore.dat: duplicated entry = '" + newGame + "'");
							}
						} else if (HiscoredatLocation.isALocationLine(line)) {
							if (HiscoredatLocation.isAValidLocationLine(line)) {
								entry.addLocationLine(line);
							} else if (validate) {
								ConsoleX.WriteLine("WARNING: hiscore.dat: wrong location syntax = '" + line + "'");
							}
						}
					}
				}
			}
			// Adds the last entry, which no following game line closed; unlike inside the loop, it
			// is not required to have a game.
			if (entry.hasLocation()) {
				if (gameRestriction == null || entry.hasGame(gameRestriction)) {
					entries.add(entry);
				}
			}
			reader.Close();
			return entries;
		}

		private static bool isGame(string line) {
			// A game line is a name ending in one colon with no other colon, e.g. "abc:"; location
			// lines contain several colons and fail this test.
			return line.matches("^[^:]*:$");
		}

		private static bool isInstructionThatDoNotImpactData(string line) {
			return line.matches("^@[0-9a-zA-Z_]+=[0-9a-zA-Z_]+");
		}

		private static bool isComment(string line) {
			return line.trim().startsWith(";");
		}

		private static string cleanLine(string line) {
			// Strips a trailing comment, so "00:1:2:3:4 ; note" becomes "00:1:2:3:4".
			return line.trim().replaceFirst(";.*$", "").trim();
		}

		private static string cleanGame(string line) {
			// Drops the final colon and turns commas into underscores, so "a,b:" becomes "a_b".
			return line.substring(0, line.length() - 1).replaceAll(",", "_");
		}

		public static bool containsGame(IList<HiscoredatEntry> entries, string newGame) {
			foreach (HiscoredatEntry entry in entries) {
				foreach (string game in entry.getGames()) {
					if (StringFactory.equalsS(game, newGame)) {
						return true;
					}
				}
			}
			return false;
		}

		public static int getGamesNumber(IList<HiscoredatEntry> hiscoredat) {
			int count = 0;
			foreach (HiscoredatEntry entry in hiscoredat) {
				count += entry.getGames().size();
			}
			return count;
		}

		public static int getFamilyNumber(IList<HiscoredatEntry> hiscoredat) {
			return hiscoredat.size();
		}

		public static string getLocation(IList<HiscoredatEntry> hiscoredat, string game) {
			foreach (HiscoredatEntry entry in hiscoredat) {
				if (entry.hasGame(game)) {
					return entry.getLocation();
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the entry's own game list rather than a copy, so changes to it alter the entry;
		/// an unknown game gives a new empty list.
		/// </summary>
		public static IList<string> getClones(IList<HiscoredatEntry> hiscoredat, string game) {
			foreach (HiscoredatEntry entry in hiscoredat) {
				if (entry.hasGame(game)) {
					return entry.getGames();
				}
			}
			return new List<string>();
		}
	}
}
