/*
 * Carries the settings for one metadata write: target path, scope, starting spot, cameras and
 * maximum file size. The constructor calls clone() on each reference argument, and Clone builds a
 * new instance through that constructor, so cloning copies every value again. The property setters
 * store the given reference as is.
 */
using System;
using sdk;

namespace solnevo
{
    public class MetaDataWriterOption : ICloneable
    {
        private string _path = "";
        private Scope _scope = null;
        private Spot _originalBeginSpot = null;
        private ChannelSet _cameras = null;
        /// <summary>
        /// Passed unchanged to beginWritePrivacyMetaElements as the maximum file size; 0 when the
        /// caller gives none.
        /// </summary>
        private ulong _maxFileSize = 0;
        public MetaDataWriterOption(string path, Scope scope, Spot originalBeginSpot, ChannelSet cameras, ulong maxFileSize = 0) : base()
        {
            _path               = path.clone();
            _scope              = scope.clone();
            _originalBeginSpot  = originalBeginSpot.clone();
            _cameras            = cameras.clone();
            _maxFileSize        = maxFileSize;
        }
        public object Clone() => (MetaDataWriterOption)(new MetaDataWriterOption(_path, _scope, _originalBeginSpot, _cameras, _maxFileSize));
        public string Path
        {
            get => _path;
            set => _path = value;
        }

        public Scope Scope
        {
            get => _scope;
            set => _scope = value;
        }

        public Spot OriginalBeginSpot
        {
            get => _originalBeginSpot;
            set => _originalBeginSpot = value;
        }

        public ChannelSet Cameras
        {
            get => _cameras;
            set => _cameras = value;
        }

        public ulong MaxFileSize
        {
            get => _maxFileSize;
            set => _maxFileSize = value;
        }
    }
}
