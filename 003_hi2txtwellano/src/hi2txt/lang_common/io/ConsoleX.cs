/*
 * Static wrappers over System.Console for standard output, standard error and standard input, each
 * forwarding straight to the matching Console call.
 */
using System;

namespace hi2txt.lang_common.io {

    public static class ConsoleX {

        public static void WriteLine (string txt) {
            Console.WriteLine (txt);
        }

        public static void WriteLine () {
            Console.WriteLine ();
        }

        public static void Write (string txt) {
            Console.Write (txt);
        }

        public static void ErrorWriteLine (string txt) {
            Console.Error.WriteLine (txt);
        }

        public static void ErrorFlush () {
            Console.Error.Flush ();
        }

        public static string ReadLine () {
            return Console.ReadLine ();
        }

    }
}
