using System;
using System.Collections.Generic;
using System.Xml;
using hi2txt.lang_common.io;
using hi2txt.wellano.common.io;
using hi2txt.wellano.hi2txt.model;
using hi2txt.wellano.hi2txt.model.format;

namespace hi2txt.wellano.hi2txt {

    class CmdTxt {

        /// <summary>
        /// Loads a format element into a Format and registers it under its id; a null node gives
        /// null.
        /// </summary>
        public static Format addFormat (XmlNode formatNode, IDictionary<String, Format> formats, XmlNode root) {
            if (formatNode == null) {
                return null;
            }
            Format format = new Format ();
            format.loadDescription (formatNode, formats, root);
            if (format.getId () != null) {
                formats [format.getId ()] = format;
            }
            return format;
        }

        /// <summary>
        /// The location hiscore.dat gives for the description's game, as a list: empty when no
        /// hiscore.dat is given or the game is not in it.
        /// </summary>
        public static IList<String> readDescriptionsLocation (String descrDir, FileX descriptionFile, String hiscoreDat) {
            IList<String> locations = new List<String> ();
            if (hiscoreDat != null) {
                String game = FileFactory.getBasename (descriptionFile.getName ());
                String location = Hiscoredat.getLocation (new FileStructure ().setHiscoredat (hiscoreDat).readHiscoredat (game), game);
                if (location != null) {
                    locations.Add (location);
                }
            }
            return locations;
        }
    }
}
