using System;
using System.Collections.Generic;
using sdk;
using Rect = System.Windows.Rect;

namespace solnevo
{
    /// <summary>
    /// Camera states that Actuator draws as a status instead of the picture. They share
    /// CameraPane.Status with CameraPane.CoverUpStatus, so their values lie past that enum's.
    /// </summary>
    public static class CAMERASTATUS
    {
        public const int NOSIGNAL = 0x10;
        public const int UNHEALTHY = 0x11;
    }

    /// <summary>
    /// What a RenderInfo draws besides the picture: NORMAL draws nothing more.
    /// </summary>
    public static class RENDER_INFO_STATUS
    {
        public const int NORMAL = 0;
        public const int NOSIGNAL = 1;
        public const int UNHEALTHY = 2;
    }

    /// <summary>
    /// How a pane draws one frame: OSD draws the title, time, frame number and watermark.
    /// </summary>
    public struct RenderOption
    {
        public bool OSD;

        public static RenderOption Default => new RenderOption { OSD = true };
    }

    /// <summary>
    /// The developer overlay of one drawn frame.
    /// </summary>
    public struct RENDER_DEBUG_INFO
    {
        public PARAMWS_FRAMEINFO FrameInfo;
        public PARAMD_DECODERS_RESULT DecodeResult;
        public Rect ImageRect;
        public Rect ScaleRect;
        public Size PaneTextureSize;
        public bool QuitSync;
        public int SyncAmount;
        public int BufferFrameCount;
        public double FPS;
        public double IPS;
        public double BPS;

        public override string ToString()
        {
            return string.Format("{0}x{1} [{2}] pts {3} dts {4} threads {5}\nimage {6}\nscale {7}\ntexture {8}\nsync {9} ms{10}, buffered {11}\nfps {12:F1} ips {13:F1} kbps {14:F0}",
                FrameInfo._cxImage, FrameInfo._cyImage, FrameInfo._frameType, FrameInfo._tmTick, DecodeResult._dts, DecodeResult._threads,
                ImageRect, ScaleRect, PaneTextureSize, SyncAmount, QuitSync ? " (quit)" : "", BufferFrameCount, FPS, IPS, BPS / 1000.0);
        }
    }

    /// <summary>
    /// Everything CameraPane.render needs for one frame. Rects are in screen (back buffer)
    /// pixels except ScaleRect, the part of Picture to draw, in picture pixels; ImageRect is
    /// where that part goes. Masks, zones and detected masks are in image units: 0..1 of the
    /// picture's width and height.
    /// </summary>
    public class RenderInfo
    {
        public struct ROTATION
        {
            public const int _0 = 0;
        }

        /// <summary>
        /// Action: IMAGE draws the picture, STATUS draws Status instead.
        /// </summary>
        public struct ACTION
        {
            public const int IMAGE = 0;
            public const int STATUS = 1;
        }

        /// <summary>
        /// A mask of one object on this frame; Selected marks the object chosen for editing.
        /// </summary>
        public class MASK
        {
            public PrivacyObject Object;
            public RectF Rect;
            public bool Selected;
        }

        public RenderInfo()
        {
            reset(-1, -1, "", null, RENDER_INFO_STATUS.NORMAL, ACTION.IMAGE, Rect.Empty, Rect.Empty, Rect.Empty, ROTATION._0, null, RenderOption.Default, false);
        }

        public void reset(int paneIndex, int hostCamera, string title, Spot spot, int status, int action,
            Rect paneRect, Rect imageRect, Rect scaleRect, int rotation, Picture picture, RenderOption option, bool selected)
        {
            HostCamera = hostCamera;
            Title = title;
            Spot = spot;
            Status = status;
            Action = action;
            ImageRect = imageRect;
            ScaleRect = scaleRect;
            Picture = picture;
            Option = option;
        }

        /// <summary>
        /// The masks the objects of the frame's camera have on the frame (PrivacyContext's frame
        /// index of the frame's spot), and the camera's reversed flag: reversed masking covers
        /// everything but the masks.
        /// </summary>
        public void updatePrivacyMasks(FrameElement frame, PrivacyContext ctx, bool mosaic)
        {
            Masks.Clear();
            Mosaic = mosaic;
            Reversed = false;
            if (frame != null && ctx != null)
            {
                int ch = frame.HostCamera;
                int fidx = ctx.frameIndex(ch, frame.Spot);
                Reversed = ctx.reversed(ch);
                if (INDEX.valid(fidx))
                {
                    PrivacyObject selected = ctx.selectedObject(ch);
                    foreach (PrivacyObject obj in ctx.objects(ch) ?? new List<PrivacyObject>())
                    {
                        RectF mask = ctx.mask(obj, fidx);
                        if (mask?.isValid() == true)
                            Masks.Add(new MASK { Object = obj, Rect = mask, Selected = obj.equals(selected) });
                    }
                }
            }
        }

        public void updatePrivacyZones(FrameElement frame, Func<int, List<RectF>> fnLookUp)
        {
            Zones = (frame != null ? fnLookUp?.Invoke(frame.HostCamera) : null) ?? new List<RectF>();
        }

        public void updateDetectedMasks(Func<List<RectF>> fnLookUp)
        {
            DetectedMasks = fnLookUp?.Invoke() ?? new List<RectF>();
        }

        public int HostCamera { get; set; }
        public string Title { get; set; }
        public Spot Spot { get; set; }
        public int Status { get; set; }
        public int Action { get; set; }
        public Rect ImageRect { get; set; }
        public Rect ScaleRect { get; set; }
        public Picture Picture { get; set; }
        public RenderOption Option { get; set; }

        public List<MASK> Masks { get; } = new List<MASK>();
        public bool Mosaic { get; set; }
        public bool Reversed { get; set; }
        public List<RectF> Zones { get; set; } = new List<RectF>();
        public List<RectF> DetectedMasks { get; set; } = new List<RectF>();
        public OSDWaterMark Watermark { get; set; }
        public OSDWaterMark ServiceWatermark { get; set; }
        public string PerformanceProfile { get; set; }
        public RENDER_DEBUG_INFO? DebugInfo { get; set; }
    }
}
