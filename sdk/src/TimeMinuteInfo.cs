/*
 * Expands one hour of per-minute recording flags for up to 64 channels into nested dictionaries
 * keyed by channel and then minute, and packs them back into a flat array. reset fills the
 * dictionaries only for channels in the channel set and only with values that RECORD_TYPE.Valid
 * accepts. recType looks up one channel at a time within the same hour. MinuteCamInfos writes 0
 * for any missing entry.
 */
namespace sdk
{
   using System;
   using System.Collections.Generic;

   public class TimeMinuteInfo : DisposableBase
   {
      public TimeMinuteInfo()
      {
         PARAMS_TIMEMINUTEINFO param = PARAMS_TIMEMINUTEINFO.create();
         reset(ref param);
      }
      public TimeMinuteInfo(ref PARAMS_TIMEMINUTEINFO param)
      {
         reset(ref param);
      }

      public void reset(ref PARAMS_TIMEMINUTEINFO param)
      {
         reset(param._segmentId, param._dateHour, param._channels, param._minuteCamInfos);
      }

      public void reset(uint segmentId, long dateHour, bool[] channels, int[] mci)
      {
         _segmentId = segmentId;
         _dateHour = new Time((ulong)dateHour);
         _channels = new ChannelSet(channels);
         // Each reset builds a new container, so entries from a previous reset do not survive.
         _container = new Dictionary<int, Dictionary<int, RECORD_TYPE>>();
         if (_container != null)
         {
            // initial container
            if (_channels.IsEmpty == false)
            {
               foreach (int ch in _channels)
               {
                  _container.Add(ch, new Dictionary<int, RECORD_TYPE>());
               }
            }
            // determine whether channel's setting or not.
            if (mci != null && mci.Length == 64 * 60)
            {
               // The flat array holds 60 minute slots per channel, so channel 2 minute 5 sits at
               // index 2 * 60 + 5 = 125; channels absent from the channel set are skipped.
               for (int i = 0; i < 64; i++)
               {
                  Dictionary<int, RECORD_TYPE> rec = null;
                  if (_container.TryGetValue(i, out rec))
                  {
                     for (int j = 0; j < 60; j++)
                     {
                        int value = mci[i * 60 + j];
                        if (RECORD_TYPE.Valid(value))
                        {
                           rec.Add(j, (RECORD_TYPE)value);
                        }
                     }
                  }
               }
            }
            else
            {
               // An mci that is null or not exactly 3840 entries long is rejected, after the
               // channel dictionaries have already been replaced.
               throw new ArgumentException();
            }
         }
      }

      public int[] MinuteCamInfos
      {
         get
         {
            int[] mci = new int[64 * 60];
            for (int i = 0; i < 64; i++)
            {
               bool ch = _container.ContainsKey(i);
               for (int j = 0; j < 60; j++)
               {
                  // Channels outside the set, minutes with no entry and values dropped by
                  // RECORD_TYPE.Valid all come out as 0 here.
                  int flag = 0;
                  Dictionary<int, RECORD_TYPE> rt = null;
                  RECORD_TYPE r = RECORD_TYPE.INVALID;
                  if (ch == true && _container.TryGetValue(i, out rt) && rt != null && rt.Count > 0 && rt.TryGetValue(j, out r))
                  {
                     flag = (int)r;
                  }
                  mci[i * 60 + j] = flag;
               }
            }

            return mci;
         }
      }

      public uint SegmentId
      {
         get { return _segmentId; }
      }

      public Time DateHour
      {
         get { return _dateHour; }
      }

      public ChannelSet Channels
      {
         get { return _channels; }
      }

      public RECORD_TYPE recType(int ch, Time time)
      {
         RECORD_TYPE rec = RECORD_TYPE.INVALID;
         // An unknown channel or an invalid time returns INVALID without touching the container.
         if (_channels.Contains(ch) == true && time.Valid == true)
         {
            Time dh = _dateHour;
            // The time must fall in the same year, month, day and hour as DateHour, and only the
            // minute selects the slot; 10:59 inside that hour is looked up, but 11:00 returns
            // INVALID.
            if (dh.Year == time.Year && dh.Month == time.Month && dh.Day == time.Day && dh.Hour == time.Hour && Time.ValidMinute(time.Minute))
            {
               int min = time.Minute;
               Dictionary<int, RECORD_TYPE> rt;
               RECORD_TYPE found;
               if (_container.TryGetValue(ch, out rt) && rt.TryGetValue(min, out found))
               {
                  rec = found;
               }
            }
         }

         return rec;
      }

      /* convert value */
      public static implicit operator PARAMS_TIMEMINUTEINFO(TimeMinuteInfo tmi)
      {
         return new PARAMS_TIMEMINUTEINFO(tmi.SegmentId, (int)(UInt64)tmi.DateHour, (bool[])tmi.Channels, tmi.MinuteCamInfos);
      }

      public static implicit operator TimeMinuteInfo(PARAMS_TIMEMINUTEINFO param)
      {
         return new TimeMinuteInfo(ref param);
      }

      private uint _segmentId;
      private Time _dateHour;
      private ChannelSet _channels;
      private Dictionary<int, Dictionary<int, RECORD_TYPE>> _container;
      private PARAMS_TIMEMINUTEINFO _param;
   }
}
