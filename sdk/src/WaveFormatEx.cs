/*
 * Describes an audio format as a fixed-layout record and builds mono or custom PCM formats whose
 * block size and byte rate are derived from the channel count, bit depth and sample rate. Equality
 * and hashing both rest on one combined hash of every field.
 */
using System;
using System.Runtime.InteropServices;

namespace sdk { 
    /// <summary>
    /// Sequential layout with no padding keeps the seven fields back to back in declared order, 18
    /// bytes in all.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct WAVEFORMATEX : System.IEquatable<WAVEFORMATEX>
    {
        public ushort wFormatTag;           /* format type */
        public ushort nChannels;            /* number of channels (i.e. mono, stereo...) */
        public uint nSamplesPerSec;       /* sample rate */
        public uint nAvgBytesPerSec;      /* for buffer estimation */
        public ushort nBlockAlign;          /* block size of data */
        public ushort wBitsPerSample;       /* Number of bits per sample of mono data */
        public ushort cbSize;               /* The count in bytes of the size of extra information (after cbSize) */

        public WAVEFORMATEX(ushort tag, ushort channels, uint sampleRate, uint avgBytesPerSec, ushort blockAlign, ushort bitsPerSample)
        {
            wFormatTag = tag;
            nChannels = channels;
            nSamplesPerSec = sampleRate;
            nAvgBytesPerSec = avgBytesPerSec;
            nBlockAlign = blockAlign;
            wBitsPerSample = bitsPerSample;
            // Zero means no extra format bytes follow the struct.
            cbSize = 0;
        }

        /// <summary>
        /// Fixed preset: one channel at 16 bits gives a block of 2 bytes, and 8000 samples per
        /// second gives 16000 bytes per second.
        /// </summary>
        public static WAVEFORMATEX create()
        {
            // 8 KHz
            int formatTag = WrapperAudioEngineWin32.WAVE_FORMAT_PCM;

            ushort channels = 1;
            ushort bitsPerSample = 16;
            ushort blockAlign = (ushort)(channels * bitsPerSample / 8);
            uint sampleRate = 8000;
            uint avgBytesPerSec = sampleRate * blockAlign;

            return new WAVEFORMATEX((ushort)formatTag, channels, sampleRate, avgBytesPerSec, blockAlign, bitsPerSample);
        }

        public static WAVEFORMATEX create(uint sampleRate, ushort chnls, ushort bps)
        {
            int formatTag = WrapperAudioEngineWin32.WAVE_FORMAT_PCM;

            ushort channels = chnls;
            ushort bitsPerSample = bps;
            // Bytes per frame across all channels, e.g. 2 channels × 16 bits / 8 = 4.
            ushort blockAlign = (ushort)(channels * bitsPerSample / 8);
            uint sSampleRate = sampleRate;
            // Byte rate is frames per second times frame size, e.g. 44100 × 4 = 176400.
            uint avgBytesPerSec = sampleRate * blockAlign;

            return new WAVEFORMATEX((ushort)formatTag, channels, sSampleRate, avgBytesPerSec, blockAlign, bitsPerSample);
        }


        // MARK: - Hashable Conformance

        public bool Equals(WAVEFORMATEX rhs)
        {
            // Two formats count as equal when their combined hashes match.
            return GetHashCode() == rhs.GetHashCode();
        }

        public static bool Equals(WAVEFORMATEX lhs, WAVEFORMATEX rhs)
        {
            return lhs.GetHashCode() == rhs.GetHashCode();
        }

        public override int GetHashCode()
        {
            // Starts from a zero seed and folds in each field in declared order, so every field,
            // cbSize included, affects the result.
            var h = Hash.combine((uint)0, (uint)wFormatTag);
            h = h.combine(nChannels);
            h = h.combine(nSamplesPerSec);
            h = h.combine(nAvgBytesPerSec);
            h = h.combine(nBlockAlign);
            h = h.combine(wBitsPerSample);
            return (int)h.combine(cbSize);
        }

        public static bool operator ==(WAVEFORMATEX lhs, WAVEFORMATEX rhs)
        {
            return lhs.Equals(rhs);
        }
        public static bool operator !=(WAVEFORMATEX lhs, WAVEFORMATEX rhs)
        {
            return !lhs.Equals(rhs);
        }
        public override bool Equals(object obj)
        {
            // Returns false for null or for any object that is not a boxed WAVEFORMATEX.
            return obj is WAVEFORMATEX && Equals((WAVEFORMATEX)obj);
        }
    }
}
