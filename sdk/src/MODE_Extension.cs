/*
 * Maps a mode integer to a LogWriter destination: 1 gives FILE, while 0 and any other value, such
 * as 7, fall back to STD_OUT.
 */
namespace sdk {
/////////////////////////////////////

//////////////////////////////
// MODE

public static class MODE_Extension {

    public static int toLogWriterDest(this int mode) {
        int dest = LogWriter.DEST.STD_OUT;
        switch(mode) {
        case 0:
            dest = LogWriter.DEST.STD_OUT;
            break;
        case 1:
            dest = LogWriter.DEST.FILE;
            break;
        default:
            break;
        }
        return dest;
    }
}

/////////////////////////////////////
}
