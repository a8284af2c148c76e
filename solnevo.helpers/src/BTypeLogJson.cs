/*
 * Builds JSON log records for two web log services, BTYPE and MIVENIX, and sends them through a
 * WebLogger. Each record constructor reads RSerial from the shared WebClientSharedSection and
 * splits it on "&&" into a serial and an index. The payload is filled only when both parts are
 * usable, and the content operation decides its shape: MASK produces a masking detail that carries
 * the index, and every other operation produces plain content. The sendBy extensions look up the
 * service's logger when none is passed and hand over only valid records, printing a diagnostic for
 * the rest. WEB_LOG_CONTENT_OP converts between integer operation codes and the names written into
 * the content.
 */
using Newtonsoft.Json;
using sdk;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using static solnevo.WEB_LOG_CONTENT_OP;

namespace solnevo
{
    #region BTYPE WEB LOG
    /// <summary>
    /// BType content extended with the saved mask file name and its formatted size, written as
    /// "mask_file" and "size".
    /// </summary>
    public class BTypeLogDataInfoMaskedContentJson : BTypeLogDataInfoContentJson
    {
        [JsonProperty(PropertyName = "mask_file")] public string savedFile = "";
        [JsonProperty(PropertyName = "size")] public string formattedSize = "";
    }

    /// <summary>
    /// The "logs" payload of a BType record. The Device, Channels and Detail wrappers are
    /// JsonIgnore, so each of these values is written once, through its public field.
    /// </summary>
    public class BTypeLogDataJson : Json<BTypeLogDataJson>
    {
        [JsonIgnore] public string Device { get => device; set => device = value; }
        [JsonIgnore] public List<int> Channels { get => channels; set => channels = value; }
        [JsonIgnore] public Json Detail { get => detail; set => detail = value; }

        [JsonProperty("expiration")] 
            public string ExpirationTime { get; set; } = "";

        /// <summary>
        /// The setter stores the time in the "u" sortable format, such as yyyy-MM-dd HH:mm:ssZ, and
        /// stores "" for an invalid Time so that "expiration" is left out. The getter parses the
        /// string back with DateTime.Parse, which needs a non-empty string, so read it only after a
        /// valid value has been set.
        /// </summary>
        [JsonIgnore] public Time Expiration {
            get { return DateTime.Parse(ExpirationTime); }
            set { ExpirationTime = value.valid() ? ((DateTime)value).ToString("u") : ""; }
        }

        /// <summary>
        /// -1 marks "not set". ShouldSerializeValidPeriod writes "playValidDay" only for values
        /// above it, so 0 is written and -1 is omitted.
        /// </summary>
        [JsonProperty("playValidDay")] public int ValidPeriod { get; set; } = INVALID_PLAY_VALID_DAY;
        /// <summary>
        /// Newtonsoft finds ShouldSerialize&lt;Member&gt; methods by name and skips the member when
        /// they return false. The new modifier hides base members of the same name.
        /// </summary>
        public new bool ShouldSerializeExpirationTime() { return !ExpirationTime.isNullOrEmpty(); }
        public new bool ShouldSerializeValidPeriod() { return ValidPeriod > INVALID_PLAY_VALID_DAY; }

        public string device = "";
        public List<int> channels = new List<int>();
        /// <summary>
        /// Holds either the masking detail or the plain info object; the BTypeLogJson constructor
        /// picks one from the operation.
        /// </summary>
        public Json detail;     // to be used as an std::any equivalent

        // static
        public const int INVALID_PLAY_VALID_DAY = -1;
    }

    /// <summary>
    /// serial and index are JsonIgnore, so only id and logs reach the JSON, and id is given the
    /// serial's value when the record is valid.
    /// </summary>
    public class BTypeLogJson : Json<BTypeLogJson>
    {
        [JsonIgnore] public string serial = "";
        [JsonIgnore] public int index = -1;

        public string id = "";
        public BTypeLogDataJson logs;

        /// <summary>
        /// Example traces of RSerial: "ABC&amp;&amp;3" gives serial "ABC" and index 3;
        /// "ABC&amp;&amp;" or "ABC&amp;&amp;x" gives index 0; "ABC" has no separator, so serial
        /// stays "" and index stays -1. The record is then invalid and logs stays null.
        /// </summary>
        public BTypeLogJson(string user, string path, string url, int op = INVALID, bool masked = false, string savedFilePath = null, long savedFileSize = 0L,
                    ClipTimeExpirationInfoEx exp = null)
        {
            string rs = Singleton<WebClientSharedSection>.get().RSerial;
            // Split uses StringSplitOptions.None, so empty parts are kept: "&&3" gives an empty
            // serial, and valid() then rejects the record.
            if (!rs.isNullOrEmpty() && rs.Contains(SEP[0]))
            {
                string[] rss = rs.Split(SEP, System.StringSplitOptions.None);
                // Only the first two parts are read, so "A&&1&&2" gives serial "A" and index 1.
                if (rss.count() > 1)
                {
                    serial = rss[0];
                    if (rss[1].isNullOrEmpty() || !int.TryParse(rss[1], out var i)) index = 0;
                    else index = i;
                }
            }

            string deviceid = Singleton<WebClientSharedSection>.get().SiteAddress;      //device is siteaddress
            List<int> chs = Singleton<WebClientSharedSection>.get().Channels;           //channels
            // When the record is invalid nothing below runs, logs stays null, and sendBy refuses
            // to send the record.
            if(valid()) {
                id = serial;
                logs = new BTypeLogDataJson() { Device = deviceid, Channels = chs };
                // Only MASK passes the masked flag and the saved file path and size into
                // createContent, and it also records the parsed index as masked_file.idx. Every
                // other operation gets plain content built from the url, user, path and op alone.
                if (op == WEB_LOG_CONTENT_OP.MASK)
                    logs.Detail = new BTypeLogDataInfoMaskingJson() {                                                       //detail - op(=mask) + masked_file so would be different
                        cont = BTypeLogDataInfoJson.createContent(url, user, path, op, masked, savedFilePath, savedFileSize),
                        masking = masked,
                        maskedFile = new BTypeLogDataInfoMaskedFileJson() { idx = index }
                    };
                else logs.Detail = new BTypeLogDataInfoJson() { cont = BTypeLogDataInfoJson.createContent(url, user, path, op) };

                // Expiration data is added only when exp is non-null and valid. logs.Expiration
                // takes the unadjusted expiring time. The clone has its expiring time set to
                // 23:59:59 of the same day before ValidPeriod.TotalDays is read from it.
                if (exp?.valid() == true)
                {
                    logs.Expiration = exp.ExpiringTime;
                    ClipTimeExpirationInfoEx ex = exp.clone<ClipTimeExpirationInfoEx>();
                    Time t = ex.ExpiringTime;
                    ex.ExpiringTime = new(t.Year, t.Month, t.Day, 23, 59, 59);    //time fixed in 23:59 in expire date
                    logs.ValidPeriod = ex.ValidPeriod.TotalDays;
                }
            }
        }

        /// <summary>
        /// Valid means a non-empty serial and an index of 0 or more; index -1 remains only when
        /// RSerial could not be split.
        /// </summary>
        protected bool valid() { return !serial.isNullOrEmpty() && index > -1; }
        static readonly string[] SEP = new string[] { "&&" };   //to keep id from webclient
        [JsonIgnore] public bool Valid => valid();
        /// <summary>
        /// A record whose logs is null prints "null" for it instead of failing.
        /// </summary>
        public override string ToString() {
            return string.Format("id : {0}, index : {1}, logs : {2}", id, index, logs?.toJsonString() ?? "null");
        }
    }

    public static class BTypeLogJsonExtension
    {
        /// <summary>
        /// When no logger is passed, the BTYPE logger is looked up. If that lookup also gives null,
        /// the method returns false without printing anything. A null or invalid log is not sent;
        /// it is printed with the current RSerial and false is returned. Otherwise the result is
        /// whatever logger.send returns.
        /// </summary>
        public static bool sendBy(this BTypeLogJson log, WebLogger logger = null)
        {
            bool ret = false;
            if (logger is null) logger = WebLogger.get(WEB_LOG_SERVICE_OP.BTYPE);
            if (logger is not null)
            {
                if (log?.Valid == true) ret = logger.send(log);
                else Profile.printWeb(INVALID, "Tried sending invalid BType log ({0}) rserial ({1})", log?.toJsonString() ?? "null", Singleton<WebClientSharedSection>.get()?.RSerial ?? "null");
            }
            return ret;
        }
    }
    #endregion

    #region MIVENIX WEB LOG

    // log json

    public class JsonLog : Json
    {
        public string Operation = "";
        /// <summary>
        /// Captured when the object is constructed, in the current culture's default date format.
        /// </summary>
        public string TimeStamp = DateTime.Now.ToString();
        public JsonLog() : base() { }
    }


    /// <summary>
    /// MIVENIX content: the address, the user id inside usr_info, the operation name in proc, and
    /// the file name without its directory.
    /// </summary>
    public class MIVENIXLogDataInfoContentJson : Json<MIVENIXLogDataInfoContentJson>
    {
        public string addr = "";
        public MIVENIXUserInfo usr_info = new MIVENIXUserInfo();
        public string proc = "";
        public string file = "";
    }

    public class MIVENIXLogDataInfoMaskedFileJson : Json<MIVENIXLogDataInfoMaskedFileJson> { public int idx = 0; }
    public class MIVENIXLogDataInfoSavedFilesJson : Json<MIVENIXLogDataInfoSavedFilesJson>
    {
        public string files = "";
        public MIVENIXLogDataInfoSavedFilesJson() : this(null) { }
        /// <summary>
        /// Joins the file names of the non-empty paths with ", ". For example, ["clips\x.mp4", "",
        /// "clips\y.mp4"] gives "x.mp4, y.mp4". A null or empty list, including the one from the
        /// parameterless constructor, leaves files as "".
        /// </summary>
        public MIVENIXLogDataInfoSavedFilesJson(List<string> paths = null)
        {
            StringBuilder sb = new StringBuilder();
            if (!paths.empty())
            {
                int total = paths.count();
                for (int i = 0; i < total; i++)
                {
                    string path = paths[i];
                    if (!path.isNullOrEmpty())
                    {
                        string name = Path.GetFileName(path);
                        if (!name.isNullOrEmpty())
                        {
                            sb.append(name);
                            if (i < total - 1) sb.append(", ");
                        }
                    }
                }
            }
            if (sb.Length > 0) files = sb.ToString();
        }
    }
    /// <summary>
    /// Adds the masked flag and a "masked_file" object whose idx holds the index parsed from
    /// RSerial.
    /// </summary>
    public class MIVENIXLogDataInfoMaskingJson : MIVENIXLogDataInfoJson
    {
        public bool masking = false;
        [JsonProperty(PropertyName = "masked_file")] public MIVENIXLogDataInfoMaskedFileJson maskedFile = new MIVENIXLogDataInfoMaskedFileJson();
    }

    public class MIVENIXLogDataInfoJson : Json<MIVENIXLogDataInfoJson>
    {
        /// <summary>
        /// Written as "event" and set to "masking" for every kind of content, not only for MASK.
        /// </summary>
        [JsonProperty(PropertyName = "event")] public string type = "masking";
        public MIVENIXLogDataInfoContentJson cont = new MIVENIXLogDataInfoContentJson();

        /// <summary>
        /// MASK is checked first, so a MASK call with expired true still gets masked content and no
        /// expired flag. proc uses the MIVENIX names, so OPEN becomes "start". Path.GetFileName
        /// returns null for null input, and file falls back to "". savedFile has no fallback, so a
        /// null savedFilePath leaves mask_file null.
        /// </summary>
        public static MIVENIXLogDataInfoContentJson createContent(string address, string subject, string filename, int op, bool masked = false, string savedFilePath = null, long savedFileSize = 0L, bool expired = false)
        {
            MIVENIXLogDataInfoContentJson cont = null;
            if (op == WEB_LOG_CONTENT_OP.MASK)
                cont = new MIVENIXLogDataInfoMaskedContentJson()
                {
                    addr = address,
                    usr_info = new MIVENIXUserInfo() { id = subject },
                    proc = new WEB_LOG_CONTENT_OP(op).toString(true),
                    file = Path.GetFileName(filename) ?? "",
                    savedFile = Path.GetFileName(savedFilePath),
                    formattedSize = Core.highPrecisionByteSizeFormattedString(savedFileSize)
                };
            else if (expired)
                cont = new MIVENIXLogDataInfoExpiryContentJson()
                {
                    addr = address,
                    usr_info = new MIVENIXUserInfo() { id = subject },
                    proc = new WEB_LOG_CONTENT_OP(op).toString(true),
                    file = Path.GetFileName(filename) ?? "",
                    expired = expired
                };
            else cont = new MIVENIXLogDataInfoContentJson()
            {
                addr = address,
                usr_info = new MIVENIXUserInfo() { id = subject },
                proc = new WEB_LOG_CONTENT_OP(op).toString(true),
                file = Path.GetFileName(filename) ?? ""
            };
            return cont;
        }
    }


    /// <summary>
    /// Content with an added expired flag; createContent uses it only for non-MASK operations with
    /// expired true.
    /// </summary>
    public class MIVENIXLogDataInfoExpiryContentJson : MIVENIXLogDataInfoContentJson { public bool expired = false; }
    public class MIVENIXLogDataInfoMaskedContentJson : MIVENIXLogDataInfoContentJson
    {
        [JsonProperty(PropertyName = "mask_file")] public string savedFile = "";
        [JsonProperty(PropertyName = "size")] public string formattedSize = "";
    }

    /// <summary>
    /// info holds a masking or a plain info object, and r_serial carries the serial parsed from
    /// RSerial.
    /// </summary>
    public class MIVENIXLogDataJson : Json<MIVENIXLogDataJson>
    {
        public Json info;
        public string r_serial = "";
    }

    /// <summary>
    /// serial and index are JsonIgnore. The serial reaches the JSON through data.r_serial, and the
    /// index reaches it only through masked_file.idx on MASK records. proc is always "append".
    /// </summary>
    public class MIVENIXLogJson : Json<MIVENIXLogJson>
    {
        [JsonIgnore] public string serial = "";
        [JsonIgnore] public int index = -1;

        // operations logged by the windows: a clip copy logs its masked section files
        public enum OPERATION { COPY = MASK }

        public string proc = "append";
        public MIVENIXLogDataJson data;

        /// <summary>
        /// Parses RSerial the same way as BTypeLogJson. A MASK operation gets masking info with the
        /// masked flag, the saved file details and the index, and its expired flag is forced false.
        /// Any other operation gets plain content, with only the expired flag passed on.
        /// </summary>
        public MIVENIXLogJson(string user, string path, string url, int op = INVALID, bool masked = false, string savedFilePath = null, long savedFileSize = 0L, bool expired = false)
        {
            string rs = Singleton<WebClientSharedSection>.get().RSerial;
            if (!rs.isNullOrEmpty() && rs.Contains(SEP[0]))
            {
                string[] rss = rs.Split(SEP, System.StringSplitOptions.None);
                if (rss.count() > 1)
                {
                    serial = rss[0];
                    if (rss[1].isNullOrEmpty() || !int.TryParse(rss[1], out var i)) index = 0;
                    else index = i;
                }
            }

            if (valid())
            {
                data = new MIVENIXLogDataJson() { r_serial = serial };
                if (op == WEB_LOG_CONTENT_OP.MASK)
                    data.info = new MIVENIXLogDataInfoMaskingJson()
                    {
                        cont = MIVENIXLogDataInfoJson.createContent(url, user, path, op, masked, savedFilePath, savedFileSize, false),
                        masking = masked,
                        maskedFile = new MIVENIXLogDataInfoMaskedFileJson() { idx = index }
                    };
                else data.info = new MIVENIXLogDataInfoJson()
                {
                    cont = MIVENIXLogDataInfoJson.createContent(url, user, path, op, false, null, 0L, expired)
                };
            }
        }

        /// <summary>
        /// True only for a non-empty serial and an index of 0 or more.
        /// </summary>
        protected bool valid() { return !serial.isNullOrEmpty() && index > -1; }
        static readonly string[] SEP = new string[] { "&&" };   //to keep id from webclient
        public bool Valid => valid();
        public override string ToString() {
            return string.Format("serial : {0}, index : {1}, proc : {2}, data : {3}", serial, index, proc, data?.toJsonString() ?? "null");
        }
    }

    public static class MIVENIXLogJsonExtension
    {
        /// <summary>
        /// Same rules as the BTYPE sender, but this one looks up the MIVENIX logger.
        /// </summary>
        public static bool sendBy(this MIVENIXLogJson log, WebLogger logger = null)
        {
            bool ret = false;
            // Returns false with no message when no MIVENIX logger can be found.
            if (logger is null) logger = WebLogger.get(WEB_LOG_SERVICE_OP.MIVENIX);
            if (logger is not null)
            {
                if (log?.Valid == true) ret = logger.send(log);
                else Profile.printWeb(INVALID, "Tried sending invalid MIVENIX log ({0}) rserial ({1})", log?.toJsonString() ?? "null", Singleton<WebClientSharedSection>.get()?.RSerial ?? "null");
            }
            return ret;
        }
    }

    #endregion

    #region Web Log Status
    /// <summary>
    /// An int wrapper with implicit conversions to and from int and string, so a code can be
    /// compared directly with an int, as in op == WEB_LOG_CONTENT_OP.MASK.
    /// </summary>
    public struct WEB_LOG_CONTENT_OP
    {
        public const int INVALID = -1, OPEN = 0x00, CLOSE = 0x01, MASK = 0x02, CANCEL = 0x03;

        private int _value;
        public WEB_LOG_CONTENT_OP(int value) { _value = value; }
        public WEB_LOG_CONTENT_OP(string content) { _value = fromString(content)._value; }

        /// <summary>
        /// Use create() for "no operation": default(WEB_LOG_CONTENT_OP) has _value 0, which is
        /// OPEN, not INVALID.
        /// </summary>
        public static WEB_LOG_CONTENT_OP create() { return new(INVALID); }
        public static implicit operator int(WEB_LOG_CONTENT_OP param) { return param._value; }
        public static implicit operator WEB_LOG_CONTENT_OP(int value) { return new(value); }
        /// <summary>
        /// Goes through ToString, so it produces the non-MIVENIX names "open" and "close".
        /// </summary>
        public static implicit operator string(WEB_LOG_CONTENT_OP param) { return param.ToString(); }
        public static implicit operator WEB_LOG_CONTENT_OP(string content) { return fromString(content); }
        public override string ToString() { return toString(false); }

        /// <summary>
        /// The MIVENIX names differ for OPEN ("start") and CLOSE ("end"). Unknown values give "".
        /// </summary>
        public string toString(bool mivenix = false)
        {
            string ret = "";
            switch (_value)
            {
                case OPEN: ret = mivenix ? "start" : "open"; break;
                case CLOSE: ret = mivenix ? "end" : "close"; break;
                case MASK: ret = "mask"; break;
                case CANCEL: ret = "cancel"; break;
            }
            return ret;
        }

        /// <summary>
        /// Only the MIVENIX spellings are recognised, so "open" and "close", the ToString() output,
        /// come back as INVALID. A string round trip through the implicit conversions is therefore
        /// lossy for OPEN and CLOSE.
        /// </summary>
        public static WEB_LOG_CONTENT_OP fromString(string content)
        {
            int ret = INVALID;
            if (!content.isNullOrEmpty())
                switch (content)
                {
                    case "start": ret = OPEN; break;
                    case "end": ret = CLOSE; break;
                    case "mask": ret = MASK; break;
                    case "cancel": ret = CANCEL; break;
                }
            return ret;
        }
    }
    #endregion
}
