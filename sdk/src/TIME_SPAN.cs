using System.Runtime.InteropServices;

namespace sdk
{
    /// <summary>
    /// Native time span: days, hours, minutes and seconds. Spans from the foundation library are
    /// normalised so every part carries the same sign and stays below its unit.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct TIME_SPAN
    {
        public int _days;
        public int _hours;
        public int _minutes;
        public int _seconds;

        public TIME_SPAN(int days, int hours, int minutes, int seconds)
        {
            _days = days;
            _hours = hours;
            _minutes = minutes;
            _seconds = seconds;
        }

        public static TIME_SPAN create()
        {
            return new TIME_SPAN(0, 0, 0, 0);
        }

        public static bool operator ==(TIME_SPAN lhs, TIME_SPAN rhs)
        {
            return lhs._days == rhs._days && lhs._hours == rhs._hours
                && lhs._minutes == rhs._minutes && lhs._seconds == rhs._seconds;
        }

        public static bool operator !=(TIME_SPAN lhs, TIME_SPAN rhs)
        {
            return !(lhs == rhs);
        }

        public override bool Equals(object obj)
        {
            return obj is TIME_SPAN && this == (TIME_SPAN)obj;
        }

        public override int GetHashCode()
        {
            return (int)Hash.combine(0, _days).combine(_hours).combine(_minutes).combine(_seconds);
        }
    }
}
