/*
 * Loads the save-video choices that Core reports and holds the settings of one video save job.
 * SaveVideoOptionDescriptor fills its lists and ranges once, in its constructor. It asks Core for
 * item counts, name lengths, names and values per option type, then for min/max ranges, and its
 * properties only read what was loaded. VideoSaverOption bundles cameras, time scope, output path,
 * overlays and a SaveVideoOption spec, passes each reference it receives through clone() before
 * storing it, and compares two instances field by field.
 */
using sdk;
using System;
using System.Collections.Generic;
using System.Linq;
using Range = sdk.Range;

namespace solnevo
{
    public class SaveVideoOptionDescriptor : SharedSection<SaveVideoOptionDescriptor>
    {
        #region -members-
        /// <summary>
        /// Named choices per option type, keyed by the type number; each entry pairs a value from
        /// Core with its display name. Resolution items go to _resolutions instead.
        /// </summary>
        Dictionary<int, List<Tuple<int, string>>> _values = new Dictionary<int, List<Tuple<int, string>>>();

        /// <summary>
        /// Resolution choices, whose values Core returns as uint rather than int.
        /// </summary>
        List<Tuple<uint, string>> _resolutions = new List<Tuple<uint, string>>();

        /// <summary>
        /// Min/max pairs keyed by option type, filled by the constructor's second loop for every
        /// type except the range type.
        /// </summary>
        Dictionary<int, MinMax<int>> _ranges = new Dictionary<int, MinMax<int>>();

        /// <summary>
        /// Min/max pairs for the range option type, keyed by the sub-type number queried in the
        /// constructor.
        /// </summary>
        Dictionary<int, MinMax<int>> _codecFileSizes = new Dictionary<int, MinMax<int>>();
        #endregion

        #region -properties-
        /// <summary>
        /// Reads the range stored for type 0; the dictionary indexer throws KeyNotFoundException if
        /// the constructor stopped before loading that type.
        /// </summary>
        public MinMax<int> Bitrate { get{ return _ranges == null ? new MinMax<int>() : _ranges[0]; } }

        public MinMax<int> KeyInterval { get { return _ranges == null ? new MinMax<int>() : _ranges[1]; } }

        public MinMax<int> Quality { get { return _ranges == null ? new MinMax<int>() : _ranges[2]; } }

        public Dictionary<int, MinMax<int>> CodecFileSizes { get { return _codecFileSizes; } }

        /// <summary>
        /// Like the other list properties, this throws KeyNotFoundException when no item of its
        /// type was loaded.
        /// </summary>
        public List<Tuple<int, string>> Codec { get { return _values[(int)SAVE_VIDEO_OPTION_TYPE.SAVE_VIDEO_OPTION_CODEC]; } }

        public List<Tuple<int, string>> CodecBase { get { return _values[(int)SAVE_VIDEO_OPTION_TYPE.SAVE_VIDEO_OPTION_CODEC_BASE]; } }

        public List<Tuple<int, string>> Ratio { get { return _values[3]; } }

        public List<Tuple<uint, string>> Resolution { get { return _resolutions; } }
        #endregion

        #region -constructors-
        /// <summary>
        /// A failed or empty answer from Core ends loading of the item lists at that point. Types
        /// read earlier keep their entries, and later types get none.
        /// </summary>
        public SaveVideoOptionDescriptor()
        {
            bool bRet = true;
            foreach(int nType in Range.by_count(0, 4))
            {
                int nCount = 0;
                // A count of zero is treated the same as a failed call and also stops the outer
                // loop.
                if (!(bRet = Core.videoOptionDescriptionCount(nType, ref nCount) && (nCount > 0))) break;
                for(int i = 0; i < nCount; i++)
                {
                    // get the length first
                    int nLen = 0;
                    // The name length is requested first so that a buffer of that size can be
                    // passed to the call that returns the name.
                    if (!(bRet = Core.saveVideoOptionDescItemLength(nType, i, ref nLen) && (nLen > 0))) break;
                    char[] wzTypeName = new char[nLen];
                    string strName = Core.saveVideoOptionDescItem(nType, i, wzTypeName);
                    if (nType == (int)SAVE_VIDEO_OPTION_TYPE.SAVE_VIDEO_OPTION_RESOLUTION)
                    {
                        uint wVal = 0;
                        if ((bRet = Core.videoOptionDescriptionResValue(nType, i, ref wVal)))
                        {
                            _resolutions.Add(new Tuple<uint, string>(wVal, strName));
                        }
                    }
                    else
                    {
                        // we only need a value in this case..
                        int nValue = 0;
                        if ((bRet = Core.videoOptionDescriptionValue(nType, i, ref nValue)))
                        {
                            // The list for a type is created when its first item arrives.
                            if (!_values.ContainsKey(nType))
                                _values[nType] = new List<Tuple<int, string>>();
                            _values[nType].Add(new Tuple<int, string>(nValue, strName));
                        }
                    }
                    if(!bRet) break;
                }
                if (!bRet) break;
            }

            // Second pass, for ranges: the range type is expanded into sub-types, and every other
            // type asks Core for sub-type 0 only.
            foreach(int nType in Range.by_count(0, 4))
            {
                if(nType == (int)SAVE_VIDEO_OPTION_TYPE.SAVE_VIDEO_OPTION_RANGE)
                {
                    // Sub-types come from Range.by_count(1, 8) with the value 8 removed from the
                    // list.
                    List<int> types = Range.by_count(1, 8).ToList().remove(8);
                    foreach (int type in types)
                    {
                        Tuple<int, int> range = Core.saveVideoOptionRange(nType, type);
                        // The first null answer stops the sub-type scan but keeps the pairs
                        // already stored, and the outer loop moves on to the next type.
                        if (range == null) break;
                        _codecFileSizes.setAt(type, new MinMax<int>(range.Item1, range.Item2));
                    }
                    continue;

                }
                Tuple<int, int> tmReturn = Core.saveVideoOptionRange(nType, 0);
                // A null answer for a plain type ends the whole pass, so later types get no range.
                if (tmReturn == null) break;
                // An entry already stored for the type is kept rather than overwritten.
                if (!_ranges.contains(nType))
                    _ranges[nType] = new MinMax<int>(tmReturn.Item1, tmReturn.Item2);
            }
        }
        #endregion
    }



    /// <summary>
    /// Holds the settings of one save job; the setters and the constructor store the result of
    /// clone() on each value instead of the given reference.
    /// </summary>
    public class VideoSaverOption : IEquatable<VideoSaverOption>, ICloneable
    {
        string _path = "";
        ChannelSet _cameras = null;
        Scope _scope = null;
        int _selectedCamera = -1;
        Spot _lastSpot = null;
        List<PrivacyZoneInfo> _privacyZones = null;
        OSDWaterMark _watermark = null;
        OSDWaterMark _serviceWatermark = null;
        /// <summary>
        /// Starts with a default spec, so Spec is not null before a value is assigned.
        /// </summary>
        SaveVideoOption _spec = new SaveVideoOption();

        /// <summary>
        /// Two options match only when every field matches. Reference fields are compared with the
        /// equals helper and the camera index with ==.
        /// </summary>
        public bool Equals(VideoSaverOption opt)
        {
            return opt != null &&
                _cameras.equals(opt._cameras) &&
                _scope.equals(opt._scope) &&
                _path.equals(opt._path) &&
                _selectedCamera == opt._selectedCamera &&
                _lastSpot.equals(opt._lastSpot) &&
                _privacyZones.equals(opt._privacyZones) &&
                _watermark.equals(opt._watermark) &&
                _serviceWatermark.equals(opt._serviceWatermark) &&
                _spec.equals(opt._spec);
        }

        public object Clone()
        {
            // Passes the current fields to the constructor, which runs clone() on each of them
            // again.
            return new VideoSaverOption(_cameras, _scope, _path, _selectedCamera, _lastSpot, _spec, _privacyZones, _watermark, _serviceWatermark);
        }

        public ChannelSet Cameras { get { return _cameras; } set { _cameras = value.clone(); } }
        public Scope Scope { get { return _scope; } set { _scope = value.clone(); } }
        public string Path { get { return _path; } set { _path = value.clone(); } }
        /// <summary>
        /// The camera index goes through the read() and exchange() helpers rather than plain field
        /// access.
        /// </summary>
        public int SelectedCamera { get { return _selectedCamera.read(); } set { _selectedCamera.exchange(value); } }
        public Spot LastSpot { get { return _lastSpot; } set { _lastSpot = value.clone(); } }
        public List<PrivacyZoneInfo> PrivacyZones { get { return _privacyZones; } set { _privacyZones = value.clone(); } }
        public OSDWaterMark Watermark { get { return _watermark; } set { _watermark = value.clone(); } }
        public OSDWaterMark ServiceWatermark { get { return _serviceWatermark; } set { _serviceWatermark = value.clone(); } }
        public SaveVideoOption Spec { get { return _spec; } set { _spec = value.clone(); } }

        public VideoSaverOption(ChannelSet cameras, Scope scope, string path, int selectedCamera, Spot lastSpot, SaveVideoOption spec, List<PrivacyZoneInfo> privacyZones = null, OSDWaterMark watermark = null, OSDWaterMark serviceWatermark = null)
        {
            _cameras = cameras.clone();
            _scope = scope.clone();
            _path = path.clone();
            _selectedCamera = selectedCamera;
            _lastSpot = lastSpot.clone();
            _spec = spec.clone();
            _privacyZones = privacyZones.clone();
            _watermark = watermark.clone();
            _serviceWatermark = serviceWatermark.clone();
        }
        /// <summary>
        /// True when the scope starts and ends in different segments, e.g. Begin.SegmentId 3 and
        /// End.SegmentId 4. False when no scope is set.
        /// </summary>
        public bool HasMultipleSegments { get { return _scope != null && _scope.Begin.SegmentId != _scope.End.SegmentId; } }
    }


}
