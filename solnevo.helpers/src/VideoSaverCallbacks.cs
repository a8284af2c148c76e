using System;
using System.Runtime.InteropServices;

using sdk;

namespace solnevo
{
    // The functions VideoSaver hands the core library's video saver (Core.videoSaverSetFn*): the saver
    // drives the clip through them. bool is one byte on the native side.

    /// <summary>Asks the clip for the scope list of the cameras between two TIME64 times (answered through Core.videoSaverCallbackClipCopyScopesLoaded).</summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.U1)]
    public delegate bool PK_FN_REQUEST_SCOPE(ulong begin, ulong end, ref PARAM_CHANNEL_SET cameras);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.U1)]
    public delegate bool PK_FN_SET_SCOPE(ref SCOPE scope);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.U1)]
    public delegate bool PK_FN_LOAD_FRAMES();

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.U1)]
    public delegate bool PK_FN_PAUSE();

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.U1)]
    public delegate bool PK_FN_MOVE_TO_SPOT(ref SPOT spot);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.U1)]
    public delegate bool PK_FN_FIRST();

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.U1)]
    public delegate bool PK_FN_SET_LOAD_SERIALIZED_FRAME([MarshalAs(UnmanagedType.U1)] bool enable);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.U1)]
    public delegate bool PK_FN_SET_CAMERA_LIST(ref PARAM_CHANNEL_SET cameras, ref ROLLBACK_INFO rollback);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.U1)]
    public delegate bool PK_FN_NOTIFY_END();

    // What the video saver reports (Core.videoSaverSetCallbackOn*).

    /// <summary>The saver's phase (VideoSaver.PHASE).</summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void PK_CALLBACK_FN_ON_STATUS_UPDATE(int status);

    /// <summary>Who asked the saver to stop (SAVE_VIDEO_STOP_REQ).</summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void PK_CALLBACK_FN_ON_STOP_REQUESTED(int request);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void PK_CALLBACK_FN_ON_PROGRESS(int percent);

    /// <summary>Bytes written so far and the seconds of video they hold.</summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void PK_CALLBACK_FN_ON_PROGRESS_EXTRA(ulong bytes, ulong duration);

    /// <summary>SAVE_VIDEO_STOP_REASON and SAVE_VIDEO_STOP_ERROR.</summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void PK_CALLBACK_FN_ON_STOP(int reason, int error);

    /// <summary>count SCOPEs at scopes; the chosen one goes into selected.</summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.U1)]
    public delegate bool PK_CALLBACK_FN_ON_SELECT_SCOPE(IntPtr scopes, int count, ref SCOPE selected);
}
