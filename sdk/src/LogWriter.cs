/*
 * Formats log lines with an optional timestamp and newline, then sends them to Trace listeners or
 * appends them to a file, as chosen by Destination. Each write overload builds its text with
 * prepareContent and passes it to writeContent. writeContent lazily opens the file and a
 * BUF_LENGTH encode buffer, keeps both in fields between calls, and hands them to writeFile.
 * Dispose releases both. When prepareContent returns null, the write returns false.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;

using System.Diagnostics;

using Bool = System.Int32;

namespace sdk {
public class LogWriter : DisposableBase {

    public const int BUF_LENGTH = 1024;

    public const string UNIX_NEWLINE = "\n";

    /// <summary>
    /// These are the Destination values; any other value makes writeContent return false.
    /// </summary>
    public struct DEST {
        public const int STD_OUT = 0;
        public const int FILE = 1;
    }

    public LogWriter() {
    }

    public LogWriter(int useTimeStamp, int lineFeed, int destination) {
        _useTimeStamp = useTimeStamp;
        _lineFeed = lineFeed;
        _destination = destination;
    }

    //////////////////////////////////////

    // writes into a BUFFER
    public StringBuilder prepareContent(string content) {
        // Null or empty content gives null and a false write. Otherwise the result is
        // "[HH:mm:ss.fff dd-MM-yyyy] " + content + "\n", with each wrapper dropped when its flag
        // is off.
        StringBuilder sb = null;
        if(!string.IsNullOrEmpty(content)) {
            sb = new StringBuilder()
                .append(this.UseTimeStamp ? string.Format("[{0}] ", DateTime.Now.ToString("HH:mm:ss.fff dd-MM-yyyy")) : string.Empty)
                .append(content)
                .append(this.LineFeed ? UNIX_NEWLINE : string.Empty);
        }
        return sb;
    }
    public StringBuilder prepareContent(string content, params object[] args) {
        StringBuilder sb = null;
        // The result is also null when args.empty() holds, so a call with no arguments writes
        // nothing.
        if(!string.IsNullOrEmpty(content) && !args.empty()) {
            sb = new StringBuilder()
                .append(this.UseTimeStamp ? string.Format("[{0}] ", DateTime.Now.ToString("HH:mm:ss.fff dd-MM-yyyy")) : string.Empty)
                .append(content, args)
                .append(this.LineFeed ? UNIX_NEWLINE : string.Empty);
        }
        return sb;
    }
    public StringBuilder prepareContent(StringBuilder sb) {
        // The timestamp is inserted at index 0, ahead of the builder's existing text.
        return sb
            .insert(0, this.UseTimeStamp ? string.Format("[{0}] ", DateTime.Now.ToString("HH:mm:ss.fff dd-MM-yyyy")) : string.Empty)
            .append(this.LineFeed ? UNIX_NEWLINE : string.Empty);
    }
    public static byte[] prepareBuffer(int length) {
        byte[] buf = length > 0 ? new byte[length] : null;
        if(buf != null) GC.SuppressFinalize(buf);
        return buf;
    }
    public static FileStream prepareFile(string path) {
        FileStream file = null;
        if(!string.IsNullOrEmpty(path)) {
            // A path needs a separator. "app.log" returns null, while for "logs/app.log" with '/'
            // as the separator, index is 4 and the directory "logs" is created if missing.
            int index = path.LastIndexOf(Path.DirectorySeparatorChar);
            if(index > -1) {
                try {
                    string directory = path.Substring(0, index);
                    if(!Directory.Exists(directory)) Directory.CreateDirectory(directory);
                    // OpenOrCreate starts at position 0, hence the seek in writeFile; any failure
                    // here is swallowed and null is returned.
                    file = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
                    if(file != null) GC.SuppressFinalize(file);
                } catch(Exception) {
                }
            }
        }
        return file;
    }

    //////////////////////////////////////

    public static bool writeStdOut(StringBuilder sb) {
        bool written = false;
        if(sb != null && sb.Length > 0) {
            Trace.Write(sb.ToString());
            written = true;
        }
        return written;
    }
    public static bool writeFile(StringBuilder sb, FileStream file, byte[] buf) {
        bool written = false;
        if((sb != null && sb.Length > 0) && (file != null && file.CanWrite) && (buf != null && buf.Length != 0)) {

            // This appends after the existing content rather than overwriting from the start.
            file.Seek(0, SeekOrigin.End); 

            int written_length = 0;
            byte[] my_buf = buf;
            try {
                string text = sb.ToString();
                // The byte count decides the size. A 1500-byte UTF-8 message with the 1024-byte
                // buffer gets a new 1500-byte array local to this call, and the caller's buffer
                // stays unchanged.
                int byte_count = System.Text.Encoding.UTF8.GetByteCount(text);

                // If the provided buffer is too small, use your own
                if((buf == null ? 0 : buf.Length) < byte_count) my_buf = new byte[byte_count];

                // Encode charaters
                written_length = System.Text.Encoding.UTF8.GetBytes(text, 0, text.Length, my_buf, 0);
            } catch(EncoderFallbackException ee) {
                // Encoding errors go to Trace and leave written_length at 0, which skips the
                // write.
                Trace.WriteLine(string.Format("sdk.Profile error - {0}", ee.ToString()));
                written_length = 0;
            } catch(ArgumentException ae) {
                Trace.WriteLine(string.Format("sdk.Profile error - {0}", ae.ToString()));
                written_length = 0;
            }

            if(written_length > 0) {
                try {
                    // Only the encoded bytes are written, and each message is flushed; a failing
                    // write leaves the result false.
                    file.Write(my_buf, 0, written_length);
                    file.Flush();
                    written = true;
                } catch(Exception) {
                }
            }
        }
        return written;
    }

    //////////////////////////////////////

    public bool write(string content) {
        return writeContent(this.prepareContent(content));
    }
    public bool write(string content, params object[] args) {
        return writeContent(this.prepareContent(content, args));
    }
    public bool write(StringBuilder sb) {
        return writeContent(this.prepareContent(sb));
    }
    public bool write(StringBuilder sb, bool locked) {
        // Hands write(sb) and the locked flag to _lockableAccess, with true as its leading
        // argument.
        return _lockableAccess.access<StringBuilder, bool>(true, new Func<StringBuilder, bool>(this.write), sb, locked);
    }
    protected bool writeContent(StringBuilder sb) {
        bool written = false;
        if(sb != null) {
            switch(this.Destination) {
            case DEST.STD_OUT:
                written = writeStdOut(sb);
                break;
            case DEST.FILE:
                // Reopens when there is no stream, it cannot write, or its Name differs from
                // _path, so a new FilePath takes effect on the next write. The old stream is
                // disposed first.
                if(_file == null || !_file.CanWrite || _file.Name != _path) {
                    (Reference.nullify<FileStream>(ref _file))?.Dispose();
                    _file = prepareFile(this.FilePath);
                }
                // This also replaces an empty array assigned through Buffer.
                if(_buf == null || _buf.Length == 0) _buf = prepareBuffer(BUF_LENGTH);
                written = writeFile(sb, _file, _buf);
                break;
            default:
                break;
            }
        }
        return written;
    }

    protected void finalizeBuffer() {
        // Re-registers finalization on the released buffer and stream, pairing with the
        // SuppressFinalize calls made when they were created.
        byte[] buf = (Reference.nullify<byte[]>(ref _buf));
        if(buf != null) GC.ReRegisterForFinalize(buf);
    }
    protected void finalizeFile() {
        FileStream file = (Reference.nullify<FileStream>(ref _file));
        if(file != null) {
            file.Dispose();
            GC.ReRegisterForFinalize(file);
        }
    }
    protected override void onDisposingManaged(bool disposing) {
        this.finalizeBuffer();
        this.finalizeFile();
    }

    //////////////////////////////////////

    public byte[] Buffer {
        get { return _buf; }
        set { _buf = value; }
    }
    public string FilePath {
        get { return _path; }
        set { _path = value; }
    }
    public bool UseTimeStamp {
        get { return _useTimeStamp.toBool(); }
        set { _useTimeStamp.set(value); }
    }
    public bool LineFeed {
        get { return _lineFeed.toBool(); }
        set { _lineFeed.set(value); }
    }
    public int Destination {
        // CompareExchange(ref x, 0, 0) is an atomic read that never changes the value.
        get { return Interlocked.CompareExchange(ref _destination, 0, 0); }
        set { Interlocked.Exchange(ref _destination, value); }
    }

    //////////////////////////////////////

    private int _destination;

    private byte[] _buf;

    //////////////////////////////////////

    private String _path;
    private FileStream _file;

    //////////////////////////////////////

    private Bool _useTimeStamp = 1;
    private Bool _lineFeed = 1;
}
}
