/*
 * Holds channel numbers as a HashSet of int and converts them to and from int, byte, bool and int
 * arrays, lists and PARAM_CHANNEL_SET. Every array form it produces is sorted ascending, and the
 * int and byte array forms are null rather than empty for an empty set. Intersection and the set
 * operators build their result from a copy, so neither operand changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace sdk
{
	public class ChannelSet : HashSet<int>, IEquatable<ChannelSet>, ICloneable
    {
	    public ChannelSet()
	    {
		    reset();
	    }

	    public static readonly ChannelSet Empty = new ChannelSet();

	    public static readonly ChannelSet All64 = new ChannelSet(Range.of(0, 64));

	    /// <summary>
	    /// Null or empty input becomes an empty array because the HashSet base constructor throws
	    /// ArgumentNullException on null, and the int[] cast of an empty set returns null.
	    /// </summary>
	    public ChannelSet(ChannelSet chs)
	    : base(chs == null || chs.Count == 0 ? new int[]{} : (int[])chs)
	    {
	    }

	    public ChannelSet(IEnumerable<int> enumarable)
	    : base(enumarable)
	    {
	    }

	    public ChannelSet(CAMERA_LIST p)
	    : base(CAMERA_LIST.toArray(p))
	    {
	    }

	    public ChannelSet(int begin, int end)
	    : base(Range.of(begin, end))
	    {
	    }

	    public ChannelSet(int element)
	    {
		    reset(element);
	    }

	    public ChannelSet(byte[] array)
		{
			reset(array);
	    }

	    public ChannelSet(bool[] array)
	    {
		    reset(array);
	    }

	    public void reset()
	    {
		    Clear();
	    }

	    public void reset(int element)
	    {
		    this.Clear();

		    if (element > -1)
		    this.Add(element);
	    }

	    public void reset(int[] array)
	    {
		    this.Clear();

		    if (array != null)
		    {
			    foreach (var elem in array)
			    {
				    if (elem > -1)
				    this.Add(elem);
			    }
		    }
	    }

	    public void reset(byte[] array)
	    {
		    this.Clear();

		    if (array != null)
		    {
				foreach (var elem in array)
				{
					if (elem > -1)
					this.Add((int)elem);
				}
		    }
	    }

	    /// <summary>
	    /// Each true entry adds its index, so [true, false, true] gives {0, 2}.
	    /// </summary>
	    public void reset(bool[] array)
	    {
		    Clear();

		    if (array != null)
		    {
			    for (var index = 0; index < array.Length; index++)
				    if (array[index])
				    this.Add(index);
		    }
	    }

	    /// <summary>
	    /// Returns the idx-th smallest member, e.g. at(1) of {5, 2, 9} is 5; a negative idx gives
	    /// -1, while an idx of Count or more makes ElementAt throw.
	    /// </summary>
	    public int at(int idx)
	    {
		    int ch = -1;

		    if (idx > -1)
			    ch = this.OrderBy(num => num).ElementAt(idx);

		    return ch;
	    }

	    /// <summary>
	    /// Copies rhs and intersects the copy with this set, so the result holds the members common
	    /// to both.
	    /// </summary>
	    public ChannelSet intersection(ChannelSet rhs)
	    {
		    var nset = new ChannelSet(rhs);
		    nset.IntersectWith(this);

		    return nset;
	    }

	    public bool IsEmpty => 0 == Count;

	    /// <summary>
	    /// Wraps a single channel only when CAMERA.valid accepts it; otherwise the conversion
	    /// yields null, not an empty set.
	    /// </summary>
	    public static implicit operator ChannelSet(int ch)
	    {
            return CAMERA.valid(ch) ? new ChannelSet(ch) : null;
	    }

	    /// <summary>
	    /// Reads the smallest channel; a null set gives -1.
	    /// </summary>
	    public static implicit operator int(ChannelSet chs)
	    {
            return chs?.at(0) ?? -1;
	    }

	    public static implicit operator ChannelSet(byte[] bytes)
	    {
		    return new ChannelSet(bytes);
	    }

	    public static implicit operator byte[](ChannelSet chs)
	    {
		    var bytes = chs.Count > 0 ? chs.Select(a => (byte)a).ToArray() : null;
		    if (bytes != null) Array.Sort(bytes);;

		    return bytes;
	    }

	    public static implicit operator ChannelSet(int[] integers)
	    {
		    return new ChannelSet((IEnumerable<int>)integers);
	    }

	    public static implicit operator int[](ChannelSet chs)
	    {
		    var integers = chs.Count > 0 ? new int[chs.Count] : null;
		    if (integers != null)
		    {
				chs.CopyTo(integers, 0);
			    Array.Sort(integers);
			}

		    return integers;
	    }

	    public static implicit operator List<int>(ChannelSet chs)
	    {
		    return new List<int>(chs.OrderBy(num => num));
	    }

	    public static implicit operator ChannelSet(bool[] booleans)
	    {
		    return new ChannelSet(booleans);
	    }

	    /// <summary>
	    /// The mask length is the largest member plus one, with true at each member, e.g. {1, 3}
	    /// gives [false, true, false, true]; an empty set gives null.
	    /// </summary>
	    public static implicit operator bool[](ChannelSet chs)
	    {
		    var booleans = chs.Count > 0 ? new bool[chs.OrderBy(num => num).Last() + 1] : null;

		    if (booleans != null)
		    {
			    for (var index = 0; index < booleans.Length; index++)
				    booleans[index] = chs.Contains(index);
		    }

		    return booleans;
	    }

	    /// <summary>
	    /// Both PARAM_CHANNEL_SET conversions go through the sorted int[] form, which is null for
	    /// an empty set.
	    /// </summary>
	    public static implicit operator ChannelSet(PARAM_CHANNEL_SET param)
	    {
		    return (ChannelSet) (int[]) param;
	    }

	    public static implicit operator PARAM_CHANNEL_SET(ChannelSet chs)
	    {
		    return (PARAM_CHANNEL_SET) (int[]) chs;
	    }

	    public int[] AsBaseOne
	    {
		    // The int[] cast returns null for an empty set, which reads as empty.
		    get { return ((int[])this ?? new int[0]).Select((a) => a + 1).ToArray(); }
		    // Subtracting one maps base-one numbers back, e.g. [1, 3] gives {0, 2}; a 0 becomes -1
		    // and reset(int[]) drops it, and null clears the set.
		    set { reset(value != null ? value.Select((a) => a - 1).ToArray() : null); }
	    }

	    /// <summary>
	    /// Lists members ascending, e.g. "2, 5, 9", or "Empty" when there are none.
	    /// </summary>
	    public override string ToString()
	    {
		    var arrString = "Empty";
		    if (Count > 0)
		    {
			    arrString = "";
			    var chs = (int[])this;

			    for (var i = 0; i < chs.Length; ++i)
			    {
				    arrString += $"{chs[i]:D}";
				    if (i < chs.Length - 1) arrString += ", ";
			    }
		    }

		    return $"{arrString}";
	    }

	    public bool Equals(ChannelSet other)
	    {
		    return SetEquals(other);
	    }

	    public object Clone()
	    {
		    return new ChannelSet(this);
	    }

	    /// <summary>
	    /// The + and | operators give the same union; - removes rhs members from a copy of lhs, and
	    /// ^ keeps members found in exactly one operand.
	    /// </summary>
	    public static ChannelSet operator +(ChannelSet lhs, ChannelSet rhs)
	    {
		    var nset = new ChannelSet(lhs);
		    nset.UnionWith(rhs);

		    return nset;
	    }

	    public static ChannelSet operator -(ChannelSet lhs, ChannelSet rhs)
	    {
		    var nset = new ChannelSet(lhs);
		    nset.ExceptWith(rhs);

		    return nset;
	    }

	    public static ChannelSet operator &(ChannelSet lhs, ChannelSet rhs)
	    {
		    var nset = new ChannelSet(lhs);
		    nset.IntersectWith(rhs);

		    return nset;
	    }

	    public static ChannelSet operator |(ChannelSet lhs, ChannelSet rhs)
	    {
		    var nset = new ChannelSet(lhs);
		    nset.UnionWith(rhs);

		    return nset;
	    }

	    public static ChannelSet operator ^(ChannelSet lhs, ChannelSet rhs)
	    {
		    var nset = new ChannelSet(lhs);
		    nset.SymmetricExceptWith(rhs);

		    return nset;
	    }
    }
}
