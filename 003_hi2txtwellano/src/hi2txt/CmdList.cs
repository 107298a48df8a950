/*
 * Command-line entry point that prints each game name from the description database, one per line,
 * and can add that game's locations under it. Arguments are parsed first. Then the -descr
 * directory and its -descr_subdir are checked, and a missing one exits with code 1. Only after
 * that is the FileStructure built and walked repository by repository.
 */
using System;
using hi2txt.wellano.common;
using hi2txt.lang_common.io;
using hi2txt.lang_java;
using hi2txt.wellano.hi2txt.model;
using hi2txt.lang_common.util;

namespace hi2txt.wellano.hi2txt {

    class CmdList {

        public static void main (string[] args) {

            String descr = null;
            String descrSubdir = null;
            String hiscoreFile = null;
            bool forLocationList = false;

            // Index 0 is skipped, so parsing starts at the second argument; flags that take a
            // value advance i past it.
            for (int i = 1 ; i < args.Length ; i++) {
                switch (args [i]) {
                    case "-ds":
                    case "-descr":
                        i++;
                        descr = args [i];
                        break;

                    case "-hs":
                    case "-hiscoredat":
                        i++;
                        hiscoreFile = args [i];
                        break;

                    case "-location":
                        forLocationList= true;
                        break;

                    case "-descr_subdir":
                        descrSubdir = args [i + 1];
                        i++;
                        break;

                    // An unknown flag is only logged, and parsing goes on with the next argument.
                    default:
                        Log.err ("unknown '" + args [i] + "' parameter.");
                        break;
                }
            }
            // These checks run only when -descr was given, so -descr_subdir on its own is not
            // checked here.
            if (descr != null) {
                if (! new FileX (descr).exists ()) {
                    Log.err ("-descr directory specified doesn't exist.");
                    Environment.Exit (1);
                } else if (descrSubdir != null && ! new FileX (PathX.combine (descr, descrSubdir)).exists ()) {
                    Log.err ("-descr_subdir directory '" + descrSubdir + "' doesn't exist.");
                    Environment.Exit (1);
                }
            }

            FileStructure fs = new FileStructure ().setDescriptionDB (CmdManager.guessDescriptionDir (descr,descrSubdir));

            foreach (String loc in fs.getRepositories ()) {
                foreach (String rom in fs.getGamesList (loc)) {
                    String romName = FileStructure.getGameName (rom);
                    // Entries whose game name is _template are left out of the listing.
                    if (!romName.equals ("_template")) {
                        ConsoleX.WriteLine (romName);

                        if (forLocationList) {
                            // Gets the -descr value as given, the game file and the optional
                            // -hiscoredat path; each location prints under its game, indented four
                            // spaces.
                            foreach (String location in CmdTxt.readDescriptionsLocation (descr,new FileX(rom),hiscoreFile)) {
                                ConsoleX.WriteLine ("    " + location);
                            }
                        }
                    }
                }
            }
        }
    }
}
