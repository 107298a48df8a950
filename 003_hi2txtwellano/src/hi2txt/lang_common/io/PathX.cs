/*
 * Static wrappers over System.IO.Path: combine joins two to four segments, and a later rooted
 * segment discards the ones before it. getFullPath resolves a path against the current directory.
 */
using System.IO;

namespace hi2txt.lang_common.io {

    public static class PathX {

        public static string combine (string str1, string str2) {
            return Path.Combine (str1, str2);
        }

        public static string combine (string str1, string str2, string str3) {
            return Path.Combine (str1, str2, str3);
        }

        public static string combine (string str1, string str2, string str3, string str4) {
            return Path.Combine (str1, str2, str3, str4);
        }

        public static string getFullPath (string path) {
            return Path.GetFullPath (path);
        }

    }
}
