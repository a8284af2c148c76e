/*
 * Wraps the SCOPE structure as a class holding a begin and an end Spot, with range tests for
 * spots, times and nested scopes. Both ends are inclusive, and each test returns false for an
 * invalid argument. ScopeExtension adds a null-safe validity check and reversed in_ checks that
 * ask the enclosing scope whether it contains the receiver.
 */
using System;
using System.Runtime.InteropServices;

namespace sdk
{
    [ComVisible(false)]
    public class Scope : ICloneable, IEquatable<Scope>
    {
        #region Field

        private SCOPE _value;

        #endregion

        #region Constructor and Deconstructor

        public Scope()
        {
            _value = SCOPE.create();
        }

        public Scope(Scope scope)
        {
            // A null source falls back to a freshly created SCOPE rather than throwing.
            _value = scope != null ? scope._value : SCOPE.create();
        }

        public Scope(ref SCOPE scope)
        {
            _value = scope;
        }

        public Scope(Spot begin, Spot end)
        {
            _value = new SCOPE(begin, end);
        }

        #endregion

        #region Public Property

        public Spot Begin
        {
            get { return new Spot(ref _value._begin); }
            set { _value._begin = value; }
        }
        public Spot End
        {
            get { return new Spot(ref _value._end); }
            set { _value._end = value; }
        }
        public bool Valid
        {
            get { return _value.Valid; }
        }

        #endregion

        #region Operator Overloading

        public static implicit operator SCOPE(Scope scope)
        {
            // Reads the field directly, so converting a null Scope throws NullReferenceException.
            return scope._value;
        }

        public static implicit operator Scope(SCOPE value)
        {
            return new Scope(ref value);
        }

        #endregion

        #region Methods

        public bool contains(Spot spot)
        {
            if (!spot.valid())
                return false;

            // Inclusive on both ends, so a spot equal to Begin or End counts as contained.
            return Begin <= spot && spot <= End;
        }

        public bool contains(Time time)
        {
            if (!time.valid())
                return false;

            // Compares only the Time parts of Begin and End.
            return Begin.Time <= time && time <= End.Time;
        }

        public bool contains(Scope scope)
        {
            if (!scope.valid())
                return false;

            // True only when the other scope lies within this one, ends included; an overlap alone
            // is not enough.
            return Begin <= scope.Begin && scope.End <= End;
        }

        public override string ToString()
        {
            return string.Format("{0} ~ {1}", Begin, End);
        }

        #endregion

        #region Interface Implementation (ICloneable)

        public object Clone()
        {
            return new Scope(this);
        }

        #endregion

        #region Interface Implementation (IEqualtable)

        public bool Equals(Scope scope)
        {
            // Compares both ends through Spot.equals; a null scope is never equal.
            return (scope != null) && (scope.Begin.equals(Begin)) && (scope.End.equals(End));
        }

        #endregion
    }

    public static class ScopeExtension
    {
        #region Extension Methods

        public static bool valid(this Scope s)
        {
            return s?.Valid == true;
        }

        /// <summary>
        /// Reads as "receiver in other": other must be non-null and must contain the receiver,
        /// otherwise the result is false.
        /// </summary>
        public static bool in_(this Scope scope, Scope other)
        {
            return other?.contains(scope) == true;
        }

        public static bool in_(this Spot spot, Scope other)
        {
            return other?.contains(spot) == true;
        }

        public static bool in_(this Time time, Scope other)
        {
            return other?.contains(time) == true;
        }

        #endregion
    }
}
