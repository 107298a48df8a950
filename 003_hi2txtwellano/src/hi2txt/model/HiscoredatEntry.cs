/*
 * Holds one hiscore.dat family: the game names that share a memory layout, plus their location,
 * which is created on the first location line.
 */
using System.Collections.Generic;
using hi2txt.lang_java;

namespace hi2txt.wellano.hi2txt.model {
	public class HiscoredatEntry {

		private IList<string> games = new List<string>();
		private HiscoredatLocation location;

		public void addLocationLine(string line) {
			if (location == null) {
				location = new HiscoredatLocation();
			}
			location.add(HiscoredatLocation.keepOnlyParametersImpactingData(line));
		}

		public void addLocation(HiscoredatLocation location) {
			this.location = location;
		}

		public void addGame(string game) {
			if (games.contains(game)) {
				return;
			}
			games.add(game);
		}
		public IList<string> getGames() {
			return games;
		}

		public bool hasLocation() {
			return location != null && location.hasLine();
		}
		public bool hasGame(string game) {
			return games.contains(game);
		}

		public bool hasGame() {
			return games.size() > 0;
		}

		/// <summary>
		/// An entry without location lines yields an empty string; otherwise it yields the stored
		/// lines joined together.
		/// </summary>
		public string getLocation() {
			if (location == null) {
				return "";
			}
			return location.get();
		}
	}
}
