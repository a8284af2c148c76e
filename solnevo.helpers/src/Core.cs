using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

using sdk;

namespace solnevo
{
    /// <summary>
    /// The core library (PKCore.dll, the painter's library): the privacy data context, the video
    /// saver, its option descriptors, disk helpers, the dongle licence check and the clock. It lives
    /// here (not in the program) because the helpers' web log bodies call it too. Managed
    /// arguments are turned into plain native parameters here; each native signature is written
    /// above its declaration (C types: bool is one byte, strings are UTF-16, SPOT/SCOPE/RECT_F/
    /// PARAM_BINARY_FRAME/SCOPE_LIST/PARAM_CHANNEL_SET/ROLLBACK_INFO as the sdk structs).
    /// </summary>
    public class Core : SingletonSamplerBase<Core>
    {
        public const string DLL = "PKCore.dll"; // the painter's library (PainterD3D9.DLL.NAME)

        public Core()
        {
        }

        #region data context
        // void privacyKeeperDataContextReset(void)
        [DllImport(DLL, EntryPoint = "privacyKeeperDataContextReset", CallingConvention = CallingConvention.StdCall)]
        public static extern void dataContextReset();

        // bool privacyKeeperDataContextPushFrame(int ch, const SPOT *spot, int frameType)
        [DllImport(DLL, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool privacyKeeperDataContextPushFrame(int ch, ref SPOT spot, int frameType);
        public static bool dataContextPushFrame(FrameElement fe)
        {
            SPOT spot = fe.Spot;
            return privacyKeeperDataContextPushFrame(fe.HostCamera, ref spot, (int)fe.FrameType);
        }

        // bool privacyKeeperDataContextBuildChannelInfoElement(int ch)
        [DllImport(DLL, EntryPoint = "privacyKeeperDataContextBuildChannelInfoElement", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool dataContextBuildChannelInfoElement(int ch);

        // int privacyKeeperDataContextChannelSet(int *chs, int capacity): the channel count; fills up to capacity
        [DllImport(DLL, CallingConvention = CallingConvention.StdCall)]
        protected static extern int privacyKeeperDataContextChannelSet([In, Out] int[] chs, int capacity);
        public static ChannelSet dataContextChannelSet()
        {
            int[] chs = new int[256];
            int count = privacyKeeperDataContextChannelSet(chs, chs.Length);
            return new ChannelSet(chs.Take(Math.Min(Math.Max(count, 0), chs.Length)));
        }

        // bool privacyKeeperDataContextSetChannelSet(const int *chs, int count)
        [DllImport(DLL, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool privacyKeeperDataContextSetChannelSet(int[] chs, int count);
        public static bool dataContextSetChannelSet(ChannelSet chs)
        {
            int[] a = chs?.OrderBy(c => c).ToArray() ?? new int[0];
            return privacyKeeperDataContextSetChannelSet(a, a.Length);
        }

        // int privacyKeeperDataContextCurrentChannel(void): -1 when none
        [DllImport(DLL, EntryPoint = "privacyKeeperDataContextCurrentChannel", CallingConvention = CallingConvention.StdCall)]
        public static extern int dataContextCurrentChannel();

        // bool privacyKeeperDataContextSetCurrentChannel(int ch)
        [DllImport(DLL, EntryPoint = "privacyKeeperDataContextSetCurrentChannel", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool dataContextSetCurrentChannel(int ch);

        // bool privacyKeeperDataContextChannelReversed(int ch, bool *reversed)
        [DllImport(DLL, EntryPoint = "privacyKeeperDataContextChannelReversed", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool dataContextChannelReversed(int ch, [MarshalAs(UnmanagedType.U1)] ref bool reversed);

        // bool privacyKeeperDataContextSetChannelReversed(int ch, bool reversed)
        [DllImport(DLL, EntryPoint = "privacyKeeperDataContextSetChannelReversed", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool dataContextSetChannelReversed(int ch, [MarshalAs(UnmanagedType.U1)] bool reversed);

        // bool privacyKeeperDataContextAddObject(int ch, const uint16_t *name, bool index, void **pobj)
        [DllImport(DLL, EntryPoint = "privacyKeeperDataContextAddObject", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool dataContextAddObject(int ch, [MarshalAs(UnmanagedType.LPWStr)] string name, [MarshalAs(UnmanagedType.U1)] bool index, ref IntPtr pobj);

        // bool privacyKeeperDataContextDeleteObject(int ch, int oidx)
        [DllImport(DLL, EntryPoint = "privacyKeeperDataContextDeleteObject", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool dataContextDeleteObject(int ch, int oidx);

        // bool privacyKeeperDataContextRenameObject(int ch, int oidx, const uint16_t *name)
        [DllImport(DLL, EntryPoint = "privacyKeeperDataContextRenameObject", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool dataContextRenameObject(int ch, int oidx, [MarshalAs(UnmanagedType.LPWStr)] string name);

        // int privacyKeeperDataContextFrameCount(int ch)
        [DllImport(DLL, EntryPoint = "privacyKeeperDataContextFrameCount", CallingConvention = CallingConvention.StdCall)]
        public static extern int dataContextFrameCount(int ch);

        // int privacyKeeperDataContextKeyFrameCount(int ch)
        [DllImport(DLL, EntryPoint = "privacyKeeperDataContextKeyFrameCount", CallingConvention = CallingConvention.StdCall)]
        public static extern int dataContextKeyFrameCount(int ch);

        // int privacyKeeperDataContextFrameTypeByIndex(int ch, int fidx): FRAME_TYPE, 255 (INVALID) when none
        [DllImport(DLL, EntryPoint = "privacyKeeperDataContextFrameTypeByIndex", CallingConvention = CallingConvention.StdCall)]
        public static extern int dataContextFrameTypeByIndex(int ch, int fidx);

        // int privacyKeeperDataContextFrameTypeBySpot(int ch, const SPOT *spot)
        [DllImport(DLL, CallingConvention = CallingConvention.StdCall)]
        protected static extern int privacyKeeperDataContextFrameTypeBySpot(int ch, ref SPOT spot);
        public static int dataContextFrameTypeBySpot(int ch, Spot spot)
        {
            SPOT s = spot ?? new Spot();
            return privacyKeeperDataContextFrameTypeBySpot(ch, ref s);
        }

        // int privacyKeeperDataContextFrameIndexBySpot(int ch, const SPOT *spot): -1 when no frame has the spot
        [DllImport(DLL, CallingConvention = CallingConvention.StdCall)]
        protected static extern int privacyKeeperDataContextFrameIndexBySpot(int ch, ref SPOT spot);
        public static int dataContextFrameIndexBySpot(int ch, Spot spot)
        {
            SPOT s = spot ?? new Spot();
            return privacyKeeperDataContextFrameIndexBySpot(ch, ref s);
        }

        // int privacyKeeperDataContextLowerBoundIndexBySpot(int ch, const SPOT *spot): first frame at or after the spot
        [DllImport(DLL, CallingConvention = CallingConvention.StdCall)]
        protected static extern int privacyKeeperDataContextLowerBoundIndexBySpot(int ch, ref SPOT spot);
        public static int dataContextLowerBoundIndexBySpot(int ch, Spot spot)
        {
            SPOT s = spot ?? new Spot();
            return privacyKeeperDataContextLowerBoundIndexBySpot(ch, ref s);
        }

        // int privacyKeeperDataContextKeyFrameIndexByIndex(int ch, int fidx, bool xAsKey)
        [DllImport(DLL, EntryPoint = "privacyKeeperDataContextKeyFrameIndexByIndex", CallingConvention = CallingConvention.StdCall)]
        public static extern int dataContextKeyFrameIndexByIndex(int ch, int fidx, [MarshalAs(UnmanagedType.U1)] bool xAsKey);

        // int privacyKeeperDataContextKeyFrameIndexBySpot(int ch, const SPOT *spot, bool xAsKey)
        [DllImport(DLL, CallingConvention = CallingConvention.StdCall)]
        protected static extern int privacyKeeperDataContextKeyFrameIndexBySpot(int ch, ref SPOT spot, [MarshalAs(UnmanagedType.U1)] bool xAsKey);
        public static int dataContextKeyFrameIndexBySpot(int ch, Spot spot, bool xAsKey)
        {
            SPOT s = spot ?? new Spot();
            return privacyKeeperDataContextKeyFrameIndexBySpot(ch, ref s, xAsKey);
        }

        // int privacyKeeperDataContextKeyFrameIndexByGopIndex(int ch, int gidx)
        [DllImport(DLL, EntryPoint = "privacyKeeperDataContextKeyFrameIndexByGopIndex", CallingConvention = CallingConvention.StdCall)]
        public static extern int dataContextKeyFrameIndexByGopIndex(int ch, int gidx);

        // bool privacyKeeperDataContextSpotByIndex(int ch, int fidx, SPOT *spot)
        [DllImport(DLL, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool privacyKeeperDataContextSpotByIndex(int ch, int fidx, ref SPOT spot);
        /// <summary>An invalid spot when the frame is not there.</summary>
        public static Spot dataContextSpotByIndex(int ch, int fidx)
        {
            SPOT s = SPOT.create();
            privacyKeeperDataContextSpotByIndex(ch, fidx, ref s);
            return new Spot(ref s);
        }

        // int privacyKeeperDataContextGoPSizeByFrameIndex(int ch, int fidx)
        [DllImport(DLL, EntryPoint = "privacyKeeperDataContextGoPSizeByFrameIndex", CallingConvention = CallingConvention.StdCall)]
        public static extern int dataContextGoPSizeByFrameIndex(int ch, int fidx);

        // int privacyKeeperDataContextGoPSizeByGoPIndex(int ch, int gidx)
        [DllImport(DLL, EntryPoint = "privacyKeeperDataContextGoPSizeByGoPIndex", CallingConvention = CallingConvention.StdCall)]
        public static extern int dataContextGoPSizeByGoPIndex(int ch, int gidx);

        // int privacyKeeperDataContextGoPIndexByFrameIndex(int ch, int fidx)
        [DllImport(DLL, EntryPoint = "privacyKeeperDataContextGoPIndexByFrameIndex", CallingConvention = CallingConvention.StdCall)]
        public static extern int dataContextGoPIndexByFrameIndex(int ch, int fidx);

        // bool privacyKeeperDataContextContainSpot(int ch, const SPOT *spot)
        [DllImport(DLL, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool privacyKeeperDataContextContainSpot(int ch, ref SPOT spot);
        public static bool dataContextContainSpot(int ch, Spot spot)
        {
            SPOT s = spot ?? new Spot();
            return privacyKeeperDataContextContainSpot(ch, ref s);
        }

        // bool privacyKeeperDataContextContainsKeyFrameSpot(int ch, const SPOT *spot, bool xAsKey)
        [DllImport(DLL, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool privacyKeeperDataContextContainsKeyFrameSpot(int ch, ref SPOT spot, [MarshalAs(UnmanagedType.U1)] bool xAsKey);
        public static bool dataContextContainsKeyFrameSpot(int ch, Spot spot, bool xAsKey)
        {
            SPOT s = spot ?? new Spot();
            return privacyKeeperDataContextContainsKeyFrameSpot(ch, ref s, xAsKey);
        }

        // bool privacyKeeperDataContextSetMaskByIndex(int ch, int oidx, int midx, const RECT_F *rect, bool reversed)
        [DllImport(DLL, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool privacyKeeperDataContextSetMaskByIndex(int ch, int oidx, int midx, ref RECT_F rect, [MarshalAs(UnmanagedType.U1)] bool reversed);
        /// <summary>A null or empty mask clears the frame's mask.</summary>
        public static bool dataContextSetMaskByIndex(int ch, int oidx, int midx, PrivacyMask mask)
        {
            RECT_F r = mask ?? new RectF();
            return privacyKeeperDataContextSetMaskByIndex(ch, oidx, midx, ref r, mask?.Reversed ?? false);
        }

        // bool privacyKeeperDataContextSetMaskByObjectName(int ch, const uint16_t *name, int midx, const RECT_F *rect, bool reversed)
        [DllImport(DLL, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool privacyKeeperDataContextSetMaskByObjectName(int ch, [MarshalAs(UnmanagedType.LPWStr)] string name, int midx, ref RECT_F rect, [MarshalAs(UnmanagedType.U1)] bool reversed);
        public static bool dataContextSetMaskByObjectName(int ch, string name, int midx, PrivacyMask mask)
        {
            RECT_F r = mask ?? new RectF();
            return privacyKeeperDataContextSetMaskByObjectName(ch, name ?? "", midx, ref r, mask?.Reversed ?? false);
        }

        // bool privacyKeeperDataContextMaskByIndex(int ch, int oidx, int midx, RECT_F *rect)
        [DllImport(DLL, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool privacyKeeperDataContextMaskByIndex(int ch, int oidx, int midx, ref RECT_F rect);
        /// <summary>Null when the object or frame index is not there; an empty rectangle for a frame without mask.</summary>
        public static RectF dataContextMaskByIndex(int ch, int oidx, int midx)
        {
            RECT_F r = new RECT_F();
            return privacyKeeperDataContextMaskByIndex(ch, oidx, midx, ref r) ? new RectF(r) : null;
        }

        // bool privacyKeeperDataContextMaskByObjectName(int ch, const uint16_t *name, int midx, RECT_F *rect)
        [DllImport(DLL, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool privacyKeeperDataContextMaskByObjectName(int ch, [MarshalAs(UnmanagedType.LPWStr)] string name, int midx, ref RECT_F rect);
        public static RectF dataContextMaskByObjectName(int ch, string name, int midx)
        {
            RECT_F r = new RECT_F();
            return privacyKeeperDataContextMaskByObjectName(ch, name ?? "", midx, ref r) ? new RectF(r) : null;
        }

        // bool privacyKeeperDataContextScopeToIndexRange(int ch, const SCOPE *scope, bool inclusion, int *first, int *last)
        //   frames from the scope's begin (inclusion: from the key frame at or before it) to the last frame at or before its end
        [DllImport(DLL, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool privacyKeeperDataContextScopeToIndexRange(int ch, ref SCOPE scope, [MarshalAs(UnmanagedType.U1)] bool inclusion, ref int first, ref int last);
        /// <summary>(first, last) frame index; (-1, -1) when no frame lies in the scope; null for a missing scope.</summary>
        public static Tuple<int, int> dataContextScopeToIndexRange(int ch, Scope scope, bool inclusion)
        {
            if (scope == null) return null;
            SCOPE s = scope;
            int first = -1, last = -1;
            if (!privacyKeeperDataContextScopeToIndexRange(ch, ref s, inclusion, ref first, ref last))
            {
                first = last = -1;
            }
            return new Tuple<int, int>(first, last);
        }

        // bool privacyKeeperDataContextTimeRangeToScope(const int *chs, int count, uint64_t begin, uint64_t end, bool keyConsiderence, SCOPE *scope)
        //   times are TIME64; the scope spans the cameras' first frame at or after begin (its key frame with keyConsiderence) to their last frame at or before end
        [DllImport(DLL, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool privacyKeeperDataContextTimeRangeToScope(int[] chs, int count, ulong begin, ulong end, [MarshalAs(UnmanagedType.U1)] bool keyConsiderence, ref SCOPE scope);
        /// <summary>An invalid (empty) scope when no frame of the cameras lies in the range.</summary>
        public static Scope dataContextTimeRangeToScope(ChannelSet chs, Time begin, Time end, bool keyConsiderence)
        {
            int[] a = chs?.OrderBy(c => c).ToArray() ?? new int[0];
            SCOPE s = SCOPE.create();
            if (!privacyKeeperDataContextTimeRangeToScope(a, a.Length, (ulong)(begin ?? new Time()), (ulong)(end ?? new Time()), keyConsiderence, ref s))
            {
                return new Scope();
            }
            return new Scope(ref s);
        }

        // void *privacyKeeperDataContextChannelOperationBegin(int ch): the channel's handle, NULL when absent
        [DllImport(DLL, EntryPoint = "privacyKeeperDataContextChannelOperationBegin", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr dataContextChannelOperationBegin(int ch);

        // bool privacyKeeperDataContextChannelOperationEnd(void *pch)
        [DllImport(DLL, EntryPoint = "privacyKeeperDataContextChannelOperationEnd", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool dataContextChannelOperationEnd(IntPtr pch);

        // bool privacyKeeperDataContextChannelOperationAppendObjectIndex(void *pch, const uint16_t *name, int oidx)
        [DllImport(DLL, EntryPoint = "privacyKeeperDataContextChannelOperationAppendObjectIndex", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool dataContextChannelOperationAppendObjectIndex(IntPtr pch, [MarshalAs(UnmanagedType.LPWStr)] string name, int oidx);

        // bool privacyKeeperDataContextChannelOperationClearObjectIndices(void *pch)
        [DllImport(DLL, EntryPoint = "privacyKeeperDataContextChannelOperationClearObjectIndices", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool dataContextChannelOperationClearObjectIndices(IntPtr pch);

        // bool privacyKeeperDataContextChannelOperationKeyIndexAndGoPInfoByIndex(void *pch, int fidx, int *kidx, int *gsize, int *gidx)
        [DllImport(DLL, EntryPoint = "privacyKeeperDataContextChannelOperationKeyIndexAndGoPInfoByIndex", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool dataContextChannelOperationKeyIndexAndGoPInfoByIndex(IntPtr pch, int fidx, ref int kidx, ref int gsize, ref int gidx);

        // bool privacyKeeperDataContextObjectOperationGetMask(void *pobj, int midx, RECT_F *rect)
        [DllImport(DLL, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool privacyKeeperDataContextObjectOperationGetMask(IntPtr pobj, int midx, ref RECT_F rect);
        public static RectF dataContextObjectOperationGetMask(IntPtr pobj, int midx)
        {
            RECT_F r = new RECT_F();
            return privacyKeeperDataContextObjectOperationGetMask(pobj, midx, ref r) ? new RectF(r) : null;
        }

        // bool privacyKeeperDataContextObjectOperationSetMask(void *pobj, int midx, const RECT_F *rect, bool reversed)
        [DllImport(DLL, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool privacyKeeperDataContextObjectOperationSetMask(IntPtr pobj, int midx, ref RECT_F rect, [MarshalAs(UnmanagedType.U1)] bool reversed);
        public static bool dataContextObjectOperationSetMask(IntPtr pobj, int midx, PrivacyMask mask)
        {
            RECT_F r = mask ?? new RectF();
            return privacyKeeperDataContextObjectOperationSetMask(pobj, midx, ref r, mask?.Reversed ?? false);
        }

        // int privacyKeeperDataContextIndexFromTick(int ch, uint32_t tick): the last frame at or before the tick
        [DllImport(DLL, EntryPoint = "privacyKeeperDataContextIndexFromTick", CallingConvention = CallingConvention.StdCall)]
        public static extern int dataContextIndexFromTick(int ch, uint tick);

        // int privacyKeeperDataContext{Lesser,Greater}{Valid,Empty}MaskIndex(int ch, int oidx, int fidx):
        //   the nearest frame before (after) fidx whose mask is valid (empty); -1 when none
        [DllImport(DLL, EntryPoint = "privacyKeeperDataContextLesserValidMaskIndex", CallingConvention = CallingConvention.StdCall)]
        public static extern int dataContextLesserValidMaskIndex(int ch, int oidx, int fidx);
        [DllImport(DLL, EntryPoint = "privacyKeeperDataContextGreaterValidMaskIndex", CallingConvention = CallingConvention.StdCall)]
        public static extern int dataContextGreaterValidMaskIndex(int ch, int oidx, int fidx);
        [DllImport(DLL, EntryPoint = "privacyKeeperDataContextLesserEmptyMaskIndex", CallingConvention = CallingConvention.StdCall)]
        public static extern int dataContextLesserEmptyMaskIndex(int ch, int oidx, int fidx);
        [DllImport(DLL, EntryPoint = "privacyKeeperDataContextGreaterEmptyMaskIndex", CallingConvention = CallingConvention.StdCall)]
        public static extern int dataContextGreaterEmptyMaskIndex(int ch, int oidx, int fidx);
        #endregion

        #region video saver
        // bool privacyKeeperStartSaveVideo(const PARAM_SAVE_VIDEO *spec, const uint16_t *path, int camera, const SPOT *last,
        //     const int *cameras, int cameraCount, const SCOPE *scope, const SPOT *originalBegin,
        //     const int *zoneChannels, const RECT_F *zoneRects, int zoneCount,
        //     const uint16_t *watermark, int watermarkPos, const uint16_t *serviceWatermark, int serviceWatermarkPos)
        [DllImport(DLL, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool privacyKeeperStartSaveVideo(ref PARAM_SAVE_VIDEO spec, [MarshalAs(UnmanagedType.LPWStr)] string path, int camera, ref SPOT last,
            int[] cameras, int cameraCount, ref SCOPE scope, ref SPOT originalBegin,
            int[] zoneChannels, RECT_F[] zoneRects, int zoneCount,
            [MarshalAs(UnmanagedType.LPWStr)] string watermark, int watermarkPos, [MarshalAs(UnmanagedType.LPWStr)] string serviceWatermark, int serviceWatermarkPos);
        public static bool startSaveVideo(SaveVideoOption spec, string path, int camera, Spot last, ChannelSet cameras, Scope scope, Spot originalBegin,
            List<PrivacyZoneInfo> zones, OSDWaterMark watermark, OSDWaterMark serviceWatermark)
        {
            PARAM_SAVE_VIDEO p = (PARAM_SAVE_VIDEO)(spec ?? new SaveVideoOption());
            SPOT l = last ?? new Spot();
            SPOT o = originalBegin ?? new Spot();
            SCOPE s = scope ?? new Scope();
            int[] chs = cameras?.OrderBy(c => c).ToArray() ?? new int[0];
            var zc = new List<int>();
            var zr = new List<RECT_F>();
            foreach (var z in zones ?? new List<PrivacyZoneInfo>())
            {
                foreach (var r in z?.Zones ?? new List<RectF>())
                {
                    zc.Add(z.Channel);
                    zr.Add(r);
                }
            }
            return privacyKeeperStartSaveVideo(ref p, path ?? "", camera, ref l, chs, chs.Length, ref s, ref o,
                zc.ToArray(), zr.ToArray(), zc.Count,
                watermark?.Text ?? "", watermark?.Position ?? 0, serviceWatermark?.Text ?? "", serviceWatermark?.Position ?? 0);
        }

        // bool privacyKeeperStopSaveVideo(bool discard): closes the output; discard removes what was written
        [DllImport(DLL, EntryPoint = "privacyKeeperStopSaveVideo", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool stopSaveVideo([MarshalAs(UnmanagedType.U1)] bool finalize);

        // bool privacyKeeperCancelSaveVideo(void), ...PauseSaveVideo, ...ResumeSaveVideo, ...ResetSaveVideo,
        // ...IsSaveVideoActive, ...SaveVideoPaused
        [DllImport(DLL, EntryPoint = "privacyKeeperCancelSaveVideo", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool cancelSaveVideo();
        [DllImport(DLL, EntryPoint = "privacyKeeperPauseSaveVideo", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool pauseSaveVideo();
        [DllImport(DLL, EntryPoint = "privacyKeeperResumeSaveVideo", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool resumeSaveVideo();
        [DllImport(DLL, EntryPoint = "privacyKeeperResetSaveVideo", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool resetSaveVideo();
        [DllImport(DLL, EntryPoint = "privacyKeeperIsSaveVideoActive", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool isSaveVideoActive();
        [DllImport(DLL, EntryPoint = "privacyKeeperSaveVideoPaused", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool saveVideoPaused();

        // void privacyKeeperVideoSaverSetFn<Name>(fn), fn as the PK_FN_* delegates (NULL clears)
        [DllImport(DLL, EntryPoint = "privacyKeeperVideoSaverSetFnRequestScope", CallingConvention = CallingConvention.StdCall)]
        public static extern void videoSaverSetFnRequestScope(PK_FN_REQUEST_SCOPE fn);
        [DllImport(DLL, EntryPoint = "privacyKeeperVideoSaverSetFnSetScope", CallingConvention = CallingConvention.StdCall)]
        public static extern void videoSaverSetFnSetScope(PK_FN_SET_SCOPE fn);
        [DllImport(DLL, EntryPoint = "privacyKeeperVideoSaverSetFnLoadFrames", CallingConvention = CallingConvention.StdCall)]
        public static extern void videoSaverSetFnLoadFrames(PK_FN_LOAD_FRAMES fn);
        [DllImport(DLL, EntryPoint = "privacyKeeperVideoSaverSetFnPause", CallingConvention = CallingConvention.StdCall)]
        public static extern void videoSaverSetFnPause(PK_FN_PAUSE fn);
        [DllImport(DLL, EntryPoint = "privacyKeeperVideoSaverSetFnMoveToSpot", CallingConvention = CallingConvention.StdCall)]
        public static extern void videoSaverSetFnMoveToSpot(PK_FN_MOVE_TO_SPOT fn);
        [DllImport(DLL, EntryPoint = "privacyKeeperVideoSaverSetFnFirst", CallingConvention = CallingConvention.StdCall)]
        public static extern void videoSaverSetFnFirst(PK_FN_FIRST fn);
        [DllImport(DLL, EntryPoint = "privacyKeeperVideoSaverSetFnSetLoadSerializedFrame", CallingConvention = CallingConvention.StdCall)]
        public static extern void videoSaverSetFnSetLoadSerializedFrame(PK_FN_SET_LOAD_SERIALIZED_FRAME fn);
        [DllImport(DLL, EntryPoint = "privacyKeeperVideoSaverSetFnSetCameraList", CallingConvention = CallingConvention.StdCall)]
        public static extern void videoSaverSetFnSetCameraList(PK_FN_SET_CAMERA_LIST fn);
        [DllImport(DLL, EntryPoint = "privacyKeeperVideoSaverSetFnNotifyEnd", CallingConvention = CallingConvention.StdCall)]
        public static extern void videoSaverSetFnNotifyEnd(PK_FN_NOTIFY_END fn);

        // void privacyKeeperVideoSaverSetCallbackOn<Name>(fn), fn as the PK_CALLBACK_FN_ON_* delegates (NULL clears)
        [DllImport(DLL, EntryPoint = "privacyKeeperVideoSaverSetCallbackOnStatusUpdate", CallingConvention = CallingConvention.StdCall)]
        public static extern void videoSaverSetCallbackOnStatusUpdate(PK_CALLBACK_FN_ON_STATUS_UPDATE fn);
        [DllImport(DLL, EntryPoint = "privacyKeeperVideoSaverSetCallbackOnStopRequested", CallingConvention = CallingConvention.StdCall)]
        public static extern void videoSaverSetCallbackOnStopRequested(PK_CALLBACK_FN_ON_STOP_REQUESTED fn);
        [DllImport(DLL, EntryPoint = "privacyKeeperVideoSaverSetCallbackOnProgress", CallingConvention = CallingConvention.StdCall)]
        public static extern void videoSaverSetCallbackOnProgress(PK_CALLBACK_FN_ON_PROGRESS fn);
        [DllImport(DLL, EntryPoint = "privacyKeeperVideoSaverSetCallbackOnProgressExtra", CallingConvention = CallingConvention.StdCall)]
        public static extern void videoSaverSetCallbackOnProgressExtra(PK_CALLBACK_FN_ON_PROGRESS_EXTRA fn);
        [DllImport(DLL, EntryPoint = "privacyKeeperVideoSaverSetCallbackOnStop", CallingConvention = CallingConvention.StdCall)]
        public static extern void videoSaverSetCallbackOnStop(PK_CALLBACK_FN_ON_STOP fn);
        [DllImport(DLL, EntryPoint = "privacyKeeperVideoSaverSetCallbackOnSelectScope", CallingConvention = CallingConvention.StdCall)]
        public static extern void videoSaverSetCallbackOnSelectScope(PK_CALLBACK_FN_ON_SELECT_SCOPE fn);

        // what the clip reports back while the saver drives it
        // void privacyKeeperVideoSaverCallbackCommandBegin(int cmd), ...CommandEnd(int cmd), ...EndOfPlay(void),
        // ...NoFrameLoaded(void), ...PlaySpeedChanged(int speed)
        [DllImport(DLL, EntryPoint = "privacyKeeperVideoSaverCallbackCommandBegin", CallingConvention = CallingConvention.StdCall)]
        public static extern void videoSaverCallbackCommandBegin(int cmd);
        [DllImport(DLL, EntryPoint = "privacyKeeperVideoSaverCallbackCommandEnd", CallingConvention = CallingConvention.StdCall)]
        public static extern void videoSaverCallbackCommandEnd(int cmd);
        [DllImport(DLL, EntryPoint = "privacyKeeperVideoSaverCallbackEndOfPlay", CallingConvention = CallingConvention.StdCall)]
        public static extern void videoSaverCallbackEndOfPlay();
        [DllImport(DLL, EntryPoint = "privacyKeeperVideoSaverCallbackNoFrameLoaded", CallingConvention = CallingConvention.StdCall)]
        public static extern void videoSaverCallbackNoFrameLoaded();
        [DllImport(DLL, EntryPoint = "privacyKeeperVideoSaverCallbackPlaySpeedChanged", CallingConvention = CallingConvention.StdCall)]
        public static extern void videoSaverCallbackPlaySpeedChanged(int speed);
        // void privacyKeeperVideoSaverCallbackFrameLoaded(const PARAM_BINARY_FRAME *frame): a serialized frame,
        //   the storage stand-in's "FRM " payload (28-byte header, then the raw 32-bit BGRA pixels)
        [DllImport(DLL, EntryPoint = "privacyKeeperVideoSaverCallbackFrameLoaded", CallingConvention = CallingConvention.StdCall)]
        public static extern void videoSaverCallbackFrameLoaded(ref PARAM_BINARY_FRAME frame);
        // void privacyKeeperVideoSaverCallbackClipCopyScopesLoaded(const SCOPE_LIST *scopes)
        [DllImport(DLL, EntryPoint = "privacyKeeperVideoSaverCallbackClipCopyScopesLoaded", CallingConvention = CallingConvention.StdCall)]
        public static extern void videoSaverCallbackClipCopyScopesLoaded(ref SCOPE_LIST scopes);
        #endregion

        #region save-video options
        // bool privacyKeeperSaveVideoOptionRange(int type, int sub, int *min, int *max)
        [DllImport(DLL, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool privacyKeeperSaveVideoOptionRange(int type, int sub, ref int min, ref int max);
        /// <summary>(min, max) of a range (SAVE_VIDEO_OPTION_TYPE; sub is the codec for the file size range); null when there is none.</summary>
        public static Tuple<int, int> saveVideoOptionRange(int type, int sub)
        {
            int min = 0, max = 0;
            return privacyKeeperSaveVideoOptionRange(type, sub, ref min, ref max) ? new Tuple<int, int>(min, max) : null;
        }

        // bool privacyKeeperSaveVideoOptionDescItem(int type, int item, uint16_t *buf, int length): the item's name, 0-terminated
        [DllImport(DLL, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool privacyKeeperSaveVideoOptionDescItem(int type, int item, [In, Out] char[] buf, int length);
        public static string saveVideoOptionDescItem(int type, int item, char[] buf)
        {
            if (buf == null || !privacyKeeperSaveVideoOptionDescItem(type, item, buf, buf.Length)) return "";
            int n = Array.IndexOf(buf, '\0');
            return new string(buf, 0, n < 0 ? buf.Length : n);
        }

        // bool privacyKeeperSaveVideoOptionDescItemLength(int type, int item, int *length): characters with the terminator
        [DllImport(DLL, EntryPoint = "privacyKeeperSaveVideoOptionDescItemLength", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool saveVideoOptionDescItemLength(int type, int item, ref int length);

        // bool privacyKeeperVideoOptionDescriptionCount(int type, int *count)
        [DllImport(DLL, EntryPoint = "privacyKeeperVideoOptionDescriptionCount", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool videoOptionDescriptionCount(int type, ref int count);

        // bool privacyKeeperVideoOptionDescriptionValue(int type, int item, int *value)
        [DllImport(DLL, EntryPoint = "privacyKeeperVideoOptionDescriptionValue", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool videoOptionDescriptionValue(int type, int item, ref int value);

        // bool privacyKeeperVideoOptionDescriptionResValue(int type, int item, uint32_t *value): width << 16 | height, 0 = as the source
        [DllImport(DLL, EntryPoint = "privacyKeeperVideoOptionDescriptionResValue", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool videoOptionDescriptionResValue(int type, int item, ref uint value);
        #endregion

        #region helpers
        // uint32_t privacyKeeperDirectoryFreeSpace(const uint16_t *dir): free bytes, at most 0xFFFFFFFF; 0 when unknown
        [DllImport(DLL, EntryPoint = "privacyKeeperDirectoryFreeSpace", CallingConvention = CallingConvention.StdCall)]
        public static extern uint directoryFreeSpace([MarshalAs(UnmanagedType.LPWStr)] string dir);

        // int privacyKeeperHighPrecisionByteSizeFormattedString(int64_t size, uint16_t *buf, int length): characters written
        [DllImport(DLL, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        protected static extern int privacyKeeperHighPrecisionByteSizeFormattedString(long size, [In, Out] char[] buf, int length);
        /// <summary>The size with two decimals in the largest unit that keeps it at 1 or more, e.g. "1.50 MB".</summary>
        public static string highPrecisionByteSizeFormattedString(long size)
        {
            char[] buf = new char[64];
            int n = privacyKeeperHighPrecisionByteSizeFormattedString(size, buf, buf.Length);
            return new string(buf, 0, Math.Min(Math.Max(n, 0), buf.Length));
        }

        // bool privacyKeeperCheckLicenseWibuKey(int type): whether a dongle of the type holds a licence
        [DllImport(DLL, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool privacyKeeperCheckLicenseWibuKey(int type);
        public bool checkLicenseWibuKey(int type)
        {
            return privacyKeeperCheckLicenseWibuKey(type);
        }

        // uint64_t privacyKeeperCheckCurrentTime(uint64_t expiringTime, int *result): the clock's current
        //   local time (TIME64); result is a TIME_EXPIRATION_ERROR
        [DllImport(DLL, CallingConvention = CallingConvention.StdCall)]
        protected static extern ulong privacyKeeperCheckCurrentTime(ulong expiringTime, ref int result);
        /// <summary>The current time, and in result whether the clip's expiring time has passed (TIME_EXPIRATION_ERROR).</summary>
        public Time checkCurrentTime(ClipTimeExpirationInfoEx info, out int result)
        {
            result = (int)TIME_EXPIRATION_ERROR.NO_ERROR;
            return new Time(privacyKeeperCheckCurrentTime((ulong)(info?.ExpiringTime ?? new Time()), ref result));
        }
        #endregion
    }
}
