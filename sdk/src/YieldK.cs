using System;
using System.Diagnostics;
using System.Threading;

namespace sdk {
/// <summary>
/// Waits on the calling thread until fnCondition() returns true, or until timeout milliseconds
/// have passed (Timeout.Infinite: no limit). Between checks it spins and backs off (SpinWait),
/// or, with waitUntilYield, gives up its time slice each step (sleeping 1 ms when no other thread
/// was ready). Step is the number of waits it took.
/// </summary>
public class YieldK {
    public static YieldK create(Func<bool> fnCondition, bool waitUntilYield = false, int timeout = Timeout.Infinite) {
        YieldK y = new YieldK();
        Stopwatch sw = timeout >= 0 ? Stopwatch.StartNew() : null;
        SpinWait spin = new SpinWait();
        while (!fnCondition()) {
            if (sw != null && sw.ElapsedMilliseconds >= timeout)
                break;
            if (waitUntilYield) {
                if (!Thread.Yield())
                    Thread.Sleep(1);
            } else {
                spin.SpinOnce();
            }
            y._step++;
        }
        return y;
    }

    public uint Step { get { return _step; } }

    private uint _step;
}
}
