/*
 * Models an inclusive range of integer indices from begin to end, which counts as valid only while
 * begin does not exceed end. Ordering looks only at begin, while equality and hashing use both
 * ends, so two ranges with the same begin but different ends compare as 0 yet are not Equal. Begin
 * and End stay publicly settable, so Count, Valid and the contains checks work from the current
 * fields on each call.
 */
using System;
using System.Collections.Generic;

namespace sdk
{
    /** 
	 * 配列の範囲を表すクラス
	 * Begin, Endプロパティを外部から書き換えても問題ないように、毎回Valid()検査
	 */
    public class IndexRange : IComparable<IndexRange>, IComparable, IEquatable<IndexRange>
    {
        private int _begin=-1, _end=-1;

        /// <summary>
        /// Yields -1~-1; since -1 &lt;= -1, Valid reports true and Count gives 1.
        /// </summary>
        public IndexRange() : this(-1, -1) { }
        /// <summary>
        /// Single-index range, e.g. 7 becomes 7~7 with Count 1.
        /// </summary>
        public IndexRange(int idx) : this(idx, idx) { }
        public IndexRange(int begin, int end) 
        {
            _begin = begin;
            _end = end;
        }
        public IndexRange(Tuple<int,int> tup) : this(tup.Item1, tup.Item2) {}

        #region IComparable<IndexRange>

        public int CompareTo( IndexRange other )
        {
            // Null is rejected by throwing, unlike Equals, which returns false for null.
            if( other == null ) { throw new ArgumentNullException(); }

            if( _begin < other._begin ) { return -1; }
            else if( _begin > other._begin ) { return 1; }
            return 0;
        }

        #endregion
        #region IEquatable<IndexRange>

        public bool Equals( IndexRange other )
        {
            return ( other != null ) && ( _begin == other._begin && _end == other._end );
        }

        #endregion
        #region IComparable and Equatable

        public int CompareTo( object other ) { return this.CompareTo( (IndexRange)other ); }
        /// <summary>
        /// A non-IndexRange object turns into null through as, so Equals returns false instead of
        /// throwing.
        /// </summary>
        public override bool Equals( object obj ) { return this.Equals(obj as IndexRange); }
        public override int GetHashCode()
        {
            // Both fields feed the hash, so setting Begin or End after the range is put in a
            // hashed collection changes its hash.
            return (int)Hash.combine( 0, _begin ).combine( _end );
        }
        public override string ToString()
        {
            return string.Format( "{0:D}~{1:D}", _begin, _end );
        }

        #endregion

        #region properties

        public int Count
        {
            get { return this.count(); }
        }
        public int Begin    // beginのvalidは、状態として常に外部からRangeを書き換え得るため
        {
            get { return _begin; }
            set { _begin = value; }
        }
        public int End
        {
            get { return _end; }
            set { _end = value; }
        }
        public bool Valid
        {
            get { return _begin <= _end; }
        }

        #endregion
        #region methods

        public int count()
        {
            if( !this.Valid )
            {
                return 0;
            }
            // Inclusive count: 3~5 gives 5 - 3 + 1 = 3.
            return _end - _begin + 1;
        }
        public bool contains( int idx )
        {
            return INDEX.valid( idx, _begin, _end );
        }
        public bool contains( IndexRange other )
        {
            if( other == null ) { return false; }
            // Only this range must be valid; other is judged purely by whether its ends lie within
            // ours.
            return this.Valid && ( _begin<=other._begin && _end>=other._end );
        }
        public bool intersects( IndexRange other )
        {
            if( other == null ) { return false; }
            // The third test, other.contains(_begin), is what catches other enclosing this range,
            // since then neither end of other falls inside this one.
            return this.contains( other._begin ) || this.contains( other._end ) || other.contains( _begin );
        }
        public IndexRange join( IndexRange other )
        {
            if( !this.intersects( other ) )
            {
                // Ranges that do not intersect yield null, so callers must check the result.
                return null;
            }
            else
            {
                // The result is a new object; neither input is changed.
                return new IndexRange( MinMax.min( _begin, other._begin ), MinMax.max( _end, other._end ) );
            }
        }

        #endregion

        #region comparers

        /// <summary>
        /// Orders by Begin only, matching CompareTo; a null argument throws.
        /// </summary>
        public class BeginComparer : IComparer<IndexRange>
        {
            public int Compare( IndexRange x, IndexRange y )
            {
                if( x == null || y == null )
                {
                    throw new System.ArgumentNullException();
                }
                else if( x.Begin < y.Begin ) { return -1; }
                else if( x.Begin > y.Begin ) { return 1; }
                return 0;
            }
        }
        /// <summary>
        /// Orders by End only, for sorting ranges by where they finish; a null argument throws.
        /// </summary>
        public class EndComparer : IComparer<IndexRange>
        {
            public int Compare( IndexRange x, IndexRange y )
            {
                if( x == null || y == null )
                {
                    throw new System.ArgumentNullException();
                }
                else if( x.End < y.End ) { return -1; }
                else if( x.End > y.End ) { return 1; }
                return 0;
            }
        }

        #endregion

        #region operators

        /// <summary>
        /// Lets an int be passed wherever an IndexRange is expected, as a one-index range.
        /// </summary>
        public static implicit operator IndexRange( int idx )
        {
            return new IndexRange( idx );
        }

        #endregion
    }
}
