namespace sdk
{
    /// <summary>
    /// Product information of a connected device, filled group by group by
    /// Watch.buildProductInfo from the WPROD_INFO_* queries. A new instance holds zeros, empty
    /// strings and false.
    /// </summary>
    public class ProductInfo
    {
        public class GeneralInfo
        {
            public uint ProductId { get; set; }
            /// <summary>
            /// Strings start empty rather than null, so a reader needs no null check before the
            /// group is filled.
            /// </summary>
            public string SwBuild { get; set; } = "";
            public string SwVersion { get; set; } = "";
            public bool PortUnified { get; set; }
            public bool WatchAudio { get; set; }
        }

        public class NetworkInfo
        {
            public bool AdminConnectable { get; set; }
            public bool WatchConnectable { get; set; }
            public bool SearchConnectable { get; set; }
            public bool AudioConnectable { get; set; }
            /// <summary>
            /// Ports are ushort, so each lies in 0 to 65535.
            /// </summary>
            public ushort AdminPort { get; set; }
            public ushort WatchPort { get; set; }
            public ushort SearchPort { get; set; }
            public ushort AudioPort { get; set; }
            public string MacAddress { get; set; } = "";
        }

        public class DeviceInfo
        {
            /// <summary>
            /// Counts are bytes, so each stays within 0 to 255.
            /// </summary>
            public byte CameraCount { get; set; }
            public byte AlarmInCount { get; set; }
            public byte AlarmOutCount { get; set; }
            public byte AudioInCount { get; set; }
            public byte AudioOutCount { get; set; }
            public byte StreamCount { get; set; }
            public bool SupportReqKeyFrame { get; set; }
        }

        public ProductInfo() { }

        /// <summary>
        /// The groups are get-only and created with the instance, so they are never null and are
        /// filled in place rather than replaced.
        /// </summary>
        public GeneralInfo General { get; } = new GeneralInfo();
        public NetworkInfo Network { get; } = new NetworkInfo();
        public DeviceInfo Device { get; } = new DeviceInfo();
    }
}
