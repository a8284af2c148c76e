using System;
using System.Collections.Generic;
using System.Linq;
using Tuple=System.Tuple<bool, int>;

namespace sdk
{
    /// <summary>
    /// Privacy metadata elements and their header look-ups by path, the frame loader and the
    /// encrypted-copy check: the members App's Clip, ClipFrameLoader, MetaDataReader, MetaDataWriter
    /// and PRIVACY_CAPS call. Elements go through the same write session and read position as the
    /// older numbered meta data calls of Storage.ClipData.
    /// </summary>
    public partial class Storage : SingletonSamplerBase<Storage>
    {
        public Tuple beginReadPrivacyMetaElements(bool locked = false)
        { return _la.access(beginReadPrivacyMetaElements, locked: locked); }

        /// <summary>
        /// Returns (success, error); reading starts at the first element.
        /// </summary>
        public Tuple beginReadPrivacyMetaElements()
        {
            var res = beginReadPrivacyMetaData();
            return new Tuple(res.Item1, res.Item3);
        }

        public ulong getPrivacyMetaElementLength(bool locked = false)
        { return _la.access(getPrivacyMetaElementLength, locked: locked); }

        /// <summary>
        /// Length in chars of the next element, without a terminator. 0 after the last element, the
        /// last error then telling the end (103) from a failure.
        /// </summary>
        public ulong getPrivacyMetaElementLength()
        {
            ulong res = 0;
            if (HasValidHandle)
                res = storage_getPrivacyMetaElementLength(_handle);
            return res;
        }

        /// <summary>
        /// Reads the next element into buf, 0-terminated, and moves on to the one after; buf must hold
        /// the length getPrivacyMetaElementLength gave plus one.
        /// </summary>
        public bool readPrivacyMetaElement(char[] buf)
        {
            bool res = false;
            if (HasValidHandle && buf != null)
                res = storage_readPrivacyMetaElement(_handle, buf, (uint)buf.Length);
            return res;
        }

        public Tuple endReadPrivacyMetaElements(bool locked = false)
        { return _la.access(endReadPrivacyMetaElements, locked: locked); }

        public Tuple endReadPrivacyMetaElements()
        {
            bool res = endReadPrivacyMetaData();
            return new Tuple(res, res ? 0 : getLastError());
        }

        public bool endReadPrivacyMetaData(bool locked = false)
        { return _la.access(endReadPrivacyMetaData, locked: locked); }

        public bool endReadPrivacyMetaData()
        {
            bool res = false;
            if (HasValidHandle)
                res = storage_endReadPrivacyMetaData(_handle);
            return res;
        }

        /// <summary>
        /// The clip file the next written elements belong to: a clip copy to that path takes them,
        /// and clip files already there are rewritten with them. Fails when its folder is missing.
        /// </summary>
        public bool setPrivacyMetaContextTargetFilePath(string path)
        {
            bool res = false;
            if (HasValidHandle)
                res = storage_setPrivacyMetaContextTargetFilePath(_handle, path);
            return res;
        }

        /// <summary>
        /// Starts a write of elements; maxFileSize bounds their total size (0: no bound).
        /// </summary>
        public bool beginWritePrivacyMetaElements(uint unitSize, ulong maxFileSize)
        {
            bool res = false;
            if (HasValidHandle)
                res = storage_beginWritePrivacyMetaElements(_handle, unitSize, maxFileSize);
            return res;
        }

        /// <summary>
        /// Appends one element; the text is taken up to its first '\0'.
        /// </summary>
        public bool writePrivacyMetaElement(string element)
        {
            return appendWritePrivacyMetaData(element, 0);
        }

        /// <summary>
        /// Returns (success, error) of committing the elements written since the begin.
        /// </summary>
        public Tuple endWritePrivacyMetaElements()
        {
            return endWritePrivacyMetaData();
        }

        /// <summary>
        /// Drops the elements written since the begin; returns (success, error).
        /// </summary>
        public Tuple cancelWritingPrivacyMetaElements()
        {
            bool res = false;
            int err = 0;
            if (HasValidHandle)
                res = storage_cancelWritingPrivacyMetaElements(_handle, ref err);
            return new Tuple(res, err);
        }

        /// <summary>
        /// Returns (true, 0) when the clip at path has privacy metadata that the revised password
        /// (reviseClipPassword) opens, else (false, error); on success path becomes the meta context.
        /// </summary>
        public Tuple checkMetaDataContainingStatus(string path, string password)
        {
            bool res = false;
            int err = 0;
            if (HasValidHandle)
                res = storage_checkMetaDataContainingStatus(_handle, path, password, ref err);
            return new Tuple(res, err);
        }

        /// <summary>
        /// Fills salt with the 32 salt chars of the metadata header of the clip being opened (or of
        /// the meta context); returns (success, error).
        /// </summary>
        public Tuple fetchSaltForPasswordRevision(char[] salt)
        {
            bool res = false;
            int err = 0;
            if (HasValidHandle && salt != null)
                res = storage_fetchSaltForPasswordRevision(_handle, salt, (uint)salt.Length, ref err);
            return new Tuple(res, err);
        }

        /// <summary>
        /// Static: whether the clip file at path holds privacy metadata; no password is needed.
        /// </summary>
        public static bool hasPrivacyMetaInfo(string path)
        { return storage_hasPrivacyMetaInfo(path); }

        /// <summary>
        /// Static: the metadata header version of the clip at path, or -1 (META_HEADER_VER.unknown)
        /// when it has none or the revised password does not open it.
        /// </summary>
        public static int checkMetaDataHeaderVersion(string path, string password)
        { return storage_checkMetaDataHeaderVersion(path, password); }

        /// <summary>
        /// Static: the features the metadata header of the clip at path requires; empty when there
        /// is no header or the password does not open it.
        /// </summary>
        public static List<int> checkMetaDataHeaderFeatures(string path, string password)
        {
            return intList((int[] buf, ref int count) => storage_checkMetaDataHeaderFeatures(path, password, buf, ref count));
        }

        /// <summary>
        /// Static: the header features this library reads (PRIVACY_CAPS.FEATURE).
        /// </summary>
        public static List<int> privacyMetaInfoHeaderFeatureCaps()
        {
            return intList((int[] buf, ref int count) => storage_getPrivacyMetaInfoHeaderFeatureCaps(buf, ref count));
        }

        private delegate bool FnIntList(int[] buf, ref int count);

        /// <summary>
        /// One call with 16 slots, and one more with the count it asked for when they did not fit.
        /// </summary>
        private static List<int> intList(FnIntList fn)
        {
            int[] buf = new int[16];
            int count = buf.Length;
            bool res = fn(buf, ref count);
            if (!res && count > buf.Length)
            {
                buf = new int[count];
                res = fn(buf, ref count);
            }
            return res ? buf.Take(count).ToList() : new List<int>();
        }

        public bool loadFrames(ChannelSet cameras, Scope scope, bool includeData, bool spotsOnly, bool locked = false)
        { return _la.access(loadFrames, cameras, scope, includeData, spotsOnly, locked: locked); }

        /// <summary>
        /// Loads the frames of the cameras within the scope (an end without a valid time is open) and
        /// returns when all went through CB_LOADED_FRAME_BEGUN, _BY_FRAME_LOADER, _ENDED, or with
        /// spotsOnly through the CB_LOADED_FRAME_SPOT ones. includeData puts the frame data in;
        /// setFrameLoaderIncludeData changes that while it runs. False when nothing is opened (last
        /// error 11) or when stopLoadingFrames stopped it (200).
        /// </summary>
        public bool loadFrames(ChannelSet cameras, Scope scope, bool includeData, bool spotsOnly)
        {
            bool res = false;
            if (HasValidHandle)
            {
                bool[] chs = cameras != null ? (bool[])cameras : null;
                SCOPE param = scope != null ? (SCOPE)scope : SCOPE.create();
                res = storage_loadFrames(_handle, chs, chs?.Length ?? 0, ref param, includeData, spotsOnly);
            }
            return res;
        }

        public bool pauseLoadingFrames()
        {
            bool res = false;
            if (HasValidHandle)
                res = storage_pauseLoadingFrames(_handle);
            return res;
        }

        public bool resumeLoadingFrames()
        {
            bool res = false;
            if (HasValidHandle)
                res = storage_resumeLoadingFrames(_handle);
            return res;
        }

        public bool stopLoadingFrames(bool wait, bool locked = false)
        { return _la.access(stopLoadingFrames, wait, locked: locked); }

        /// <summary>
        /// Stops a running loadFrames, waiting for its end when asked; false when nothing is opened.
        /// </summary>
        public bool stopLoadingFrames(bool wait)
        {
            bool res = false;
            if (HasValidHandle)
                res = storage_stopLoadingFrames(_handle, wait);
            return res;
        }

        public bool frameLoadingPaused()
        {
            bool res = false;
            if (HasValidHandle)
                res = storage_frameLoadingPaused(_handle);
            return res;
        }

        public bool setFrameLoaderIncludeData(bool include)
        {
            bool res = false;
            if (HasValidHandle)
                res = storage_setFrameLoaderIncludeData(_handle, include);
            return res;
        }

        public bool supportsEncryptionClipCopy(ChannelSet cameras, bool locked = false)
        { return _la.access(supportsEncryptionClipCopy, cameras, locked: locked); }

        /// <summary>
        /// True when a clip is opened and every given camera (at least one) is in it.
        /// </summary>
        public bool supportsEncryptionClipCopy(ChannelSet cameras)
        {
            bool res = false;
            if (HasValidHandle)
            {
                bool[] chs = cameras != null ? (bool[])cameras : null;
                res = chs != null && storage_supportsEncryptionClipCopy(_handle, chs, chs.Length);
            }
            return res;
        }
    }
}
