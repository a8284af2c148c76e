using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using sdk;
using Rect = System.Windows.Rect;
using Size = System.Windows.Size;
using Point = System.Windows.Point;
using Color = sdk.Color;

namespace solnevo
{
    /// <summary>
    /// One pane of the ScreenPane: draws the camera's decoded frames with masks, privacy zones and
    /// OSD into its own texture and copies that onto the painter's back buffer at PaneRect; keeps
    /// the decode buffers the Actuator decodes into, the fisheye dewarp state and the performance
    /// counters; edits the selected object's mask with the mouse while the screen is paused; and
    /// handles the pane menus (aspect ratio, dewarp view/mount/filter/ePTZ, streams, capture, save
    /// last image).
    /// Pictures are I420 in the decode buffer: Y (w*h, stride w), then U and V ((w+1)/2 x (h+1)/2
    /// each). Masks, zones and detected masks are in image units (0..1 of the picture).
    /// </summary>
    public class CameraPane : DisposableBase
    {
        public enum CoverUpStatus
        {
            None = 0,
            Normal = 1,
            CoverUp = 2,
            Covert = 3,
            Status = 4,
        }

        public struct ASPECT_RATIO
        {
            public const int ORIGINAL = 0;
            public const int FIT_TO_PANE = 1;
        }

        private struct DECODE_BUFFER
        {
            public IntPtr Data;
            public int Length;
        }

        private readonly ScreenPane _screen;
        private readonly PainterD3D9 _painter;
        private readonly Actuator _actuator;
        private readonly int _index;

        private string _title = "";
        private int _status = (int)CoverUpStatus.Normal;
        private int _selected;
        private int _visible;
        private int _mouseOver;
        private int _mouseOperation = MOUSE_OPERATION.NONE;
        private int _hostCamera = -1;
        private int _aspectRatio = ASPECT_RATIO.ORIGINAL;
        private int _decodingThreadCount = 1;
        private int _forceImageRectUpdate;
        private uint _ptzFunctions;
        private uint _ptzStatus;

        private Rect _paneRect = Rect.Empty;
        private Rect _imageRect = Rect.Empty;
        private Rect _harborRect = Rect.Empty;
        private Rect _dewarpMenuRect = Rect.Empty;
        private Size _lastCalcSize = new Size(0, 0);

        private FrameElement _lastFrame;
        private DecodedResult _decodedResult;
        private DECODE_BUFFER[] _decodeBuffers = new DECODE_BUFFER[2];
        private readonly HashSet<int> _streams = new HashSet<int>();

        private int _tid = PainterD3D9.ID.INVALID;
        private sdk.Size _texSize = new sdk.Size();
        private readonly ReaderWriterLockSlim _textureLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
        private DewarpContext _dewarp = new DewarpContext();

        private long _perfReceivedCount;
        private long _perfReceivedBytes;
        private long _perfDrawnCount;
        private long _perfDrawnKeyCount;
        private double _fps, _ips, _bps;

        // mouse editing of the selected object's mask, in image units
        private Point _dragBegin;
        private RectF _dragMask;
        private RectF _editMask;

        private Func<PrivacyObject, IndexRange, bool> _fnRemoveMasks;
        private Func<PrivacyObject, IndexRange, PrivacyMask, bool> _fnAddMasks;
        private Func<PrivacyObject, bool> _fnUpdateTimeLine;
        private Func<bool> _fnBreakBackBufferUpdateWait;

        public CameraPane(ScreenPane screen, PainterD3D9 painter, Actuator actuator, int index)
        {
            _screen = screen;
            _painter = painter;
            _actuator = actuator;
            _index = index;
        }

        #region properties
        public int Index => _index;
        public int index() => _index;
        public string Title { get => _title; set => _title = value ?? ""; }
        public int Status { get => _status; set => _status = value; }
        public bool Selected { get => _selected.toBool(); set => _selected.set(value); }
        public bool Visible { get => _visible.toBool(); set => _visible.set(value); }
        public bool visible() => Visible;
        public bool MouseOver { get => _mouseOver.toBool(); set => _mouseOver.set(value); }
        public int MouseOperation { get => _mouseOperation; set => _mouseOperation = value; }
        public int HostCamera { get => _hostCamera; set { if (_hostCamera != value) _streams.Clear(); _hostCamera = value; } }
        public int AspectRatio { get => _aspectRatio; set => _aspectRatio = value; }
        public int DecodingThreadCount { get => _decodingThreadCount; set => _decodingThreadCount = Math.Max(1, value); }
        public bool ForceImageRectUpdate { get => _forceImageRectUpdate.toBool(); set => _forceImageRectUpdate.set(value); }
        public uint PTZFunctions { get => _ptzFunctions; set => _ptzFunctions = value; }
        public uint PTZStatus { get => _ptzStatus; set => _ptzStatus = value; }

        public Rect PaneRect { get => _paneRect; set => _paneRect = value; }
        public Rect paneRect() => _paneRect;
        public Rect ImageRect { get => _imageRect; set => _imageRect = value; }
        public Rect HarborRect { get => _harborRect; set => _harborRect = value; }
        public Rect DewarpMenuRect { get => _dewarpMenuRect; set => _dewarpMenuRect = value; }
        public Size LastCalcSize { get => _lastCalcSize; set => _lastCalcSize = value; }

        public FrameElement LastFrame { get => _lastFrame; set => _lastFrame = value; }
        public DecodedResult DecodedResult { get => _decodedResult; set => _decodedResult = value; }
        public DewarpContext Dewarp => _dewarp;
        public PainterD3D9 Painter => _painter;
        public ReaderWriterLockSlim TextureLock => _textureLock;

        public long PerfReceivedCount { get => _perfReceivedCount; set => _perfReceivedCount = value; }
        public long PerfReceivedBytes { get => _perfReceivedBytes; set => _perfReceivedBytes = value; }
        public double FPS => _fps;
        public double IPS => _ips;
        public double BPS => _bps;

        public Func<PrivacyObject, IndexRange, bool> FnRemoveMasks { get => _fnRemoveMasks; set => _fnRemoveMasks = value; }
        public Func<PrivacyObject, IndexRange, PrivacyMask, bool> FnAddMasks { get => _fnAddMasks; set => _fnAddMasks = value; }
        public Func<PrivacyObject, bool> FnUpdateTimeLine { get => _fnUpdateTimeLine; set => _fnUpdateTimeLine = value; }
        /// <summary>
        /// Ends render's wait for the previous frame to be staged (ScreenPane.invalidate).
        /// </summary>
        public Func<bool> FnBreakBackBufferUpdateWait { get => _fnBreakBackBufferUpdateWait; set => _fnBreakBackBufferUpdateWait = value; }
        #endregion

        #region layout
        /// <summary>
        /// ORIGINAL keeps the picture's w:h and centres it in the pane (1920x1080 in a 400x400 pane
        /// gives (0,87.5,400,225)); FIT_TO_PANE fills the pane.
        /// </summary>
        public static Rect calcImagePaneByRatio(double w, double h, Rect pane, int aspectRatio)
        {
            if (pane.empty() || w <= 0 || h <= 0) return Rect.Empty;
            if (aspectRatio == ASPECT_RATIO.FIT_TO_PANE) return pane;
            double scale = Math.Min(pane.Width / w, pane.Height / h);
            double iw = w * scale, ih = h * scale;
            return new Rect(pane.Left + (pane.Width - iw) / 2.0, pane.Top + (pane.Height - ih) / 2.0, iw, ih);
        }

        /// <summary>
        /// The strip along the top of the pane that holds the pane's item icons.
        /// </summary>
        public static Rect calcHarborRect(Rect pane)
        {
            Size item = Singleton<Preference>.get().Screen.HarborItemSize;
            return pane.empty() ? Rect.Empty : new Rect(pane.Left, pane.Top, pane.Width, Math.Min(item.Height, pane.Height));
        }

        /// <summary>
        /// The dewarp menu button at the right end of the harbor.
        /// </summary>
        public static Rect calcDewarpMenuRect(Rect pane)
        {
            Size item = Singleton<Preference>.get().Screen.DewarpMenuSize;
            if (pane.empty() || item.empty()) return Rect.Empty;
            double w = Math.Min(item.Width, pane.Width), h = Math.Min(item.Height, pane.Height);
            return new Rect(pane.Right - w, pane.Top, w, h);
        }

        /// <summary>
        /// A covert camera (covert != 0) is Covert; otherwise video loss is NOSIGNAL, a camera not
        /// connected is UNHEALTHY, an inactive one None and the rest Normal.
        /// </summary>
        public static int toCameraPaneStatus(int status, int covert)
        {
            if (covert != 0) return (int)CoverUpStatus.Covert;
            switch (status)
            {
                case NetCameraStatus.VIDEOLOSS: return CAMERASTATUS.NOSIGNAL;
                case NetCameraStatus.NOTCONNECTED: return CAMERASTATUS.UNHEALTHY;
                case NetCameraStatus.INACTIVE: return (int)CoverUpStatus.None;
            }
            return (int)CoverUpStatus.Normal;
        }

        /// <summary>
        /// Sizes ImageRect for a w x h picture when the size changed, when forced, or when it is
        /// still empty: by AspectRatio inside PaneRect, less the border, with even width and height.
        /// False when the pane is hidden or there is nothing to draw into.
        /// </summary>
        public bool updateImageRect(int w, int h, bool force)
        {
            if (!Visible || w <= 0 || h <= 0 || _paneRect.empty()) return false;
            if (force || _imageRect.empty() || _lastCalcSize.Width != w || _lastCalcSize.Height != h)
            {
                Rect rc = calcImagePaneByRatio(w, h, _paneRect, _aspectRatio);
                rc.Intersect(_paneRect);
                var pref = Singleton<Preference>.get().Screen;
                if (pref.DisplayPaneBorder && !rc.IsEmpty)
                {
                    float inflate = -2f * pref.PaneBorderThickness;
                    rc.Inflate(inflate, inflate);
                }
                _imageRect = rc.IsEmpty ? Rect.Empty : rc.lessOrEqualEven();
                _lastCalcSize = new Size(w, h);
                ForceImageRectUpdate = false;
            }
            return !_imageRect.empty();
        }

        public sdk.Size paneTextureSize() => _texSize;
        #endregion

        #region decoding
        /// <summary>
        /// The buffer the decoder writes fe's picture into: the shown one, or for a dummy frame the
        /// other one (Actuator swaps them before drawing what a dummy decode gave).
        /// </summary>
        public IntPtr prepareDecodeBuffer(FrameElement fe, bool dummy)
        {
            if (fe == null) return IntPtr.Zero;
            _streams.Add(fe.StreamId);
            int len = Decoder.pictureBufLen(fe.Width, fe.Height, 0);
            int i = dummy ? 1 : 0;
            if (len > 0 && _decodeBuffers[i].Length < len)
            {
                if (_decodeBuffers[i].Data != IntPtr.Zero) GCHandleManager.get().free_allocation(ref _decodeBuffers[i].Data);
                _decodeBuffers[i].Data = GCHandleManager.get().allocate_pinned(len);
                _decodeBuffers[i].Length = _decodeBuffers[i].Data != IntPtr.Zero ? len : 0;
            }
            return len > 0 ? _decodeBuffers[i].Data : IntPtr.Zero;
        }

        public void exchangeDecodeBuffer()
        {
            DECODE_BUFFER b = _decodeBuffers[0];
            _decodeBuffers[0] = _decodeBuffers[1];
            _decodeBuffers[1] = b;
        }

        public void setDecodingThreadCount(int count, bool locked) => _la.access(true, (int c) => { DecodingThreadCount = c; }, count, locked);

        /// <summary>
        /// The shown decode buffer as a w x h I420 picture.
        /// </summary>
        protected Picture decodedPicture(int w, int h)
        {
            IntPtr y = _decodeBuffers[0].Data;
            int cw = (w + 1) / 2, ch = (h + 1) / 2;
            if (y == IntPtr.Zero || w <= 0 || h <= 0 || _decodeBuffers[0].Length < w * h + 2 * cw * ch) return null;
            IntPtr u = y + w * h, v = u + cw * ch;
            return new Picture(new IntPtr[] { y, u, v, IntPtr.Zero }, new int[] { w, cw, cw, 0 });
        }

        /// <summary>
        /// The decoded picture for drawing (also kept in dr): the painter scales it, so rc becomes
        /// the part of the picture to draw, all of it.
        /// </summary>
        public bool scale(out Picture picture, DecodedResult dr, ref Rect rc, int rotation, Elapse elapse)
        {
            using (elapse?.scoped(Elapse.SCALE))
            {
                int w = (int)_lastCalcSize.Width, h = (int)_lastCalcSize.Height;
                picture = dr != null ? decodedPicture(w, h) : null;
                if (picture == null) return false;
                dr.Picture = picture;
                dr.Width = w;
                dr.Height = h;
                rc = new Rect(0, 0, w, h);
                return true;
            }
        }

        /// <summary>
        /// A w x h picture (a dewarped one) for drawing: rcInput becomes all of it. Colour space
        /// and range need no work here: the painter converts from the picture as it is.
        /// </summary>
        public bool scale(out Picture picture, Picture source, int w, int h, ref Rect rcInput, int rotation, int colorSpace, int colorRange, Elapse elapse)
        {
            using (elapse?.scoped(Elapse.SCALE))
            {
                picture = source;
                if (source == null || w <= 0 || h <= 0) return false;
                rcInput = new Rect(0, 0, w, h);
                return true;
            }
        }

        /// <summary>
        /// Dewarps the decoded picture of frame f into rc's size (even) and places the result at
        /// rc (Dewarp.ImageRect).
        /// </summary>
        public bool dewarp(out Picture job, FrameElement f, DecodedResult dr, ref Rect rc, bool update, Elapse elapse)
        {
            job = null;
            using (elapse?.scoped(Elapse.DEWARP))
            {
                Picture input = dr != null && f != null ? decodedPicture(f.Width, f.Height) : null;
                int dw = ((int)rc.Width) & ~1, dh = ((int)rc.Height) & ~1;
                if (input == null || dw <= 0 || dh <= 0) return false;
                if (!_dewarp.update(f, input, dw, dh) || !_dewarp.render(update)) return false;
                rc = new Rect(rc.Left, rc.Top, dw, dh);
                _dewarp.updatePaneRect(rc.toSDKRectF());
                job = _dewarp.OutPic;
                return true;
            }
        }
        #endregion

        #region rendering
        /// <summary>
        /// Draws a frame: waits while the back buffer is not staged (a staging is under way or
        /// failed; FnBreakBackBufferUpdateWait ends the wait), draws into the pane texture and
        /// copies it onto the back buffer. A hidden pane has nothing to draw: true, so the
        /// Actuator goes on to the next frame.
        /// </summary>
        public bool render(RenderInfo ri, Elapse elapse)
        {
            if (!Visible) return true;
            using (elapse?.scoped(Elapse.RENDER))
            {
                while (_painter != null && !_painter.BackBufferStaged && !(_fnBreakBackBufferUpdateWait?.Invoke() ?? false))
                {
                    Thread.Sleep(1);
                }
                if (_painter == null || !_painter.BackBufferStaged) return false;
                bool ret = draw(ri);
                if (ret)
                {
                    ++_perfDrawnCount;
                    if (ri.DebugInfo?.FrameInfo._frameType == FRAME_TYPE.I) ++_perfDrawnKeyCount;
                    _lastRender = ri;
                }
                return ret;
            }
        }

        private RenderInfo _lastRender;

        /// <summary>
        /// Draws the last frame again (the picture is still in the decode buffer) with the masks as
        /// they are now; expandRect sizes ImageRect for the present PaneRect first. A pane that
        /// drew nothing yet is cleared.
        /// </summary>
        public bool renderLastImage(bool expandRect = false)
        {
            using (_textureLock.guard(true))
            {
                FrameElement f = _lastFrame;
                if (!Visible) return false;
                if (f == null || _decodedResult == null) return clear();
                if (!updateImageRect(f.Width, f.Height, expandRect)) return false;
                RenderInfo ri = new RenderInfo();
                if (!prepare(ri, f)) return false;
                return draw(ri);
            }
        }

        /// <summary>
        /// Draws the pane's status instead of a picture (the no-signal image and the title).
        /// </summary>
        public bool renderStatus()
        {
            using (_textureLock.guard(true))
            {
                RenderInfo ri = new RenderInfo();
                int status = _status == CAMERASTATUS.UNHEALTHY ? RENDER_INFO_STATUS.UNHEALTHY : RENDER_INFO_STATUS.NOSIGNAL;
                ri.reset(_index, _hostCamera, _title, null, status, RenderInfo.ACTION.STATUS, _paneRect, Rect.Empty, Rect.Empty, RenderInfo.ROTATION._0, null, RenderOption.Default, Selected);
                return draw(ri);
            }
        }

        /// <summary>
        /// Fills the pane with the background colour.
        /// </summary>
        public bool clear()
        {
            using (_textureLock.guard(true))
            {
                if (!Visible || !prepareTexture()) return false;
                bool ret = _painter.clearTexture(_tid, Singleton<Preference>.get().Screen.PaneBackgroundColor);
                return ret && present();
            }
        }

        /// <summary>
        /// What Actuator.scale does for a frame being drawn, for the last frame: dewarp or take the
        /// decoded picture, then the masks, zones and watermarks of now.
        /// </summary>
        protected bool prepare(RenderInfo ri, FrameElement f)
        {
            Rect rc = _imageRect;
            string title = string.IsNullOrEmpty(f.Title) ? _title : f.Title;
            using (_dewarp.Lock.guard(true))
            {
                if (_dewarp.Has && _dewarp.On)
                {
                    if (!dewarp(out Picture job, f, _decodedResult, ref rc, true, null)) return false;
                    Rect rcInput = _dewarp.ImageRect.toRect();
                    if (!scale(out Picture pic, job, (int)rc.Width, (int)rc.Height, ref rcInput, RenderInfo.ROTATION._0, _decodedResult.ColorSpace, _decodedResult.ColorRange, null)) return false;
                    ri.reset(_index, f.HostCamera, title, f.Spot, RENDER_INFO_STATUS.NORMAL, RenderInfo.ACTION.IMAGE, _paneRect, _dewarp.ImageRect.toRect(), rcInput, RenderInfo.ROTATION._0, pic, RenderOption.Default, Selected);
                }
                else
                {
                    if (!scale(out Picture pic, _decodedResult, ref rc, RenderInfo.ROTATION._0, null)) return false;
                    ri.reset(_index, f.HostCamera, title, f.Spot, RENDER_INFO_STATUS.NORMAL, RenderInfo.ACTION.IMAGE, _paneRect, _imageRect, rc, RenderInfo.ROTATION._0, pic, RenderOption.Default, Selected);
                }
            }
            ri.updatePrivacyMasks(f, Singleton<PrivacyContext>.get(), _screen?.DisplayMosaic ?? false);
            ri.updatePrivacyZones(f, _screen?.FnPrivacyZoneLookUp);
            var pref = Singleton<Preference>.get().Screen;
            if (pref.DisplayWatermark)
            {
                ri.Watermark = _screen?.FnOSDWatermarkLookUp?.Invoke();
                ri.ServiceWatermark = _screen?.FnServiceOSDWatermarkLookUp?.Invoke();
            }
            if (pref.DeveloperMode) ri.PerformanceProfile = _lastRender?.PerformanceProfile;
            return true;
        }

        protected bool prepareTexture()
        {
            if (_painter == null || _paneRect.empty()) return false;
            var size = new sdk.Size((int)_paneRect.Width, (int)_paneRect.Height);
            if (!PainterD3D9.ID.valid(_tid))
            {
                _tid = _painter.createTexture(size);
                if (PainterD3D9.ID.valid(_tid)) _texSize = size;
            }
            else if (_texSize != size && _painter.resetTexture(_tid, size))
            {
                _texSize = size;
            }
            return PainterD3D9.ID.valid(_tid) && _texSize == size;
        }

        /// <summary>
        /// Copies the pane texture onto the back buffer at PaneRect and marks the back buffer for
        /// staging; the painter's texture lock keeps a staging (ScreenPane.invalidate) out
        /// meanwhile.
        /// </summary>
        protected bool present()
        {
            var src = new RectF(0f, 0f, (float)_texSize.Width, (float)_texSize.Height);
            using (_painter.TextureLock.guard(true))
            {
                bool ret = _painter.drawTexture(_tid, _painter.BackgroundTextureId, src, _paneRect.toSDKRectF(), true, false);
                if (ret)
                {
                    _painter.LastDrawnTextureId = _tid;
                    _painter.BackBufferUpdated = true;
                }
                return ret;
            }
        }

        /// <summary>
        /// Draws ri into the pane texture (background, picture, masks, zones, OSD, border) and
        /// presents it.
        /// </summary>
        protected bool draw(RenderInfo ri)
        {
            if (ri == null || !Visible || !prepareTexture()) return false;
            var pref = Singleton<Preference>.get().Screen;
            bool ret = _painter.clearTexture(_tid, pref.PaneBackgroundColor);
            Rect pane = new Rect(0, 0, _texSize.Width, _texSize.Height);
            if (ri.Action == RenderInfo.ACTION.STATUS || ri.Picture == null)
            {
                drawStatus(ri);
            }
            else
            {
                Rect image = ri.ImageRect;
                image.Offset(-_paneRect.Left, -_paneRect.Top);
                RectF roi = image.toSDKRectF();
                int format = (_dewarp.Has && _dewarp.On && _dewarp.Format == G2FishEyeDefs.FourCC.ARGB) ? PainterD3D9.FORMAT.ARGB : PainterD3D9.FORMAT.YV12;
                ret = ret && _painter.drawImage(_tid, ri.Picture, ri.ScaleRect.toSDKRectF(), roi, format);
                // masks are in units of the original picture, which a dewarped view does not show
                if (ret && !(_dewarp.Has && _dewarp.On)) drawMasks(ri, roi, format, pref);
            }
            if (ri.Option.OSD && pref.DisplayPaneOSD) drawOSD(ri, pane, pref);
            if (pref.DisplayPaneBorder)
            {
                Color border = Selected && pref.DisplaySelectedPaneBorder ? pref.SelectedBorderColor : pref.BorderColor;
                _painter.drawRect(_tid, pane.toSDKRectF(), border, pref.PaneBorderThickness);
            }
            return ret && present();
        }

        protected void drawMasks(RenderInfo ri, RectF roi, int format, Preference.ScreenCategory pref)
        {
            var full = new RectF(0f, 0f, 1f, 1f);
            // rf in image units, drawn in texture pixels clipped to the image
            Action<RectF, Color> cover = (rf, color) =>
            {
                if (ri.Mosaic) _painter.mosaicRect(_tid, roi, toPixels(roi, rf));
                else _painter.fillRect(_tid, roi, toPixels(roi, rf), color);
            };
            PrivacyObject editing = _editMask != null ? Singleton<PrivacyContext>.get().selectedObject(_hostCamera) : null;
            var masks = ri.Masks.Where(m => !(editing != null && m.Object.equals(editing))).ToList();
            if (editing != null) masks.Add(new RenderInfo.MASK { Object = editing, Rect = _editMask, Selected = true });

            if (ri.Reversed)
            {
                // everything is covered, then the masks show the picture again
                cover(full, Colors.Black);
                Rect src = ri.ScaleRect;
                foreach (var m in masks)
                {
                    var part = new RectF((float)(src.Left + m.Rect.Left * src.Width), (float)(src.Top + m.Rect.Top * src.Height),
                                         (float)(src.Left + m.Rect.Right * src.Width), (float)(src.Top + m.Rect.Bottom * src.Height));
                    _painter.drawImage(_tid, ri.Picture, part, toPixels(roi, m.Rect), format);
                }
            }
            else
            {
                foreach (var m in masks) cover(m.Rect, m.Object?.Color ?? pref.PrivacyZoneColor);
            }
            foreach (RectF z in ri.Zones.Concat(ri.DetectedMasks)) cover(z, pref.PrivacyZoneColor);
            if (pref.UseSelection)
            {
                foreach (var m in masks.Where(m => m.Selected))
                    _painter.drawRect(_tid, toPixels(roi, m.Rect), pref.PrivacyMaskSelectionColor, 2f);
            }
        }

        protected static RectF toPixels(RectF roi, RectF unit)
        {
            return new RectF(roi.Left + unit.Left * roi.Width, roi.Top + unit.Top * roi.Height,
                             roi.Left + unit.Right * roi.Width, roi.Top + unit.Bottom * roi.Height);
        }

        protected void drawStatus(RenderInfo ri)
        {
            var res = _screen?.Resources;
            if (res != null && res.TryGetValue(RES_IMAGE.NO_SIGNAL, out int tex) && PainterD3D9.ID.valid(tex))
            {
                sdk.Size size = _painter.textureSize(tex);
                if (size != null && size.valid())
                {
                    Rect dst = calcImagePaneByRatio(size.Width, size.Height, new Rect(0, 0, _texSize.Width, _texSize.Height), ASPECT_RATIO.ORIGINAL);
                    _painter.drawTexture(tex, _tid, new RectF(0f, 0f, (float)size.Width, (float)size.Height), dst.toSDKRectF(), false, true);
                }
            }
            string text = ri.Status == RENDER_INFO_STATUS.UNHEALTHY ? "UNHEALTHY" : ri.Status == RENDER_INFO_STATUS.NOSIGNAL ? "NO SIGNAL" : "";
            if (text.Length > 0)
                drawText(text, RES_FONT.STATUS, OSD_POSITION.CENTER, Singleton<Preference>.get().Screen.StatusTextColor, null, new Rect(0, 0, _texSize.Width, _texSize.Height));
        }

        protected void drawOSD(RenderInfo ri, Rect pane, Preference.ScreenCategory pref)
        {
            var title = new Rect(pane.Left + pref.TitleHorizontalMargin, pane.Top + pref.TitleVerticalMargin,
                                 Math.Max(0, pane.Width - 2 * pref.TitleHorizontalMargin), Math.Max(0, pane.Height - 2 * pref.TitleVerticalMargin));
            var osd = new Rect(pane.Left + pref.OSDHorizontalMargin, pane.Top + pref.OSDVerticalMargin,
                               Math.Max(0, pane.Width - 2 * pref.OSDHorizontalMargin), Math.Max(0, pane.Height - 2 * pref.OSDVerticalMargin));
            drawText(ri.Title, RES_FONT.TITLE, OSD_POSITION.LEFT_TOP, pref.TitleColor, pref.ShadowColor, title);
            if (ri.Spot?.Valid == true)
            {
                var time = new Rect(osd.Left, osd.Top, osd.Width, Math.Max(0, osd.Height - pref.TimeVerticalMargin));
                drawText(((DateTime)ri.Spot.Time).ToString("yyyy-MM-dd HH:mm:ss"), RES_FONT.TIME, OSD_POSITION.LEFT_BOTTOM, pref.TimeColor, pref.ShadowColor, time);
                var ctx = Singleton<PrivacyContext>.get();
                int fidx = ctx.frameIndex(ri.HostCamera, ri.Spot);
                if (INDEX.valid(fidx))
                    drawText(string.Format("{0}", fidx - ctx.baseIndex(ri.HostCamera)), RES_FONT.FRAME_NUM, OSD_POSITION.RIGHT_TOP, pref.FrameNumberColor, pref.FrameNumberShadowColor, osd);
            }
            var wm = new Rect(pane.Left + pref.OSDWatermarkHorizontalMargin, pane.Top + pref.OSDWatermarkVerticalMargin,
                              Math.Max(0, pane.Width - 2 * pref.OSDWatermarkHorizontalMargin), Math.Max(0, pane.Height - 2 * pref.OSDWatermarkVerticalMargin));
            foreach (OSDWaterMark w in new[] { ri.Watermark, ri.ServiceWatermark })
            {
                if (w?.Valid == true) drawText(w.Text, RES_FONT.WATERMARK, (OSD_POSITION)(OSD_WATER_MARK.POS)w.Position, w.Color, w.Outline, wm);
            }
            if (pref.DeveloperMode)
            {
                var dev = new Rect(pane.Left + pref.DebugHorizontalMargin, pane.Top + pref.DebugVerticalMargin,
                                   Math.Max(0, pane.Width - 2 * pref.DebugHorizontalMargin), Math.Max(0, pane.Height - 2 * pref.DebugVerticalMargin));
                string text = string.Join("\n", new[] { ri.PerformanceProfile, ri.DebugInfo?.ToString() }.Where(s => !string.IsNullOrEmpty(s)));
                if (text.Length > 0) drawText(text, RES_FONT.PROFILE, OSD_POSITION.LEFT, pref.DeveloperInfoColor, null, dev, false);
            }
        }

        /// <summary>
        /// Draws text at an anchor of the container, with a one-pixel outline when outline is given.
        /// </summary>
        protected bool drawText(string text, int fontId, OSD_POSITION pos, Color color, Color outline, Rect container, bool singleLine = true)
        {
            var fonts = _screen?.FontResources;
            if (string.IsNullOrEmpty(text) || fonts == null || !fonts.TryGetValue(fontId, out PainterD3D9.FONT font) || container.empty()) return false;
            sdk.Rect box = new sdk.Rect(0, 0, (int)container.Width, (int)container.Height);
            if (!_painter.calcText(_tid, text, new sdk.Point(0, 0), box, ref font, singleLine)) return false;
            sdk.Rect at = new sdk.Rect(0, 0, box.Width, box.Height).position(container.toSDKRect(), pos);
            if (at == null) return false;
            if (outline != null && outline.A > 0)
            {
                foreach (var d in new[] { (-1, 0), (1, 0), (0, -1), (0, 1) })
                    _painter.drawText(_tid, text, new sdk.Rect(at.Left + d.Item1, at.Top + d.Item2, at.Right + d.Item1, at.Bottom + d.Item2), ref font, outline);
            }
            return _painter.drawText(_tid, text, at, ref font, color);
        }

        public bool resetTexture()
        {
            bool ret = true;
            using (_textureLock.guard(true))
            {
                if (PainterD3D9.ID.valid(_tid)) ret = _painter?.destroyTexture(_tid) ?? false;
                _tid = PainterD3D9.ID.INVALID;
                _texSize = new sdk.Size();
            }
            return ret;
        }

        /// <summary>
        /// Saves the pane as shown (picture, masks and OSD) to a BMP; without a path into
        /// CapturePath.
        /// </summary>
        public bool savePane(string path)
        {
            using (_textureLock.guard(true))
            {
                path = string.IsNullOrEmpty(path) ? capturePath("PANE") : path;
                return PainterD3D9.ID.valid(_tid) && _painter.saveTexture(_tid, path);
            }
        }

        /// <summary>
        /// Saves the last drawn picture at its own size, with its masks and privacy zones and
        /// without the OSD, to a BMP; without a path into CapturePath.
        /// </summary>
        public bool saveLastRenderedImage(string path)
        {
            using (_textureLock.guard(true))
            {
                RenderInfo last = _lastRender;
                if (last?.Picture == null || last.ScaleRect.empty() || _painter == null) return false;
                path = string.IsNullOrEmpty(path) ? capturePath("IMAGE") : path;
                var size = new sdk.Size((int)last.ScaleRect.Width, (int)last.ScaleRect.Height);
                int tid = _painter.createTexture(size);
                if (!PainterD3D9.ID.valid(tid)) return false;
                int paneTid = _tid;
                sdk.Size paneSize = _texSize;
                try
                {
                    _tid = tid;
                    _texSize = size;
                    RectF roi = new RectF(0f, 0f, (float)size.Width, (float)size.Height);
                    int format = (_dewarp.Has && _dewarp.On && _dewarp.Format == G2FishEyeDefs.FourCC.ARGB) ? PainterD3D9.FORMAT.ARGB : PainterD3D9.FORMAT.YV12;
                    bool ret = _painter.drawImage(tid, last.Picture, last.ScaleRect.toSDKRectF(), roi, format);
                    if (ret && !(_dewarp.Has && _dewarp.On)) drawMasks(last, roi, format, Singleton<Preference>.get().Screen);
                    return ret && _painter.saveTexture(tid, path);
                }
                finally
                {
                    _tid = paneTid;
                    _texSize = paneSize;
                    _painter.destroyTexture(tid);
                }
            }
        }

        protected string capturePath(string kind)
        {
            return Singleton<Preference>.get().Screen.CapturePath + string.Format("{0}_CH{1:D2}_{2}_{3}.bmp", kind, _hostCamera + 1, DateTime.Now.ToString("yyyy-MM-dd HH.mm.ss"), DateTime.Now.Ticks);
        }
        #endregion

        #region performance
        /// <summary>
        /// Frames and key frames drawn, and bits received, per second over the last interval (ms);
        /// the counters start again.
        /// </summary>
        public void calcPerformanceProfiles(double intervalMs, bool locked) => _la.access(true, (double ms) =>
        {
            if (ms > 0)
            {
                _fps = _perfDrawnCount * 1000.0 / ms;
                _ips = _perfDrawnKeyCount * 1000.0 / ms;
                _bps = _perfReceivedBytes * 8.0 * 1000.0 / ms;
            }
            _perfDrawnCount = _perfDrawnKeyCount = _perfReceivedCount = _perfReceivedBytes = 0;
        }, intervalMs, locked);

        public void resetPerformanceProfiles(bool locked) => _la.access(true, () =>
        {
            _fps = _ips = _bps = 0;
            _perfDrawnCount = _perfDrawnKeyCount = _perfReceivedCount = _perfReceivedBytes = 0;
        }, locked);
        #endregion

        #region mouse
        /// <summary>
        /// The selected object of the pane's camera and the frame index of the last frame, when the
        /// mask can be edited: the screen is paused, the picture is not dewarped and mouse actions
        /// are on.
        /// </summary>
        protected bool editable(out PrivacyObject obj, out int fidx)
        {
            obj = null;
            fidx = INDEX.INVALID;
            FrameElement f = _lastFrame;
            if (f == null || _screen?.Paused != true || (_dewarp.Has && _dewarp.On) || _imageRect.empty()
                || !Singleton<Preference>.get().Screen.DoMouseActionHandling)
                return false;
            var ctx = Singleton<PrivacyContext>.get();
            obj = ctx.selectedObject(_hostCamera);
            fidx = ctx.frameIndex(_hostCamera, f.Spot);
            return obj != null && INDEX.valid(fidx);
        }

        protected Point toImageUnits(Point pt)
        {
            return new Point(((pt.X - _imageRect.Left) / _imageRect.Width).clamp(0.0, 1.0), ((pt.Y - _imageRect.Top) / _imageRect.Height).clamp(0.0, 1.0));
        }

        /// <summary>
        /// The mask that a drag with operation op from begin to now makes of mask (image units);
        /// a new mask spans begin to now.
        /// </summary>
        protected static RectF dragMask(int op, RectF mask, Point begin, Point now)
        {
            double dx = now.X - begin.X, dy = now.Y - begin.Y;
            double l = mask?.Left ?? 0, t = mask?.Top ?? 0, r = mask?.Right ?? 0, b = mask?.Bottom ?? 0;
            switch (op)
            {
                case MOUSE_OPERATION.DRAW_NEW: l = begin.X; t = begin.Y; r = now.X; b = now.Y; break;
                case MOUSE_OPERATION.MOVE:
                    dx = dx.clamp(-l, 1.0 - r); dy = dy.clamp(-t, 1.0 - b);
                    l += dx; r += dx; t += dy; b += dy; break;
                case MOUSE_OPERATION.RESIZE_LT: l += dx; t += dy; break;
                case MOUSE_OPERATION.RESIZE_RT: r += dx; t += dy; break;
                case MOUSE_OPERATION.RESIZE_RB: r += dx; b += dy; break;
                case MOUSE_OPERATION.RESIZE_LB: l += dx; b += dy; break;
                case MOUSE_OPERATION.RESIZE_HZ_W: l += dx; break;
                case MOUSE_OPERATION.RESIZE_HZ_E: r += dx; break;
                case MOUSE_OPERATION.RESIZE_VT_N: t += dy; break;
                case MOUSE_OPERATION.RESIZE_VT_S: b += dy; break;
                default: return mask;
            }
            var rf = new RectF();
            rf.set((float)l.clamp(0.0, 1.0), (float)t.clamp(0.0, 1.0), (float)r.clamp(0.0, 1.0), (float)b.clamp(0.0, 1.0));
            return rf;
        }

        public void onWindowLeftMouseDown(object sender, MouseButtonEventArgs e)
        {
            Point pt = e.GetPosition(_screen?.Owner);
            if (_dewarp.Has && !_dewarpMenuRect.empty() && _dewarpMenuRect.Contains(pt) && Singleton<Preference>.get().Screen.UseDewarpMenu)
            {
                ContextMenu menu = _screen.DewarpMenu;
                if (menu != null) { menu.PlacementTarget = _screen.Owner; menu.IsOpen = true; }
                return;
            }
            if (_dewarp.Has && _dewarp.On)
            {
                using (_dewarp.Lock.guard(true))
                {
                    int sub = _dewarp.subPaneByPoint(pt.toSDKPointF());
                    if (INDEX.valid(sub)) _dewarp.SubPane = sub;
                }
                _dragBegin = pt;
                return;
            }
            if (editable(out PrivacyObject obj, out int fidx))
            {
                RectF mask = Singleton<PrivacyContext>.get().mask(obj, fidx);
                bool has = mask?.isValid() == true;
                int op = has ? MOUSE_OPERATION.select(pt, mask.toRect(), _imageRect) : MOUSE_OPERATION.NONE;
                MouseOperation = op == MOUSE_OPERATION.NONE ? MOUSE_OPERATION.DRAW_NEW : op;
                _dragBegin = toImageUnits(pt);
                _dragMask = has ? mask : null;
                _editMask = null;
            }
        }

        public void onWindowMouseMove(object sender, MouseEventArgs e)
        {
            Point pt = e.GetPosition(_screen?.Owner);
            if (e.LeftButton.pressed())
            {
                if (_dewarp.Has && _dewarp.On && _dewarp.ePTZEnabled)
                {
                    double dx = pt.X - _dragBegin.X, dy = pt.Y - _dragBegin.Y;
                    _dragBegin = pt;
                    if (_dewarp.updateRelative(_dewarp.SubPane, -dx * DewarpContext.STEP_ePTZ, dy * DewarpContext.STEP_ePTZ, 0, true))
                        renderLastImage();
                }
                else if (MOUSE_OPERATION.valid(MouseOperation) && MouseOperation != MOUSE_OPERATION.NONE)
                {
                    _editMask = dragMask(MouseOperation, _dragMask, _dragBegin, toImageUnits(pt));
                    renderLastImage();
                }
            }
            else if (editable(out PrivacyObject obj, out int fidx))
            {
                RectF mask = Singleton<PrivacyContext>.get().mask(obj, fidx);
                int op = mask?.isValid() == true ? MOUSE_OPERATION.select(pt, mask.toRect(), _imageRect) : MOUSE_OPERATION.NONE;
                Mouse.OverrideCursor = _imageRect.Contains(pt) ? (CursorSelector.get(op) ?? Cursors.Cross) : null;
            }
        }

        /// <summary>
        /// Ends a mask drag: the mask is stored for the last frame through FnAddMasks, and the time
        /// line of the object is updated.
        /// </summary>
        public void onWindowLeftMouseUp(object sender, MouseButtonEventArgs e)
        {
            RectF mask = _editMask;
            int op = MouseOperation;
            MouseOperation = MOUSE_OPERATION.NONE;
            _editMask = _dragMask = null;
            if (mask != null && op != MOUSE_OPERATION.NONE && editable(out PrivacyObject obj, out int fidx))
            {
                if (mask.Width * _imageRect.Width >= 2.0 && mask.Height * _imageRect.Height >= 2.0)
                {
                    var pm = new PrivacyMask(mask, _lastFrame.Spot, Singleton<PrivacyContext>.get().reversed(_hostCamera));
                    if (_fnAddMasks?.Invoke(obj, new IndexRange(fidx), pm) == true)
                        _fnUpdateTimeLine?.Invoke(obj);
                }
            }
            if (op != MOUSE_OPERATION.NONE) renderLastImage();
        }

        public void onWindowRightMouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        public void onWindowRightMouseUp(object sender, MouseButtonEventArgs e)
        {
        }

        public void onWindowMouseEnter(object sender, MouseEventArgs e)
        {
        }

        public void onWindowMouseLeave(object sender, MouseEventArgs e)
        {
            if (e.released()) Mouse.OverrideCursor = null;
        }
        #endregion

        #region menus
        private const string MENU_CAPTURE = "MENU_CAPTURE";
        private const string MENU_SAVE_LAST_IMAGE = "MENU_SAVE_LAST_IMAGE";
        private const string MENU_STREAM_PREFIX = "MENU_STREAM_";

        protected static MenuItem findItem(ItemCollection items, string name)
        {
            foreach (var item in items.OfType<MenuItem>())
            {
                if (item.Name == name) return item;
                var sub = findItem(item.Items, name);
                if (sub != null) return sub;
            }
            return null;
        }

        protected static void check(ItemCollection items, string name, bool value)
        {
            MenuItem mi = findItem(items, name);
            if (mi != null) mi.IsChecked = value;
        }

        /// <summary>
        /// Sets the items' checks and enabling to this pane, lists the streams seen for the camera
        /// and adds the capture and save-last-image items.
        /// </summary>
        public void onMenuPopup(object sender, RoutedEventArgs e)
        {
            if (!(sender is ContextMenu cm)) return;
            check(cm.Items, "MENU_AR_ORIGINAL", _aspectRatio == ASPECT_RATIO.ORIGINAL);
            check(cm.Items, "MENU_AR_FIT_TO_PANE", _aspectRatio == ASPECT_RATIO.FIT_TO_PANE);
            MenuItem dw = findItem(cm.Items, "MENU_DEWARP");
            if (dw != null) dw.IsEnabled = _dewarp.Has;
            check(cm.Items, "MENU_DW_VIEW_ePTZ", _dewarp.On && _dewarp.View == sdk.G2FishEyeDefs.VIEW.ePTZ);
            check(cm.Items, "MENU_DW_VIEW_QUAD", _dewarp.On && _dewarp.View == sdk.G2FishEyeDefs.VIEW.QUAD);
            check(cm.Items, "MENU_DW_VIEW_PERI", _dewarp.On && _dewarp.View == sdk.G2FishEyeDefs.VIEW.PANORAMIC);
            check(cm.Items, "MENU_DW_MOUNT_CEILING", _dewarp.Mount == sdk.G2FishEyeDefs.MOUNT.CEILING);
            check(cm.Items, "MENU_DW_MOUNT_WALL", _dewarp.Mount == sdk.G2FishEyeDefs.MOUNT.WALL);
            check(cm.Items, "MENU_DW_MOUNT_DESKTOP", _dewarp.Mount == sdk.G2FishEyeDefs.MOUNT.DESKTOP);
            check(cm.Items, "MENU_DW_ORIGINAL_IMAGE", !_dewarp.On);
            MenuItem ptz = findItem(cm.Items, "MENU_PTZ");
            if (ptz != null) ptz.IsEnabled = _ptzStatus >= 1 && _ptzStatus != uint.MaxValue && _ptzFunctions != 0;

            MenuItem streams = findItem(cm.Items, "MENU_STREAM");
            if (streams != null)
            {
                streams.Items.Clear();
                ChannelStream selected = _actuator?.FrameBuffer?.ChannelStreams?.stream(_hostCamera);
                foreach (int s in _streams.OrderBy(s => s))
                {
                    var mi = new MenuItem { Header = string.Format("Stream {0}", s + 1), Name = MENU_STREAM_PREFIX + s, IsChecked = selected?.Contains(s) == true };
                    mi.Click += onMenuItemClickOnSelected;
                    streams.Items.Add(mi);
                }
                streams.IsEnabled = _streams.Count > 0;
            }
            if (findItem(cm.Items, MENU_CAPTURE) == null)
            {
                foreach (var (name, header) in new[] { (MENU_CAPTURE, "Capture"), (MENU_SAVE_LAST_IMAGE, "Save Last Image") })
                {
                    var mi = new MenuItem { Header = header, Name = name };
                    mi.Click += onMenuItemClickOnSelected;
                    cm.Items.Add(mi);
                }
            }
        }

        /// <summary>
        /// Items added here go, like the others, to the pane selected when they are clicked.
        /// </summary>
        private void onMenuItemClickOnSelected(object sender, RoutedEventArgs e)
        {
            (_screen?.SelectedPane ?? this).onMenuItemClick(sender, e);
        }

        public void onMenuItemClick(object sender, RoutedEventArgs e)
        {
            // a click bubbles through the parent items, which have the same handler
            if (!(sender is MenuItem mi) || !ReferenceEquals(sender, e.OriginalSource)) return;
            string name = mi.Name;
            bool redraw = false;
            switch (name)
            {
                case "MENU_AR_ORIGINAL": AspectRatio = ASPECT_RATIO.ORIGINAL; redraw = true; break;
                case "MENU_AR_FIT_TO_PANE": AspectRatio = ASPECT_RATIO.FIT_TO_PANE; redraw = true; break;
                case MENU_CAPTURE: savePane(null); break;
                case MENU_SAVE_LAST_IMAGE: saveLastRenderedImage(null); break;
                default:
                    if (name.StartsWith(MENU_STREAM_PREFIX) && int.TryParse(name.Substring(MENU_STREAM_PREFIX.Length), out int stream))
                    {
                        selectStream(stream);
                    }
                    else
                    {
                        using (_dewarp.Lock.guard(true)) redraw = _dewarp.applyMenuItem(name, _lastFrame);
                    }
                    break;
            }
            if (redraw)
            {
                using (Lock.guard(true))
                {
                    ForceImageRectUpdate = true;
                    renderLastImage(true);
                }
            }
        }

        /// <summary>
        /// The pane shows only stream s of its camera from now on; frames of the other streams
        /// still queued are dropped.
        /// </summary>
        protected void selectStream(int s)
        {
            var buffer = _actuator?.FrameBuffer;
            if (buffer == null || !CAMERA.valid(_hostCamera)) return;
            buffer.setChannelStream(new ChannelStream(_hostCamera, s), true);
            _actuator.discard(new ChannelStreamSet(new ChannelStream(_hostCamera, s)));
        }

        public void onDewarpMenuPopup(object sender, RoutedEventArgs e)
        {
            if (!(sender is ContextMenu cm)) return;
            check(cm.Items, "MENU_DWSI_VIEW_SINGLE", _dewarp.View == sdk.G2FishEyeDefs.VIEW.ePTZ);
            check(cm.Items, "MENU_DWSI_VIEW_QUAD", _dewarp.View == sdk.G2FishEyeDefs.VIEW.QUAD);
            check(cm.Items, "MENU_DWSI_VIEW_PANORAMIC", _dewarp.View == sdk.G2FishEyeDefs.VIEW.PANORAMIC);
            check(cm.Items, "MENU_DWSI_MOUNT_AUTO", _dewarp.Mount == sdk.G2FishEyeDefs.MOUNT.AUTO);
            check(cm.Items, "MENU_DWSI_MOUNT_WALL", _dewarp.Mount == sdk.G2FishEyeDefs.MOUNT.WALL);
            check(cm.Items, "MENU_DWSI_MOUNT_CEILING", _dewarp.Mount == sdk.G2FishEyeDefs.MOUNT.CEILING);
            check(cm.Items, "MENU_DWSI_MOUNT_DESKTOP", _dewarp.Mount == sdk.G2FishEyeDefs.MOUNT.DESKTOP);
            check(cm.Items, "MENU_DWSI_FILTER_NN", _dewarp.Filter == sdk.G2FishEyeDefs.FILTER.NN);
            check(cm.Items, "MENU_DWSI_FILTER_LINEAR", _dewarp.Filter == sdk.G2FishEyeDefs.FILTER.LINEAR);
            check(cm.Items, "MENU_DWSI_FILTER_CUBIC", _dewarp.Filter == sdk.G2FishEyeDefs.FILTER.CUBIC);
            check(cm.Items, "MENU_DWSI_FILTER_LINEAR_NN", _dewarp.Filter == (sdk.G2FishEyeDefs.FILTER.LINEAR | sdk.G2FishEyeDefs.FILTER.NN_ONePTZ));
            check(cm.Items, "MENU_DWSI_EPTZ", _dewarp.ePTZEnabled);
            check(cm.Items, "MENU_DWSI_ORIGINAL", !_dewarp.On);
        }

        public void onDewarpMenuItemClick(object sender, RoutedEventArgs e)
        {
            onMenuItemClick(sender, e);
        }

        #endregion

        protected override void onDisposingManaged(bool disposing)
        {
            resetTexture();
            _dewarp?.Dispose();
            _lastFrame = null;
            _lastRender = null;
        }

        protected override void onDisposingUnmanaged(bool disposing)
        {
            for (int i = 0; i < _decodeBuffers.Length; i++)
            {
                if (_decodeBuffers[i].Data != IntPtr.Zero) GCHandleManager.get().free_allocation(ref _decodeBuffers[i].Data);
                _decodeBuffers[i].Length = 0;
            }
        }
    }

    /// <summary>
    /// The pane menus' dewarp items (CameraPane.onMenuItemClick, onDewarpMenuItemClick), by item
    /// name, with sdk.G2FishEyeDefs values.
    /// </summary>
    public static class DewarpContextMenuExtension
    {
        /// <summary>
        /// The dewarp state change of a pane or dewarp menu item: a view or mount item turns
        /// dewarping on in that view or mount, a filter item sets the filter, ePTZ toggles mouse
        /// panning, and the original-image items toggle dewarping. AUTO takes the mount the frames
        /// carry. False for a name that is no dewarp item.
        /// </summary>
        public static bool applyMenuItem(this DewarpContext d, string name, FrameElement last)
        {
            int view = -1, mount = -1, filter = -1;
            switch (name)
            {
                case "MENU_DW_VIEW_ePTZ": case "MENU_DWSI_VIEW_SINGLE": view = sdk.G2FishEyeDefs.VIEW.ePTZ; break;
                case "MENU_DW_VIEW_QUAD": case "MENU_DWSI_VIEW_QUAD": view = sdk.G2FishEyeDefs.VIEW.QUAD; break;
                case "MENU_DW_VIEW_PERI": case "MENU_DWSI_VIEW_PANORAMIC": view = sdk.G2FishEyeDefs.VIEW.PANORAMIC; break;
                case "MENU_DW_MOUNT_CEILING": case "MENU_DWSI_MOUNT_CEILING": mount = sdk.G2FishEyeDefs.MOUNT.CEILING; break;
                case "MENU_DW_MOUNT_WALL": case "MENU_DWSI_MOUNT_WALL": mount = sdk.G2FishEyeDefs.MOUNT.WALL; break;
                case "MENU_DW_MOUNT_DESKTOP": case "MENU_DWSI_MOUNT_DESKTOP": mount = sdk.G2FishEyeDefs.MOUNT.DESKTOP; break;
                case "MENU_DWSI_MOUNT_AUTO": mount = last?.FishEyeInfo.Has == true ? last.FishEyeInfo.Mount : sdk.G2FishEyeDefs.MOUNT.AUTO; break;
                case "MENU_DWSI_FILTER_NN": filter = sdk.G2FishEyeDefs.FILTER.NN; break;
                case "MENU_DWSI_FILTER_LINEAR": filter = sdk.G2FishEyeDefs.FILTER.LINEAR; break;
                case "MENU_DWSI_FILTER_CUBIC": filter = sdk.G2FishEyeDefs.FILTER.CUBIC; break;
                case "MENU_DWSI_FILTER_LINEAR_NN": filter = sdk.G2FishEyeDefs.FILTER.LINEAR | sdk.G2FishEyeDefs.FILTER.NN_ONePTZ; break;
                case "MENU_DWSI_EPTZ": d.ePTZEnabled = !d.ePTZEnabled; return true;
                case "MENU_DW_ORIGINAL_IMAGE": case "MENU_DWSI_ORIGINAL": d.On = !d.On; return true;
                default: return false;
            }
            if (view != -1)
            {
                d.View = view;
                d.On = true;
                return d.setView(view, true);
            }
            if (mount != -1)
            {
                d.Mount = mount;
                d.resetQuadViewPositionByMount(mount);
                d.On = true;
                return d.setMount(mount, true);
            }
            d.Filter = filter;
            return d.setFilter(filter, true);
        }
    }
}
