/*
 * Models one channel's selected stream indexes (ChannelStream) and a collection of such
 * per-channel entries (ChannelStreamSet), plus fixed-length array wrappers ARRAY_3 and ARRAY_4. A
 * ChannelStream keeps its channel in a field and its stream indexes as HashSet members. Equality,
 * hashing and ordering look only at the channel, so a ChannelStreamSet holds at most one entry per
 * channel and lookups match by channel whatever the streams. Streams travel as an 8-bit mask where
 * bit i marks stream i, and a ChannelStreamSet travels as a byte array indexed by channel holding
 * those masks. CompletelyEquals is the comparison that also checks streams.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace sdk
{
	public class ChannelStream : HashSet<int>, IEquatable<ChannelStream>, IComparable, IComparable<ChannelStream>, ICloneable
	{
		public ChannelStream()
		{
			reset();
		}

		public ChannelStream(int channel)
		{
			reset(channel);
		}

		public ChannelStream(ChannelStream other)
		{
			reset(other);
		}

		public ChannelStream(int channel, byte strm)
		{
			reset(channel, strm);
		}

		public ChannelStream(int channel, int strm)
		{
			reset(channel, strm);
		}

		public ChannelStream(int channel, int[] strms)
		{
			reset(channel, strms);
		}

		public ChannelStream(int channel, bool[] strms)
		{
			reset(channel, strms);
		}

		//consts
		public const int INVALID_CHANNEL = -1;
		public const int INVALID_STREAM_NUM = -1;
		/// <summary>
		/// Streams 0 through 7 fit the byte mask, one bit each.
		/// </summary>
		public const int MAX_STREAM_COUNT = 8;

		/// <summary>
		/// INVALID_CHANNEL marks an entry with no channel; Invalid and the parameterless
		/// constructor start that way.
		/// </summary>
		private int _channel;

		public static readonly ChannelStream Invalid = new ChannelStream();

		public void clear()
		{
			_channel = INVALID_CHANNEL;
			Clear();
		}

		public void reset()
		{
			clear();
		}

		/// <summary>
		/// A channel given alone selects stream 0 by default.
		/// </summary>
		public void reset(int channel)
		{
			clear();
			_channel = channel;
			Add(0);
		}

		public void reset(ChannelStream other)
		{
			clear();

			if (other != null)
			{
				_channel = other.Channel;
				foreach (var el in other) Add(el);
			}
		}

		/// <summary>
		/// Decodes the mask bit by bit, e.g. 0x05 gives streams {0, 2}; 0 leaves the channel with
		/// no streams.
		/// </summary>
		public void reset(int channel, byte strm)
		{
			clear();
			_channel = channel;

			if (strm != 0)
			{
				for (var index = 0; index < MAX_STREAM_COUNT; index++)
				{
					if ((strm & (1 << index)) != 0) this.Add(index);
				}
			}
		}

		/// <summary>
		/// Negative stream numbers leave the set empty; values of 8 or more are kept here, while
		/// resetStreams(int) leaves them out.
		/// </summary>
		public void reset(int channel, int strm)
		{
			clear();
			_channel = channel;

			if (strm > INVALID_STREAM_NUM)
			{
				this.Add(strm);
			}
		}

		/// <summary>
		/// Negative entries are skipped; duplicates collapse because the streams are a set.
		/// </summary>
		public void reset(int channel, int[] strms)
		{
			clear();
			_channel = channel;

			if (strms != null && strms.Length != 0)
			{
				foreach (var strm in strms)
				{
					if (strm > INVALID_STREAM_NUM)
					this.Add(strm);
				}
			}
		}

		public void reset(int channel, bool[] strms)
		{
			clear();
			_channel = channel;

			if (strms != null && strms.Length != 0)
			{
				for (var index = 0; index < strms.Length; index++)
				{
					if (strms[index])
					this.Add(index);
				}
			}
		}

		/// <summary>
		/// Clears streams only and keeps the channel, while clear() also sets it to
		/// INVALID_CHANNEL.
		/// </summary>
		public void clearStreams()
		{
			Clear();
		}

		public void resetStreams(byte strms)
		{
			clearStreams();

			if (strms > 0)
			{
				for (var index = 0; index < MAX_STREAM_COUNT; index++)
				{
					if ((strms & (1 << index)) != 0) this.Add(index);
				}
			}
		}

		public void resetStreams(int strm)
		{
			clearStreams();

			if (strm > INVALID_STREAM_NUM && strm < MAX_STREAM_COUNT)
			{
				this.Add(strm);
			}
		}

		/// <summary>
		/// Adds every value as given, with no range check.
		/// </summary>
		public void resetStreams(int[] strms)
		{
			clearStreams();
			if (strms != null && strms.Length != 0)
			{
				foreach (var strm in strms)
				{
					this.Add(strm);
				}
			}
		}

		public override bool Equals(object obj)
		{
			return obj is ChannelStream && Equals((ChannelStream) obj);
		}

		/// <summary>
		/// Compares channels only, so entries for one channel with different streams are equal.
		/// </summary>
		public bool Equals(ChannelStream other)
		{
			var ret = false;
			if (other != null)
			{
				ret = Channel.Equals(other.Channel);
			}

			return ret;
		}

		/// <summary>
		/// Two nulls give false, not true.
		/// </summary>
		public static bool Equals(ChannelStream lhs, ChannelStream rhs)
		{
			bool ret = false;
			if (lhs != null && rhs != null)
			{
				ret = ReferenceEquals(lhs, rhs);

				if (!ret) ret = lhs.Equals(rhs);
			}

			return ret;
		}

		public int CompareTo(object obj)
		{
			var rhs = (ChannelStream)obj;
			return CompareTo(rhs);
		}

		/// <summary>
		/// Orders by channel ascending and throws ArgumentException when either side is null or has
		/// channel -1, so sorting arrays of entries needs every compared channel set.
		/// </summary>
		public int CompareTo(ChannelStream cs)
		{
			var rhs = cs;
			if (rhs == null || Channel == INVALID_CHANNEL || rhs.Channel == INVALID_CHANNEL) throw new ArgumentException("comparing to invalid object");

			if (rhs.Channel > Channel) return -1;
			else if (rhs.Channel < Channel) return 1;
			else return 0;
		}

		//现阶段使用功能：加入hash集合判断重复项
		//方法：hash计算生成方法，只使用channel(放到字典中)
		public override int GetHashCode()
		{
			// Uses the channel only, so equal objects (same channel) hash alike.
			return _channel.GetHashCode();
		}

		/// <summary>
		/// Prints e.g. "Channel 3 Stream 0, 2", with "Empty" in place of the list when there are no
		/// streams.
		/// </summary>
		public override string ToString()
		{
			var arrString = "Empty";
			if (Count > 0)
			{
				arrString = "";
				var strms = (int[])this;

				for (var i = 0; i < strms.Length; ++i)
				{
					arrString += $"{strms[i]:D}";
					if (i < strms.Length - 1) arrString += ", ";
				}
			}

			return $"Channel {Channel} Stream {arrString}";
		}

		public object Clone()
		{
			return new ChannelStream(this);
		}

		public bool CompletelyEquals(object obj)
		{
			return CompletelyEquals((ChannelStream) obj);
		}

		/// <summary>
		/// Needs matching channels and identical stream indexes, e.g. channel 1 {0} and channel 1
		/// {0, 1} are Equals but not CompletelyEquals.
		/// </summary>
		public bool CompletelyEquals(ChannelStream other)
		{
			bool ret = other != null;

			if (ret)
			{
				ret = ReferenceEquals(this, other);
				if(!ret) ret = Channel.Equals(other.Channel) && SetEquals(other);
			}

			return ret;
		}

		/// <summary>
		/// Each set operator requires both sides on one channel and works on a copy of lhs, keeping
		/// its channel.
		/// </summary>
		public static ChannelStream operator +(ChannelStream lhs, ChannelStream rhs)
		{
			if (lhs.Channel != rhs.Channel)
			{
				throw new ArgumentException("operation valid among streams of same channel");
			}

			var nset = new ChannelStream(lhs);
			nset.UnionWith(rhs);

			return nset;
		}

		public static ChannelStream operator -(ChannelStream lhs, ChannelStream rhs)
		{
			if (lhs.Channel != rhs.Channel)
			{
				throw new ArgumentException("operation valid among streams of same channel");
			}

			var nset = new ChannelStream(lhs);
			nset.ExceptWith(rhs);

			return nset;
		}

		public static ChannelStream operator &(ChannelStream lhs, ChannelStream rhs)
		{
			if (lhs.Channel != rhs.Channel)
			{
				throw new ArgumentException("operation valid among streams of same channel");
			}

			var nset = new ChannelStream(lhs);
			nset.IntersectWith(rhs);

			return nset;
		}

		public static ChannelStream operator |(ChannelStream lhs, ChannelStream rhs)
		{
			if (lhs.Channel != rhs.Channel)
			{
				throw new ArgumentException("operation valid among streams of same channel");
			}

			var nset = new ChannelStream(lhs);
			nset.UnionWith(rhs);

			return nset;
		}

		public static ChannelStream operator ^(ChannelStream lhs, ChannelStream rhs)
		{
			if (lhs.Channel != rhs.Channel)
			{
				throw new ArgumentException("operation valid among streams of same channel");
			}

			var nset = new ChannelStream(lhs);
			nset.SymmetricExceptWith(rhs);

			return nset;
		}

		public static implicit operator ChannelStream(int channel)
		{
			return new ChannelStream(channel);
		}

		/// <summary>
		/// Sets bit i for each stream i from 0 to 7, e.g. streams {0, 2} give 5; other values and a
		/// null entry give no bits.
		/// </summary>
		public static implicit operator byte(ChannelStream cs)
		{
			byte strms = 0;

			if (cs != null && cs.Count > 0)
			{
				foreach (var strm in cs)
				{
					if (strm > INVALID_STREAM_NUM && strm < MAX_STREAM_COUNT)
					{
						strms |= (byte) (1 << strm);
					}
				}
			}

			return strms;
		}

		public static implicit operator int[](ChannelStream cs)
		{
			// Null when no streams, so ToString checks Count > 0 first and AsBaseOne reads null as empty.
			var strms = cs.Count > 0 ? new int[cs.Count] : null;
			if (strms != null)
			{
				cs.CopyTo(strms, 0);
				System.Array.Sort(strms);
			}

			return strms;
		}

		/// <summary>
		/// Length is the highest stream plus one with true at each stream, e.g. {0, 2} gives [true,
		/// false, true]; no streams gives null.
		/// </summary>
		public static implicit operator bool[](ChannelStream cs)
		{
			var strms = cs.Count > 0 ? new bool[cs.OrderBy(num => num).Last() + 1] : null;

			if (strms != null)
			{
				for (var index = 0; index < strms.Length; index++)
					strms[index] = cs.Contains(index);
			}

			return strms;
		}

		/// <summary>
		/// Get shifts each sorted stream up by one, e.g. {0, 2} gives [1, 3]; set shifts each value
		/// down by one and replaces the streams through resetStreams(int[]), and null clears them.
		/// </summary>
		public int[] AsBaseOne
		{
			get { return ((int[])this ?? new int[0]).Select((a) => a + 1).ToArray(); }
			set { resetStreams(value != null ? value.Select((a) => a - 1).ToArray() : null); }
		}

		//property
		public int Channel
		{
			get
			{
				return _channel;
			}
			set
			{
				_channel = value;
			}
		}

		public bool IsEmpty => 0 == Count;

		public bool IsInvalid => INVALID_CHANNEL == Channel;

		/// <summary>
		/// Accepts 0 through 7, the streams the byte mask can carry.
		/// </summary>
		public static bool IsValidStreamId(int streamNum)
		{
			return streamNum > INVALID_STREAM_NUM && streamNum < MAX_STREAM_COUNT;
		}
	}

	/// <summary>
	/// Because entries hash and compare by channel, Add ignores a second entry for a channel
	/// already present; change an entry's streams with setStreamAt instead.
	/// </summary>
	public class ChannelStreamSet : HashSet<ChannelStream>, IEquatable<ChannelStreamSet>
	{
		#region 构造&复制

		public ChannelStreamSet()
		{
			reset();
		}

		public ChannelStreamSet(int channel)
		{
			reset(channel);
		}

		public ChannelStreamSet(ChannelStream cs)
		{
			reset(cs);
		}

		public ChannelStreamSet(ChannelStreamSet css)
		{
			reset(css);
		}

		public ChannelStreamSet(ChannelSet chs)
		{
			reset(chs);
		}

		public ChannelStreamSet(byte[] param)
		{
			reset(param);
		}

		public void clear()
		{
			Clear();
		}

		public void reset()
		{
			clear();
		}

		/// <summary>
		/// Index is the channel and each byte its stream mask, so [1, 0, 6] gives channel 0 {0},
		/// channel 1 with no streams and channel 2 {1, 2}; every index gets an entry even when its
		/// mask is 0.
		/// </summary>
		public void reset(byte[] param)
		{
			clear();

			if (param != null && param.Length != 0)
			{
				for (var idx = 0; idx < param.Length; idx++)
				{
					var channel = idx;
					var strms = param[idx];
					this.Add(new ChannelStream(channel, strms));
				}
			}
		}

		public void reset(int channel)
		{
			clear();

			if (channel > -1)
				this.Add(new ChannelStream(channel));
		}

		/// <summary>
		/// Stores the caller's instance itself, while the set and array overloads add clones; a
		/// null or invalid entry leaves the set empty.
		/// </summary>
		public void reset(ChannelStream cs)
		{
			clear();

			if (cs != null && !cs.IsInvalid)
				this.Add(cs);
		}

		/// <summary>
		/// Each channel gets stream 0 through the one-argument ChannelStream constructor.
		/// </summary>
		public void reset(ChannelSet chs)
		{
			clear();

			if (chs != null && !chs.IsEmpty)
			{
				foreach (var channel in chs)
				{
					this.Add(new ChannelStream(channel));
				}
			}
		}

		public void reset(ChannelStreamSet css)
		{
			clear();

			if (css != null && css.Count > 0)
			{
				foreach (var item in css)
				{
					var cs = (ChannelStream) item.Clone();
					this.Add(cs);
				}
			}
		}

		public void reset(ChannelStream[] css)
		{
			clear();

			if (css != null && css.Length != 0)
			{
				foreach (var item in css)
				{
					var cs = (ChannelStream) item.Clone();
					this.Add(cs);
				}
			}
		}

		#endregion

		#region set/get stream

		/// <summary>
		/// Returns the entry for the channel, or null when none exists.
		/// </summary>
		public ChannelStream stream(int channel)
		{
			return this.Where(cs => cs.Channel == channel).FirstOrDefault();
		}

		public void setStreamAt(int channel, byte strms)
		{
			var cs = this.Where(x => x.Channel == channel).FirstOrDefault();

			if (cs != null && !cs.IsInvalid)
			{
				// The stored item is edited in place; its hash depends on the channel only, so
				// HashSet lookups still find it.
				cs.resetStreams(strms);
			}
		}

		/// <summary>
		/// Only stream numbers 0 through 7 are written; an absent channel stays absent rather than
		/// being added.
		/// </summary>
		public void setStreamAt(int channel, int strmNum)
		{
			var cs = this.Where(x => x.Channel == channel).FirstOrDefault();

			if (cs != null && !cs.IsInvalid && ChannelStream.IsValidStreamId(strmNum))
			{
				cs.resetStreams(strmNum);
			}
		}

		public void removeAt(int channel)
		{
			RemoveWhere(chStrm => chStrm.Channel == channel);
		}

		#endregion

		#region 重载 equals

		public override bool Equals(object obj)
		{
			return obj is ChannelStreamSet && Equals((ChannelStreamSet) obj);
		}

		/// <summary>
		/// SetEquals uses the entries' channel-only equality, so this compares channel lists and
		/// ignores streams.
		/// </summary>
		public bool Equals(ChannelStreamSet other)
		{
			if (other == null) return false;
			else return ReferenceEquals(this, other) ? true : SetEquals(other);
		}

		public bool CompletelyEquals(object obj)
		{
			return CompletelyEquals((ChannelStreamSet) obj);
		}

		/// <summary>
		/// Sorts both sides by channel, then compares each pair with
		/// ChannelStream.CompletelyEquals, so streams must match too; the count check comes first
		/// so the pairwise loop stays in bounds.
		/// </summary>
		public bool CompletelyEquals(ChannelStreamSet other)
		{
			bool ret = other != null;

			if (ret)
			{
				ret = ReferenceEquals(this, other);

				if (!ret)
				{
					ret = Count.Equals(other.Count);
					if (ret)
					{
						var lhsArr = (ChannelStream[])this;
						var rhsArr = (ChannelStream[])other;

						for (var i = 0; i < lhsArr.Length; ++i)
						{
							if (!lhsArr[i].CompletelyEquals(rhsArr[i]))
							{
								ret = false;
								break;
							}
						}
					}
				}
			}

			return ret;
		}

		public override int GetHashCode()
		{
			return (int)Hash.combine(0, this);
		}

		/// <summary>
		/// Probes with a fresh entry for the channel; since matching is by channel, its default
		/// stream 0 plays no part.
		/// </summary>
		public bool ContainsChannel(int channel)
		{
			return this.Contains(new ChannelStream(channel));
		}

		/// <summary>
		/// Superset and subset tests here, like Equals, look at channels only.
		/// </summary>
		public bool Contains(ChannelStreamSet other)
		{
			var ret = false;
			if (other != null)
			{
				ret = ReferenceEquals(this, other);
				if(!ret) ret = IsSupersetOf(other);
			}

			return ret;
		}

		public bool ContainedBy(ChannelStreamSet other)
		{
			var ret = false;
			if (other != null)
			{
				ret = ReferenceEquals(this, other);
				if(!ret) ret = IsSubsetOf(other);
			}

			return ret;
		}

		public override string ToString()
		{
			var arrString = "Empty";
			if (Count > 0)
			{
				arrString = "";
				var csArr = (ChannelStream[])this;

				for (var i = 0; i < csArr.Length; ++i)
				{
					var item = csArr[i];

					arrString += $"{item}";
					if (i < csArr.Length - 1) arrString += ", ";
				}
			}

			return arrString;
		}

		#endregion

		#region 类型转换

		/// <summary>
		/// Sorted by channel through CompareTo, so an entry with channel -1 makes the sort throw
		/// once it is compared; an empty or null set gives null.
		/// </summary>
		public static implicit operator ChannelStream[](ChannelStreamSet css)
		{
			ChannelStream[] source = css != null && !css.IsEmpty ? css.Select (a => a).ToArray () : null;
			if (source != null) Array.Sort (source);

			return source;
		}

		/// <summary>
		/// Sizes the array by the highest channel plus one and writes each entry's mask at its
		/// channel, e.g. channel 0 {0} and channel 2 {1} give [1, 0, 2]; missing channels stay 0.
		/// </summary>
		public static implicit operator byte[](ChannelStreamSet css)
		{
			byte[] param = null;
			ChannelStream[] source = css != null && css.Count > 0 ? css.Select(a => a).ToArray() : null;
			if (source != null && source.Length != 0)
			{
				//确定channel个数
				Array.Sort(source);
				int channel_count = source[source.Length - 1].Channel;
				if (channel_count > -1)
				{
					param = new byte[channel_count + 1];
					for (var i = 0; i < source.Length; ++i)
					{
						var channelStream = source[i];
						param[channelStream.Channel] = (byte) channelStream;
					}
				}
			}

			return param;
		}

		/// <summary>
		/// Only valid entries with at least one stream contribute their channel.
		/// </summary>
		public static implicit operator ChannelSet(ChannelStreamSet css)
		{
			var chset = new ChannelSet();

			if (css != null)
			{
				foreach (var cs in css)
				{
					if (!cs.IsInvalid && !cs.IsEmpty)
					chset.Add(cs.Channel);
				}
			}

			return chset;
		}

		//隐性
		public static implicit operator ChannelStreamSet(ChannelSet chs)
		{
			return new ChannelStreamSet(chs);
		}

		public bool IsEmpty => 0 == Count;

		#endregion
	}

	/// <summary>
	/// Wraps exactly three values in an array; the T[] conversion returns that same array, not a
	/// copy, and a struct made with the default constructor holds a null array.
	/// </summary>
	public struct ARRAY_3<T> where T : new()
	{
		public T[] array;

		//获取一个0，0，0的struct
		public static ARRAY_3<T> create()
		{
			return new ARRAY_3<T>(default(T), default(T), default(T));
		}

		public ARRAY_3(T e1, T e2, T e3)
		{
			array = new T[] {e1, e2, e3};
		}

		public static implicit operator T[](ARRAY_3<T> p)
		{
			return p.array;
		}

		/// <summary>
		/// Rejects null with ArgumentNullException and any length other than 3 with
		/// ArgumentException, then copies the elements into a fresh array.
		/// </summary>
		public static implicit operator ARRAY_3<T>(T[] a)
		{
			var arr = ARRAY_3<T>.create();

			if (a == null) { throw new System.ArgumentNullException(); }
			else if (a.Length != 3) { throw new System.ArgumentException(); }
			else
			{
				arr.array[0] = a[0];
				arr.array[1] = a[1];
				arr.array[2] = a[2];
			}

			return arr;
		}
	}

	/// <summary>
	/// Works as ARRAY_3 does, with four elements and a length check of 4.
	/// </summary>
	public struct ARRAY_4<T> where T : new()
	{
		public T[] array;

		//获取一个0，0，0，0的struct
		public static ARRAY_4<T> create()
		{
			return new ARRAY_4<T>(default(T), default(T), default(T), default(T));
		}

		public ARRAY_4(T e1, T e2, T e3, T e4)
		{
			array = new T[] {e1, e2, e3, e4};
		}

		public static implicit operator T[](ARRAY_4<T> p)
		{
			return p.array;
		}

		public static implicit operator ARRAY_4<T>(T[] a)
		{
			var arr = ARRAY_4<T>.create();

			if (a == null) { throw new System.ArgumentNullException(); }
			else if (a.Length != 4) { throw new System.ArgumentException(); }
			else
			{
				arr.array[0] = a[0];
				arr.array[1] = a[1];
				arr.array[2] = a[2];
				arr.array[3] = a[3];
			}

			return arr;
		}
	}
}
