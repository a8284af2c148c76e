using System;

namespace solnevo
{
    /// <summary>
    /// The OEM brand a build is made for (VersionInfo.CURRENT_OEM). An Oem reads as its brand number,
    /// so it compares and switches against Oem.Type values and other brand numbers.
    /// </summary>
    public class Oem
    {
        public struct Type
        {
            public const int TALDETEC = 0;
            public const int GENERAL = 1;
            public const int Japan = 2;
            public const int Korea = 3;
            public const int Brazil = 4;
            public const int Philiphines = 5;
            public const int World = 6;
        }

        /// <summary>The brand of a number (VersionInfo keeps one).</summary>
        public class Info : Oem
        {
            public Info(int type) : base(type)
            {
            }
        }

        protected int _type;

        public Oem(int type)
        {
            _type = type;
        }

        /// <summary>The brands whose exports are logged to their web service.</summary>
        public bool UseWebLog => _type == VersionInfo.CURRENT_OEM || _type == Type.Japan || _type == Type.Korea || _type == Type.Brazil || _type == Type.Philiphines || _type == Type.World;

        public static implicit operator int(Oem oem) { return oem?._type ?? -1; }

        public override string ToString() { return _type.ToString(); }
    }

    /// <summary>
    /// The software installer brand a build is made for (VersionInfo.CURRENT_SI; -1: none). ID 0 is
    /// the MIVENIX installer, which logs to its web service; the dongle type of the licence check is
    /// the installer's ID.
    /// </summary>
    public class SI
    {
        public class Info
        {
            private int _id;

            public Info(int id)
            {
                _id = id;
            }

            public int ID => _id;
            public bool UseWebLog => _id == 0;
            public int WibuKeyType => _id;
        }
    }

    /// <summary>OEM numbers that ClipReader tells apart.</summary>
    public enum OEMID
    {
        AVA = 7,
    }

    /// <summary>The player kinds of VersionInfo.playerPath/setPlayer (3: the playback player).</summary>
    public struct ApplicationType
    {
        public const int PLAYBACK = 3;
    }

    /// <summary>Clip generations beside STORAGE_GENERATION's: a recorder's own (VMS) file.</summary>
    public struct ClipGeneration
    {
        public const int VMS_FILE = 1;
    }

    /// <summary>The build's expiring date as VersionInfo keeps it.</summary>
    public static class EXPIRING_TIME
    {
        /// <summary>Milliseconds from VersionInfo.TIME_EPOCH (1900-01-01 00:00) to the time.</summary>
        public static double ToMilliScondsFromEpoch(DateTime time)
        {
            return (time - VersionInfo.TIME_EPOCH).TotalMilliseconds;
        }
    }
}
