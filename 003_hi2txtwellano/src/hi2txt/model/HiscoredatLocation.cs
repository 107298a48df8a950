/*
 * Stores the location lines of one hiscore.dat entry in a normalised form. It recognises and
 * validates both the counter-prefixed syntax and the "@:"-prefixed syntax.
 * keepOnlyParametersImpactingData reduces each line to colon-separated lower-case hex fields, and
 * get joins them with no separator. filterXMLDescriptionsLocation applies the same reduction to a
 * whole whitespace-separated string, so its result can be compared with get.
 */
using System.Collections.Generic;
using System.Text;
using hi2txt.lang_common.math;
using hi2txt.lang_common.util;
using hi2txt.lang_java;
using hi2txt.lang_common.io;

namespace hi2txt.wellano.hi2txt.model {
	public class HiscoredatLocation {
		private List<string> location = new List<string>();

		public string get() {
			StringBuilder locationS = new StringBuilder(20);
			if (location.size() > 0) {
				foreach (string loc in location) {
					locationS.append(loc);
				}
			}
			return locationS.toString();
		}

		public void add(string line) {
			location.add(line.trim().toLowerCase());
		}

		public bool hasLine() {
			return location != null && location.size() > 0;
		}

		public static bool isALocationLine(string line) {
			return isALocationLine_2016_2019(line) || isALocationLine_old(line);
		}

		private static bool isALocationLine_old(string line) {
			return line.matches("^[0-9a-fA-F][0-9a-fA-F]?:.*");
		}
		private static bool isALocationLine_2016_2019(string line) {
			return line.matches("^@:.*");
		}

		/// <summary>
		/// Lower-cases first, so upper-case hex passes both patterns. The "@:" form needs two names
		/// followed by four or five hex fields; the other form needs a one- or two-digit counter
		/// followed by four hex fields.
		/// </summary>
		public static bool isAValidLocationLine(string line) {
			line = line.trim().toLowerCase();
			return isAValidLocationLine_2019_prefill_device_memory(line) || isAValidLocationLine_old(line);
		}

		/// <summary>
		/// A location with no lines counts as valid.
		/// </summary>
		public bool isAValidLocation() {
			if (location.size() > 0) {
				foreach (string locationLine in location) {
					// Lines are stored without their counter or "@:" fields (see
					// keepOnlyParametersImpactingData).
					if (!locationLine.matches("^[0-9a-f]+:[0-9a-f]+:[0-9a-f]+:[0-9a-f]+(:[0-9a-f]+)?")) {
						return false;
					}
				}
			}
			return true;
		}

		private static bool isAValidLocationLine_old(string line) {
			return line.matches("^[0-9a-fA-F][0-9a-fA-F]?:[0-9a-fA-F]+:[0-9a-fA-F]+:[0-9a-fA-F]+:[0-9a-fA-F]+");
		}

		private static bool isAValidLocationLine_2019_prefill_device_memory(string line) {
			return line.matches("^@:[0-9a-zA-Z_:/]+,[0-9a-zA-Z_:/]+,[0-9a-fA-F]+,[0-9a-fA-F]+,[0-9a-fA-F]+,[0-9a-fA-F]+(,[0-9a-fA-F]+)?");
		}

		/// <summary>
		/// For example, "03:C000:0:4:0" becomes "c000:0:4:0", and "@:cpu,mem,c000,4,0,0" becomes
		/// "c000:4:0:0".
		/// </summary>
		public static string keepOnlyParametersImpactingData(string line) {
			//remove counter part of location
			line = line.replaceFirst("^[0-9a-fA-F][0-9a-fA-F]?:", "");
			line = line.replaceFirst("^@:[^,]+,[^,]+,", "");
			//substitute , by :
			line = line.replaceAll(",", ":").trim().toLowerCase();
			return line;
		}

		public static string filterXMLDescriptionsLocation(string locations) {
			if (locations != null && !locations.isEmpty()) {
				//remove counter part of location (does not contain anything that impact the decoding)
				locations = locations.replaceFirst("^[0-9a-fA-F][0-9a-fA-F]?:", "");
				// Removes the counters of the later lines, so "00:c000:4:0:0 01:d000:2:0:0" ends
				// up as "c000:4:0:0d000:2:0:0", the same string get builds from those two lines.
				locations = locations.replaceAll("(?:\\s+)[0-9a-fA-F][0-9a-fA-F]?:", "");
				locations = locations.replaceAll("@:[^,]+,[^,]+,", "");
				//substitute , by :
				locations = locations.replaceAll(",", ":");
				locations = locations.replaceAll("\\s", "").trim().toLowerCase();
			}
			locations = locations == null ? "" : locations;
			return locations;
		}
	}
}
