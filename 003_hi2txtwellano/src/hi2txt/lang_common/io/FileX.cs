/*
 * Wraps a path string, with a FileInfo built once in the constructor, and offers file-style
 * queries on it: existence checks, directory listing, and parent and absolute paths.
 */
using System;
using System.IO;
using System.Collections.Generic;
using hi2txt.lang_java;
using hi2txt.wellano.common.io;

namespace hi2txt.lang_common.io {
    public class FileX {

        private String file;
        private FileInfo fileObj;

        public FileX (string file) {
            this.file = file;
            fileObj = new FileInfo (file);
        }

        /// <summary>
        /// Lists only files, not subdirectories, directly inside this path, not recursing; a path
        /// that is not an existing directory yields an empty array, and a null filter accepts every
        /// entry.
        /// </summary>
        public FileX[] listFiles (ExtensionFilter filter) {

            IList<FileX> entries = new List<FileX> ();

            if (Directory.Exists (fileObj.FullName)) {
                foreach (String entry in Directory.GetFiles(fileObj.FullName)) {
                    if (filter == null || filter.accept (entry)) {
                        entries.Add (new FileX (entry));
                    }
                }
            }

            return toFileX (entries);
        }

        public FileX[] listFiles () {
            return listFiles (null);
        }

        public String[] getDirectories () {
            return Directory.GetDirectories (file);
        }

        public String getPath () {
            return fileObj.FullName;
        }

        public string getName () {
            return fileObj.Name;
        }

        /// <summary>
        /// FileInfo.Exists is false for a directory, so this is true only for an existing regular
        /// file; exists() combines it with isDirectory.
        /// </summary>
        public Boolean isFile () {
            return fileObj.Exists;
        }

        public Boolean isDirectory () {
            return new DirectoryInfo (file).Exists;
        }

        public Boolean exists () {
            return isFile () || isDirectory ();
        }

        /// <summary>
        /// Same result as getAbsolutePath: Path.GetFullPath normalizes . and .. segments against
        /// the current directory.
        /// </summary>
        public FileX getCanonicalFile () {
            return new FileX (Path.GetFullPath (fileObj.FullName));
        }

        public String getAbsolutePath () {
            return Path.GetFullPath (fileObj.FullName);
        }

        public String getCanonicalPath () {
            return Path.GetFullPath (fileObj.FullName);
        }

        public FileX getParentFile () {
            return new FileX (fileObj.DirectoryName);
        }

        public string getParent () {
            return fileObj.DirectoryName;
        }

        public long length () {
            return fileObj.Length;
        }

        /// <summary>
        /// Copies the list into an array in the same order; it returns null only when given a null
        /// list.
        /// </summary>
        private FileX[] toFileX (IList<FileX> files) {
            if (files == null) {
                return null;
            }
            FileX[] arr = new FileX[files.size ()];
            for (int i = 0; i < files.size (); i++) {
                try {
                    arr [i] = files.get (i);
                } catch (IOException) {
                }
            }
            return arr;
        }
    }
}
