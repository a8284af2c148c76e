using System;

namespace solnevo
{
    /// <summary>
    /// The encoding choices of a video export, as ClipCopyWindow collects them (PARAM_SAVE_VIDEO is
    /// its native form): codec and codec base, resolution (width &lt;&lt; 16 | height), aspect ratio,
    /// bitrate, key frame interval, quality, the file size limit in MiB and whether it splits the
    /// output or ends it, audio, and the preview window.
    /// </summary>
    public class SaveVideoOption : IEquatable<SaveVideoOption>, ICloneable
    {
        public int Codec { get; set; }
        public int CodecBase { get; set; }
        public uint Resolution { get; set; }
        public int AspectRatio { get; set; }
        public bool Interpolation { get; set; }
        public int Bitrate { get; set; }
        public int KeyInterval { get; set; }
        public int Quality { get; set; }
        public int MaxFileSize { get; set; }
        public bool FileSplit { get; set; }
        public bool FileLimit { get; set; }
        public bool IncludeAudio { get; set; }
        public IntPtr ParentHandle { get; set; }
        public bool UsePreview { get; set; }

        public SaveVideoOption()
        {
        }

        public bool Equals(SaveVideoOption o)
        {
            return o != null && Codec == o.Codec && CodecBase == o.CodecBase && Resolution == o.Resolution && AspectRatio == o.AspectRatio &&
                Interpolation == o.Interpolation && Bitrate == o.Bitrate && KeyInterval == o.KeyInterval && Quality == o.Quality &&
                MaxFileSize == o.MaxFileSize && FileSplit == o.FileSplit && FileLimit == o.FileLimit && IncludeAudio == o.IncludeAudio &&
                ParentHandle == o.ParentHandle && UsePreview == o.UsePreview;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SaveVideoOption);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Codec, CodecBase, Resolution, Bitrate, MaxFileSize, FileSplit, FileLimit);
        }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
