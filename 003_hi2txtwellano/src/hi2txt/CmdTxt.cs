/*
 * Parses the -r command line, finds the game's description document and decodes the dump named
 * after -r against it. decode loads the description's charsets, bitmasks and formats into
 * per-instance dictionaries and picks the first structure that fits the file. walk then reads that
 * structure's elts and loops from a byte cursor, and readElement stores each decoded value in a
 * per-id data series at the slot that tableIndex chooses. Outputs print only after the whole
 * structure is read, so tables and fields can use every series in whatever order the elts came.
 * main creates a fresh instance for each run, and all of the decode's state lives in its fields.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using hi2txt.lang_common.io;
using hi2txt.lang_common.util;
using hi2txt.lang_java;
using hi2txt.wellano.common.xml;
using hi2txt.wellano.common.io;
using hi2txt.wellano.hi2txt.model;
using hi2txt.wellano.hi2txt.model.format;

namespace hi2txt.wellano.hi2txt {

    /// <summary>
    /// The -r command: decodes a hiscore dump with its game's description and prints the
    /// description's outputs.
    /// </summary>
    class CmdTxt {

        /// <summary>
        /// Charsets by id, filled by decode before any elt is read so that definitions can refer to
        /// them.
        /// </summary>
        private readonly IDictionary<String, Charset> charsets = new Dictionary<String, Charset> ();
        /// <summary>
        /// Bitmasks by id, filled alongside the charsets before any elt is read.
        /// </summary>
        private readonly IDictionary<String, Bitmask> bitmasks = new Dictionary<String, Bitmask> ();
        /// <summary>
        /// Formats by id: the built-in hexadecimal one plus the description's format elements,
        /// registered through addFormat.
        /// </summary>
        private readonly IDictionary<String, Format> formats = new Dictionary<String, Format> ();
        /// <summary>
        /// Parsed definitions cached per elt node, so an elt inside a loop is parsed on the first
        /// pass and reused on every later one.
        /// </summary>
        private readonly IDictionary<XmlNode, InputDataDefinition> definitions = new Dictionary<XmlNode, InputDataDefinition> ();
        /// <summary>
        /// Decoded values per elt id; a list position is the table index that tableIndex gave, and
        /// positions never written stay null.
        /// </summary>
        private readonly IDictionary<String, IList<Object>> dataSeries = new Dictionary<String, IList<Object>> ();
        private XmlNode root;
        /// <summary>
        /// The whole dump, read once by decode; every elt reads from this array at its cursor.
        /// </summary>
        private byte[] bytes;
        /// <summary>
        /// Index of the last value stored, returned by the previous-index spec of tableIndex; it
        /// stays 0 until some elt stores a value.
        /// </summary>
        private int lastIndex;

        /// <summary>
        /// The state of one pass of a loop: its index, its count and its table-index.
        /// </summary>
        private class LoopPass {
            public int index;
            public int count;
            /// <summary>
            /// The loop's own table-index attribute, or null; it replaces the default loop_index
            /// spec of the elts inside.
            /// </summary>
            public String tableIndex;
        }

        /// <summary>
        /// Each option that takes a value consumes the next argument, while -keep-first and -trace
        /// take none; an unknown argument is logged and parsing goes on. The display mode defaults
        /// to always.
        /// </summary>
        public static void main (string[] args) {

            String file = null;
            String descr = null;
            String descrSubdir = null;
            String hiscoreFile = null;
            String display = XMLTags.output_display_always;
            IList<String> keepColumns = new List<String> ();
            IList<String> hideColumns = new List<String> ();
            IList<String> keepValues = new List<String> ();
            bool keepFirst = false;

            // The command word -r is itself the option that takes FILE.
            for (int i = 0 ; i < args.Length ; i++) {
                switch (args [i]) {
                    case "-r":
                        i++;
                        file = args [i];
                        break;

                    case "-ds":
                    case "-descr":
                        i++;
                        descr = args [i];
                        break;

                    case "-descr_subdir":
                        i++;
                        descrSubdir = args [i];
                        break;

                    case "-hs":
                    case "-hiscoredat":
                        i++;
                        hiscoreFile = args [i];
                        break;

                    case "-display":
                        i++;
                        display = args [i];
                        break;

                    case "-keep-field":
                        i++;
                        keepColumns.Add (args [i]);
                        break;

                    case "-hide-field":
                        i++;
                        hideColumns.Add (args [i]);
                        break;

                    case "-keep-value":
                        i++;
                        keepValues.Add (args [i]);
                        break;

                    case "-keep-first":
                        keepFirst = true;
                        break;

                    case "-trace":
                        Log.enableTrace (true);
                        break;

                    default:
                        Log.err ("unknown '" + args [i] + "' parameter.");
                        break;
                }
            }

            // Without a -r file, or when it is not a regular file, the run ends with exit code 1.
            if (file == null || ! new FileX (file).isFile ()) {
                Log.err ("hiscore file '" + file + "' doesn't exist.");
                Environment.Exit (1);
                return;
            }

            String game = FileStructure.getGameName (file);
            // The description folder comes from -descr and -descr_subdir through
            // CmdManager.guessDescriptionDir, and FileStructure also gets the -hiscoredat path.
            FileStructure fs = new FileStructure (hiscoreFile, CmdManager.guessDescriptionDir (descr, descrSubdir));
            XmlDocument doc = fs.getDocumentFromGameDescription (fs.getGameDescription (game));
            // A document without the root element counts as no description and ends the run with
            // exit code 1.
            XmlNode root = XMLFactory.getChildByTagName (doc, XMLTags.root);
            if (root == null) {
                Log.err ("no description found for '" + game + "'.");
                Environment.Exit (1);
                return;
            }

            new CmdTxt ().decode (root, new FileX (file), display, hideColumns, keepColumns, keepValues, keepFirst);
        }

        private void decode (XmlNode root, FileX file, String display, IList<String> hideColumns, IList<String> keepColumns, IList<String> keepValues, bool keepFirst) {
            this.root = root;
            bytes = FileFactory.file2Bytes (file);

            foreach (XmlNode node in XMLFactory.getChildrenByTagName (root, XMLTags.charset)) {
                Charset charset = new Charset ();
                charset.loadDescription (node);
                charsets [charset.getId ()] = charset;
            }
            foreach (XmlNode node in XMLFactory.getChildrenByTagName (root, XMLTags.bitmask)) {
                Bitmask bitmask = new Bitmask ();
                bitmask.loadDescription (node);
                bitmasks [bitmask.getId ()] = bitmask;
            }
            // Registered before the description's formats, so a description format with the same
            // id is skipped by the check below.
            Format hexadecimal = new FormatHexadecimal ();
            formats [hexadecimal.getId ()] = hexadecimal;
            foreach (XmlNode node in XMLFactory.getChildrenByTagName (root, XMLTags.format)) {
                // A format another one already asked for is loaded once.
                if (! formats.ContainsKey (XMLFactory.getAttributeN (node, XMLTags.format_id) ?? "")) {
                    addFormat (node, formats, root);
                }
            }

            XmlNode structure = null;
            // Structures are tried in document order, and the first one that fits wins.
            foreach (XmlNode node in XMLFactory.getChildrenByTagName (root, XMLTags.structure)) {
                if (fits (node, file)) {
                    structure = node;
                    break;
                }
            }
            if (structure == null) {
                Log.err ("no structure of the description fits '" + file.getName () + "'.");
                Environment.Exit (1);
                return;
            }
            // Reading starts at byte 0 with no loop pass.
            int cursor = 0;
            walk (structure, ref cursor, null);

            String outputId = XMLFactory.getAttributeN (structure, XMLTags.str_outputid);
            bool printed = false;
            bool lastWasTable = false;
            foreach (XmlNode output in XMLFactory.getChildrenByTagName (root, XMLTags.output)) {
                // When the chosen structure names an output id, only outputs with that id print;
                // otherwise every output does.
                if (outputId != null && ! outputId.equals (XMLFactory.getAttributeN (output, XMLTags.output_id))) {
                    continue;
                }
                // Tables, fields and text children print in document order; text children go
                // through printField as well.
                foreach (XmlNode node in XMLFactory.getChildrenByTagName (output, XMLTags.output_tbl, XMLTags.output_field, XMLTags.output_text)) {
                    bool isTable = node.Name.Equals (XMLTags.output_tbl);
                    IList<String> lines = isTable ? printTable (node, display, hideColumns, keepColumns, keepValues, keepFirst) : printField (node, display, hideColumns, keepColumns);
                    if (lines.Count > 0) {
                        // A blank line separates a block from the one before it when either of
                        // them is a table. Blocks with no lines change nothing, so a hidden table
                        // between two fields leaves those fields adjacent.
                        if (printed && (isTable || lastWasTable)) {
                            ConsoleX.WriteLine ();
                        }
                        foreach (String line in lines) {
                            ConsoleX.WriteLine (line);
                        }
                        printed = true;
                        lastWasTable = isTable;
                    }
                }
            }
        }

        /// <summary>
        /// A structure fits the dump its file attribute names (.hi: a .hi file or one in a hi
        /// folder; .nv or nvram: a .nv file or one in an nvram folder) and whose every check holds
        /// (definition: the dump's file name; size: its size in bytes).
        /// </summary>
        private bool fits (XmlNode structure, FileX file) {
            String kind = XMLFactory.getAttributeN (structure, XMLTags.str_file);
            if (kind != null) {
                String extension = FileFactory.getExtension (file.getName ());
                FileX parent = file.getParentFile ();
                bool hi = extension.equals (XMLTags.str_file_hi) || parent.getName ().equals (XMLTags.str_file_hi_loc);
                // nv also holds when the folder above the parent has the nvram name, as in an
                // nvram folder holding one folder per game.
                bool nv = extension.equals (XMLTags.str_file_nv) || parent.getName ().equals (XMLTags.str_file_nv_loc)
                        || (parent.getParent () != null && parent.getParentFile ().getName ().equals (XMLTags.str_file_nvram));
                // This reads as hi-kind ? hi : (nv-kind && nv), so a file kind that is neither hi
                // nor nv or nvram never fits.
                if (! (kind.equals (XMLTags.str_file_hi) ? hi : (kind.equals (XMLTags.str_file_nv) || kind.equals (XMLTags.str_file_nvram)) && nv)) {
                    return false;
                }
            }
            foreach (XmlNode check in XMLFactory.getChildrenByTagName (structure, XMLTags.str_check)) {
                String definition = XMLFactory.getAttributeN (check, XMLTags.str_check_def);
                // size defaults to the dump's own length, so a check without a size only tests the
                // file name.
                int size = XMLTags.readAttributeAsInteger (check, XMLTags.str_check, XMLTags.str_check_size, bytes.Length, XMLTags.Presence.OPTIONAL);
                if ((definition != null && ! definition.equals (file.getName ())) || size != bytes.Length) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Reads the elts and loops of a structure or loop in document order from the cursor.
        /// </summary>
        private void walk (XmlNode parent, ref int cursor, LoopPass pass) {
            // Children other than elt and loop, such as text nodes and comments, are skipped.
            for (XmlNode node = parent.FirstChild; node != null; node = node.NextSibling) {
                if (node.Name.Equals (XMLTags.str_element)) {
                    // Each elt moves the cursor by the size readElement returns.
                    cursor += readElement (node, cursor, pass);
                } else if (node.Name.Equals (XMLTags.str_loop)) {
                    int count = XMLTags.readAttributeAsInteger (node, XMLTags.str_loop, XMLTags.str_loop_count, 0, XMLTags.Presence.MANDATORY);
                    // A step of -1 means no step: passes then follow one another from wherever the
                    // previous pass ended.
                    int step = XMLTags.readAttributeAsInteger (node, XMLTags.str_loop, XMLTags.str_loop_step, -1, XMLTags.Presence.OPTIONAL);
                    int skipFirst = XMLTags.readAttributeAsInteger (node, XMLTags.str_loop, XMLTags.str_loop_skip_first, 0, XMLTags.Presence.OPTIONAL);
                    int skipLast = XMLTags.readAttributeAsInteger (node, XMLTags.str_loop, XMLTags.str_loop_skip_last, 0, XMLTags.Presence.OPTIONAL);
                    // A start attribute moves the cursor to an absolute offset before the loop;
                    // without it the loop starts at the current cursor.
                    cursor = XMLTags.readAttributeAsInteger (node, XMLTags.str_loop, XMLTags.str_loop_start, cursor, XMLTags.Presence.OPTIONAL);
                    String tableIndex = XMLFactory.getAttributeN (node, XMLTags.str_loop_index);
                    int start = cursor;
                    for (int i = 0 ; i < count ; i++) {
                        // With a step, pass i starts step bytes after pass i-1; each pass skips
                        // its first and last bytes around its elements.
                        cursor = (step >= 0 ? start + i * step : cursor) + skipFirst;
                        // Each pass gets its own LoopPass. In nested loops the inner pass replaces
                        // the outer one, so inner elts see only the innermost index.
                        walk (node, ref cursor, new LoopPass { index = i, count = count, tableIndex = tableIndex });
                        cursor += skipLast;
                    }
                    // With start 0x10, step 8, count 3 and no skips, passes begin at 0x10, 0x18
                    // and 0x20, and the cursor ends at 0x28 whatever the passes read. Without a
                    // step, it stays where the last pass left it plus skipLast.
                    if (step >= 0) {
                        cursor = start + count * step;
                    }
                }
            }
        }

        /// <summary>
        /// Decodes one elt at the cursor into its data series, and gives the bytes it takes.
        /// </summary>
        private int readElement (XmlNode node, int cursor, LoopPass pass) {
            InputDataDefinition definition;
            if (! definitions.TryGetValue (node, out definition)) {
                definition = InputDataDefinition.read (node, pass != null, charsets, bitmasks, formats, root);
                definitions [node] = definition;
            }
            InputData data = InputData.create (definition);
            // An unknown type is logged and skipped by the definition's size, so later elts stay
            // aligned.
            if (data == null) {
                Log.err ("elt type '" + definition.getType () + "' is unknown.");
                return definition.getSize ();
            }
            data.read (bytes, cursor);
            if (data.getId () != null) {
                // Outside a loop the index is 0. When hasFormatOperationLoopIndex holds, the
                // stored value is data.format of that index; otherwise it is the decoded value.
                int loopIndex = pass != null ? pass.index : 0;
                Object value = data.hasFormatOperationLoopIndex () ? data.format (loopIndex) : data.getDecodedValue ();
                IList<Object> series;
                if (! dataSeries.TryGetValue (data.getId (), out series)) {
                    series = new List<Object> ();
                    dataSeries [data.getId ()] = series;
                }
                // A negative index drops the value: it is neither stored nor recorded as
                // lastIndex.
                int index = tableIndex (data, value, pass);
                if (index >= 0) {
                    index = data.tableIndexFormat (index);
                    // The series grows with null slots up to the index: index 3 in an empty series
                    // adds four entries and sets the last one. A later value at the same index
                    // overwrites the earlier one.
                    while (series.Count <= index) {
                        series.Add (null);
                    }
                    series [index] = value;
                    lastIndex = index;
                }
            }
            // The size comes from the data object; walk adds it to the cursor.
            return data.getSize ();
        }

        /// <summary>
        /// The index an elt's value takes in its series: a number, or loop_index,
        /// loop_reverse_index, itself (the value), last (the previous elt's index),
        /// index_from_value:ID (where series ID holds the same value) or value_from_index:ID (the
        /// value series ID holds at the loop index). A loop's table-index stands for its elts'
        /// default loop_index; -1 when no index is found.
        /// </summary>
        private int tableIndex (InputData data, Object value, LoopPass pass) {
            String spec = data.getTableIndex ();
            // Only the default loop_index spec is replaced by the loop's table-index; an elt with
            // a spec of its own keeps it.
            if (pass != null && pass.tableIndex != null && spec.equals (XMLTags.str_loop_index_idx)) {
                spec = pass.tableIndex;
            }
            int loopIndex = pass != null ? pass.index : 0;
            // A spec such as index_from_value:ID splits into its kind and the series ID. When that
            // series does not exist, both column kinds find no index.
            String[] parts = spec.split (XMLTags.str_loop_index_col_sep);
            IList<Object> series = parts.Length > 1 ? MyJavaExtensions.get (dataSeries, parts [1]) : null;
            try {
                switch (parts [0]) {
                    case XMLTags.str_loop_index_idx:
                        return loopIndex;
                    case XMLTags.str_loop_index_reverse:
                        // Reverse index: with count 5, pass 0 gets 4 and pass 4 gets 0; outside a
                        // loop it gives 0.
                        return pass != null ? pass.count - 1 - loopIndex : 0;
                    case XMLTags.str_loop_index_value:
                        return IntegerX.objectToInt (value);
                    case XMLTags.str_loop_index_prev:
                        return lastIndex;
                    case XMLTags.str_loop_index_col_v2i:
                        // Values compare by their valueOf text, so the number 7 matches the text
                        // 7, and the first matching slot wins.
                        for (int i = 0 ; series != null && i < series.Count ; i++) {
                            if (StringX.valueOf (series [i]).equals (StringX.valueOf (value))) {
                                return i;
                            }
                        }
                        break;
                    case XMLTags.str_loop_index_col_i2v:
                        // The value at the loop index in series ID becomes the index; a loop index
                        // past the series' end falls through to the error below.
                        if (series != null && loopIndex < series.Count) {
                            return IntegerX.objectToInt (series [loopIndex]);
                        }
                        break;
                    default:
                        // Any other spec is read as a number; for example, 2 puts every value of
                        // the elt at slot 2, so in a loop each pass overwrites that one slot.
                        return IntegerX.valueOf (spec);
                }
            } catch (FormatException) {
            }
            // Reached by the column kinds that found nothing and by a FormatException from the
            // number conversions.
            Log.err ("elt '" + data.getId () + "' table-index '" + spec + "' gives no index for value '" + StringX.valueOf (value) + "'.");
            return -1;
        }

        private IList<String> printTable (XmlNode node, String display, IList<String> hideColumns, IList<String> keepColumns, IList<String> keepValues, bool keepFirst) {
            IList<String> lines = new List<String> ();
            OutputTable table = new OutputTable ().loadDescription (node, formats, root);
            foreach (XmlNode child in XMLFactory.getChildrenByTagName (node, XMLTags.output_tbl_column, XMLTags.output_field)) {
                OutputField field = new OutputField ().loadDescription (child, formats, root);
                // Columns are keyed by id in the table, so a later column with the same id
                // replaces the earlier one.
                table [field.getId ()] = field;
            }
            if (! table.mustDisplay (display)) {
                return lines;
            }
            // Rows follow the order the table returns: row n reads its values from series index
            // order[n].
            int[] order = table.getSortedIterationOrder (dataSeries);
            // The whole table is dropped when isIgnored reports so for this order and the keep
            // options.
            if (table.isIgnored (dataSeries, order, keepColumns, keepValues, keepFirst)) {
                return lines;
            }
            List<OutputField> columns = new List<OutputField> ();
            foreach (OutputField field in table.Values) {
                if (field.mustDisplay (display, hideColumns, keepColumns)) {
                    columns.Add (field);
                }
            }
            // The first line is the header: the shown column ids joined by |.
            lines.Add (String.Join ("|", columns.ConvertAll (field => field.getId ())));
            for (int n = 0 ; n < order.Length ; n++) {
                if (! table.isIgnored (dataSeries, n, order [n], null, lines.Count - 1, keepColumns, keepValues, keepFirst)) {
                    // A missing value becomes an empty cell, because ?? is applied before valueOf.
                    lines.Add (String.Join ("|", columns.ConvertAll (field => StringX.valueOf (OutputField.getValue (field, dataSeries, n, order [n], null) ?? ""))));
                }
            }
            return lines;
        }

        private IList<String> printField (XmlNode node, String display, IList<String> hideColumns, IList<String> keepColumns) {
            IList<String> lines = new List<String> ();
            OutputField field = new OutputField ().loadDescription (node, formats, root);
            if (field.mustDisplay (display, hideColumns, keepColumns)) {
                String value = StringX.valueOf (OutputField.getValue (field, dataSeries, 0, 0, null));
                // A field without an id prints only its value, and a null value prints as null
                // through valueOf.
                lines.Add (field.getId () != null ? field.getId () + "|" + value : value);
            }
            return lines;
        }

        /// <summary>
        /// Loads a format element into a Format and registers it under its id; a null node gives
        /// null.
        /// </summary>
        public static Format addFormat (XmlNode formatNode, IDictionary<String, Format> formats, XmlNode root) {
            if (formatNode == null) {
                return null;
            }
            Format format = new Format ();
            // formats and root go to loadDescription, which can use them to look up the formats
            // this one refers to.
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
            // The list holds at most one entry.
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
