/*
 * Holds view state for the display code in three parts: a singleton with two numeric switches used
 * when a stream stops, a step machine for tilt moves, and a struct of pan, tilt and zoom values
 * for up to four panes. The step machine turns a tilt move past 90 degrees into a 180-degree pan
 * turn and then reverses the tilt direction. AutoFlip keeps its step and last delta between calc
 * calls until reset clears both. PTZ's Pan, Tilt and Zoom properties and their R-prefixed forms
 * all go through pos and setPos for the pane held in Selected, so a bad pane index throws
 * ArgumentException there.
 */
using System.Runtime.InteropServices;
using System.Windows;

namespace solnevo
{
    using sdk;
    using System;
    using System.Collections.Concurrent;
    using System.Threading;

    /// <summary>
    /// Only one instance is reached through the Singleton base. Painting starts at 1 and camera
    /// setting at 0, but the setters accept any long.
    /// </summary>
    public class Behavioral : Singleton<Behavioral>
    {
        private long _onStreamStopCamSet;
        private long _onStreamStopPaint;

        public Behavioral()
        {
            _onStreamStopPaint = 1;
            _onStreamStopCamSet = 0;
        }

        public long PaintOnStreamStop
        {
            get { return _onStreamStopPaint; }
            set { _onStreamStopPaint = value; }
        }

        public long CamSetOnStreamStop
        {
            get { return _onStreamStopCamSet; }
            set { _onStreamStopCamSet = value; }
        }
    }

    [ComVisible(false)]
    public class AutoFlip
    {
        protected int _step;
        protected double _prevDelta;

        public AutoFlip()
        {
            _prevDelta = 0;
            _step = 0;
        }

        public void reset()
        {
            _prevDelta = 0;
            _step = 0;
        }

        /// <summary>
        /// Step 0 means no flip. When tilt plus delta passes 90, step 1 lasts for this call only:
        /// it zeroes delta and turns pan by 180. Step 2 then negates every delta until the caller's
        /// delta is zero or changes sign. Example: tilt 85, delta 10, pan 100 returns delta -0 and
        /// pan 280. A next delta of 10 returns -10, and a delta of -5 then ends the flip.
        /// </summary>
        public void calc(double tilt, ref double delta, ref double pan)
        {
            // Seeding a zero previous delta with the current one means the first call, or a call
            // after a zero delta, is never taken as a sign change.
            if (_prevDelta == 0)
            {
                _prevDelta = delta;
            }

            if (_step == 2)
            {
                if (delta == 0 || 
                    (delta * _prevDelta) < 0)
                {
                    _step = 0;
                }
            }

            // This stores the caller's raw delta before the negation below, so the sign test
            // compares inputs and not returned values.
            _prevDelta = delta;

            // This test comes after the step-2 exit check, so a flip that has just ended can start
            // a new one in the same call.
            if (_step == 0 && (tilt + delta) > 90)
            {
                _step = 1;
            }

            if (_step == 1)
            {
                _step = 2;
                delta = 0;
                pan = constrainDegree360(pan + 180);
            }
            if (_step == 2)
            {
                delta = -delta;
            }
        }

        /// <summary>
        /// C# % keeps the sign of the dividend, so -30 becomes 330 and 450 becomes 90.
        /// </summary>
        public double constrainDegree360(double x)
        {
            x %= 360;
            if (x < 0)
                x += 360;
            return x;
        }

        public int Step { get => _step; set => _step = value; }
        /// <summary>
        /// CompareExchange with 0 as both value and comparand reads the value without changing it,
        /// because it writes 0 only where 0 already is.
        /// </summary>
        public double PreviousTiltDelta { get => System.Threading.Interlocked.CompareExchange(ref _prevDelta, 0, 0); set => System.Threading.Interlocked.Exchange(ref _prevDelta, value); }
    }

    /// <summary>
    /// The six arrays are references, so copies of a PTZ share their stored positions, while
    /// Selected and PaneCount are copied by value.
    /// </summary>
    [ComVisible(false)]
    public struct PTZ
    {
        public const int P = 0, T = 1, Z = 2;
        public const int ABS = 0, REL = 1;
        public struct TYPE { public const int PAN = P, TILT = T, ZOOM = Z; }
        public struct COORD { public const int ABSOLUTE = ABS, RELATIVE = REL; }

        private int _selected;
        private int _paneCount;

        private double[] _p;
        private double[] _t;
        private double[] _z;

        private double[] _rp;
        private double[] _rt;
        private double[] _rz;

        public static bool validType(int type)
        {
            return (type == P || type == T || type == Z);
        }

        public static bool validCoord(int coord)
        {
            return (coord == ABS || coord == REL);
        }

        public static PTZ create(int paneCount)
        {
            return new PTZ(0, paneCount);
        }

        /// <summary>
        /// Absolute pan, tilt and zoom start at 90, 90 and 180 and relative values at zero. Each
        /// array has four slots whatever paneCount is.
        /// </summary>
        public PTZ(int sel, int paneCount)
        {
            _selected = sel;
            _paneCount = paneCount;

            _p = new double[] { 90, 90, 90, 90 };
            _t = new double[] { 90, 90, 90, 90 };
            _z = new double[] { 180, 180, 180, 180 };
            
            _rp = new double[4];
            _rt = new double[4];
            _rz = new double[4];
        }

        /// <summary>
        /// Only the first _paneCount slots are reset, and their relative values go back to zero.
        /// </summary>
        public void reset()
        {
            if (_paneCount > 0)
            {
                for (int i = 0; i < _paneCount; ++i)
                {
                    _p[i] = _t[i] = 90;
                    _z[i] = 180;

                    _rp[i] = _rt[i] = _rz[i] = 0;
                }
            }
        }

        /// <summary>
        /// Mount 0 and any other value each load fixed presets into all four slots regardless of
        /// _paneCount. Relative values are left untouched.
        /// </summary>
        public void resetByMount(int mount)
        {
            if (mount == 0) // 천장형
            {
                _p[0] = 40;
                _p[1] = -40;
                _p[2] = 40;
                _p[3] = -40;

                _t[0] = 30;
                _t[1] = 30;
                _t[2] = -30;
                _t[3] = -30;

                _z[0] = 55;
                _z[1] = 55;
                _z[2] = 55;
                _z[3] = 55;
            }
            else // 바닥형
            {
                _p[0] = 140;
                _p[1] = 40;
                _p[2] = 220;
                _p[3] = 320;

                _t[0] = 30;
                _t[1] = 30;
                _t[2] = 30;
                _t[3] = 30;

                _z[0] = 55;
                _z[1] = 55;
                _z[2] = 55;
                _z[3] = 55;
            }
        }

        public bool validIndex(int idx)
        {
            return (idx > -1 && idx < _paneCount);
        }

        private void throwIfInvalid(int idx, int type, int coord)
        {
            if (!validIndex(idx) || !validType(type) || !validCoord(coord))
                throw new ArgumentException();
        }

        /// <summary>
        /// Each read exchanges a slot with its own value, which returns the stored number and
        /// leaves it unchanged.
        /// </summary>
        public double pos(int idx, int type, int coord)
        {
            throwIfInvalid(idx, type, coord);

            double x = 0;
            if (type == P) x = (coord == ABS ? Interlocked.Exchange(ref _p[idx], _p[idx]) : Interlocked.Exchange(ref _rp[idx], _rp[idx]));
            else if (type == T) x = (coord == ABS ? Interlocked.Exchange(ref _t[idx], _t[idx]) : Interlocked.Exchange(ref _rt[idx], _rt[idx]));
            else if (type == Z) x = (coord == ABS ? Interlocked.Exchange(ref _z[idx], _z[idx]) : Interlocked.Exchange(ref _rz[idx], _rz[idx]));            
            return x;
        }

        public void setPos(int idx, int type, int coord, double value)
        {
            throwIfInvalid(idx, type, coord);

            if (type == P) { if (coord == ABS) Interlocked.Exchange(ref _p[idx], value); else Interlocked.Exchange(ref _rp[idx], value); }
            else if (type == T) { if (coord == ABS) Interlocked.Exchange(ref _t[idx], value); else Interlocked.Exchange(ref _rt[idx], value); }
            else if (type == Z) { if (coord == ABS) Interlocked.Exchange(ref _z[idx], value); else Interlocked.Exchange(ref _rz[idx], value); }
        }

        /// <summary>
        /// Selected is not checked when set. An out-of-range pane only throws when one of the
        /// position properties is used.
        /// </summary>
        public int Selected
        {
            get { return _selected; }
            set { _selected = value; }
        }

        public int PaneCount
        {
            get { return _paneCount; }
            set { _paneCount = value; }
        }

        public double Pan
        {
            get { return pos(_selected, P, ABS); }
            set { setPos(_selected, P, ABS, value); }
        }

        public double Tilt
        {
            get { return pos(_selected, T, ABS); }
            set { setPos(_selected, T, ABS, value); }
        }

        public double Zoom
        {
            get { return pos(_selected, Z, ABS); }
            set { setPos(_selected, Z, ABS, value); }
        }

        public double RPan
        {
            get { return pos(_selected, P, REL); }
            set { setPos(_selected, P, REL, value); }
        }

        public double RTilt
        {
            get { return pos(_selected, T, REL); }
            set { setPos(_selected, T, REL, value); }
        }

        public double RZoom
        {
            get { return pos(_selected, Z, REL); }
            set { setPos(_selected, Z, REL, value); }
        }
    }
}
