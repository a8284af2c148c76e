using sdk;

namespace solnevo
{
    /// <summary>
    /// Version of a clip's privacy metadata (Clip.MetaHeaderVersion): VERSION_0 holds the whole
    /// clip in one element read by number, the later ones one object per element.
    /// </summary>
    public enum FileFormat
    {
        DATA_MASK_STRING_TABLE_VERSION_0 = 0,
        DATA_MASK_STRING_TABLE_VERSION_1 = 1,
        DATA_MASK_STRING_TABLE_VERSION_2 = 2,
        DATA_MASK_STRING_TABLE_VERSION_3 = 3,
    }

    /// <summary>
    /// One privacy metadata element as JSON (MetaDataWriter writes it, MetaDataReader parses it).
    /// Masks holds the channels; a channel number is the camera's position in the channel set.
    /// </summary>
    public class JsonPrivacyClipInfo
    {
        public string Magic { get; set; }
        public string Version { get; set; }
        public string MetaDataVersion { get; set; }
        public bool TickInclusion { get; set; }
        public bool SpotInclusion { get; set; }
        public string ClipFile { get; set; }
        public int SelectedChannel { get; set; }
        public JsonPrivacyChannelInfo[] Masks { get; set; }
    }

    public class JsonPrivacyChannelInfo
    {
        public int totalFrames;
        public int channel;
        public bool reversed;
        public int camera;
        public JsonPrivacyObject[] channelMasks;
    }

    /// <summary>
    /// An object with one mask box per frame of the written range. The colour is ARGB.
    /// </summary>
    public class JsonPrivacyObject
    {
        public string name;
        public uint color;
        public bool reversed;
        public JsonPrivacyMask[] maskBoxes;

        public static explicit operator JsonPrivacyObject(PrivacyObject obj)
        {
            if (obj == null) return null;
            return new JsonPrivacyObject { name = obj.Name, color = obj.Color != null ? (uint)obj.Color : 0, reversed = obj.Reversed };
        }

        /// <summary>
        /// The channel is left invalid: the reader sets it from the element's channel.
        /// </summary>
        public static explicit operator PrivacyObject(JsonPrivacyObject obj)
        {
            if (obj == null) return null;
            var c = obj.color;
            return new PrivacyObject(obj.name, new Color((byte)(c >> 24), (byte)(c >> 16), (byte)(c >> 8), (byte)c), CAMERA.INVALID, obj.reversed);
        }
    }

    /// <summary>
    /// The mask of one frame: its index in the written range, the rectangle (l, t, r, b) and the
    /// frame's spot (segment, time, tick; invalid when the frame had none).
    /// </summary>
    public class JsonPrivacyMask
    {
        public int index;
        public bool reversed;
        public float l, t, r, b;
        public uint segment = SPOT.INVALID_SEGMENT_ID;
        public ulong time;
        public uint tick = SPOT.INVALID_TICK;

        public static explicit operator JsonPrivacyMask(PrivacyMask mask)
        {
            if (mask == null) return null;
            SPOT s = mask.Spot != null ? (SPOT)mask.Spot : SPOT.create();
            return new JsonPrivacyMask
            {
                reversed = mask.Reversed,
                l = mask.Left, t = mask.Top, r = mask.Right, b = mask.Bottom,
                segment = s._segmentId, time = s._time, tick = s._tick,
            };
        }

        public static explicit operator PrivacyMask(JsonPrivacyMask mask)
        {
            if (mask == null) return null;
            Spot spot = new SPOT { _segmentId = mask.segment, _time = mask.time, _tick = mask.tick };
            return new PrivacyMask(new RectF(mask.l, mask.t, mask.r, mask.b), spot, mask.reversed);
        }
    }
}
