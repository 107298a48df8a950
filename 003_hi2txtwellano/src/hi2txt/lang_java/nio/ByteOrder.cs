/*
 * The two byte orders a multi-byte value can be read in.
 */
namespace hi2txt.lang_java.nio {

    public enum ByteOrder {
        BIG_ENDIAN,
        LITTLE_ENDIAN
    }
}
