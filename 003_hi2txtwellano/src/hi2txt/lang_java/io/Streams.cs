/*
 * Java-style byte streams in which subclasses implement only the single-byte read or write. The
 * in-memory pair keeps its bytes in an array or a MemoryStream, and close and flush do nothing
 * unless overridden.
 */
using System.IO;

namespace hi2txt.lang_java.io {

    public abstract class InputStream {

        /// <summary>
        /// The next byte as 0-255, or -1 at the end of the stream.
        /// </summary>
        public abstract int read ();

        public virtual void close () {
        }
    }

    public abstract class OutputStream {

        /// <summary>
        /// Writes the low 8 bits of b.
        /// </summary>
        public abstract void write (int b);

        public virtual void write (byte[] b) {
            foreach (byte x in b) {
                // Each byte goes through the subclass's write(int).
                write (x);
            }
        }

        public virtual void flush () {
        }

        public virtual void close () {
        }
    }

    public class ByteArrayInputStream : InputStream {

        /// <summary>
        /// This is the caller's array itself, not a copy.
        /// </summary>
        private readonly byte[] mBuffer;
        private int mPos;

        public ByteArrayInputStream (byte[] buffer) {
            mBuffer = buffer;
        }

        public override int read () {
            // A byte widens to 0-255, so -1 only ever means the end. Once mPos reaches the length,
            // every call gives -1.
            return mPos < mBuffer.Length ? mBuffer [mPos++] : -1;
        }
    }

    public class ByteArrayOutputStream : OutputStream {

        private readonly MemoryStream mBuffer = new MemoryStream ();

        public override void write (int b) {
            // The cast keeps the low 8 bits, so 0x1FF is written as 0xFF.
            mBuffer.WriteByte ((byte) b);
        }

        public byte[] toByteArray () {
            return mBuffer.ToArray ();
        }
    }
}
