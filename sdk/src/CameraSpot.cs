using System;
using System.Linq;

namespace sdk
{
    /// <summary>A camera-spot.
    /// </summary>
    public class CameraSpot : IComparable<CameraSpot>, IComparable,
        IEquatable<CameraSpot>, ICloneable
    {
        /// <summary>The invalid camera-spot.</summary>
        public static readonly CameraSpot Invalid = new CameraSpot();

        /// <summary>The camera for this spot in a video.</summary>
        protected int _camera;

        /// <summary>The spot.</summary>
        protected Spot _spot;

        /// <summary>Default constructor for an invalid camera-spot.</summary>
        public CameraSpot()
            : this((CameraSpot)null)
        {
        }

        /// <summary>Copy constructor.</summary>
        /// <remarks>Copies from invalid if <paramref name="cs"/> is null or
        /// invalid.</remarks>
        /// <param name="cs">Another camera-spot; if <c>null</c> or
        /// invalid, same as default.</param>
        public CameraSpot(CameraSpot cs = null)
            : this(cs?.Camera ?? -1, cs?.Spot)
        {
        }

        /// <summary>Value constructor.</summary>
        /// <remarks>If <paramref name="spot"/> is <c>null</c>, clears
        /// segment-id and time to invalid.
        /// </remarks>
        /// <param name="camera">The camera.</param>
        /// <param name="spot">The camera-local spot.</param>
        public CameraSpot(int camera, Spot spot)
        {
            set(camera, (Spot)spot?.Clone() ?? new Spot());
        }

        /// <summary>Setter.</summary>
        /// <param name="camera">The new camera.</param>
        /// <param name="spot">The new spot.</param>
        public void set(int camera, Spot spot)
        {
            // The spot is stored as given, not cloned, so the caller and this camera-spot share
            // one Spot. Only the constructors clone before calling here.
            _camera = camera;
            // Nothing here checks validity or null. A null spot makes Valid throw later, because
            // valid reads spot.Time.
            _spot = spot;
        }

        /// <summary>Test for valid camera.</summary>
        /// <param name="camera">The camera index.</param>
        /// <returns>True, if the index is valid.</returns>
        public static bool validCamera(int camera)
        {
            return CAMERA.valid(camera);
        }

        /// <summary>Test for valid spot.</summary>
        /// <param name="spot">The spot.</param>
        /// <returns>True, if its value is valid.</returns>
        public static bool valid(Spot spot)
        {
            // Both parts must hold: the time must be valid, and the segment id must differ from
            // the one in Spot.Invalid. The spot must not be null.
            return spot.Time.Valid && (spot.SegmentId != Spot.Invalid.SegmentId);
        }

        #region IComparable<CameraSpot> Members

        /// <summary>Comparison for ordering by spot.</summary>
        /// <remarks>Breaks ties on camera index. Throws unless both are
        /// valid cameras.</remarks>
        /// <param name="other">Another camera-spot.</param>
        /// <returns>Number less than, equal to, or greater than zero if this
        /// camera-spot is less than, equal to, or greater than the
        /// other.</returns>
        public int CompareTo(CameraSpot other)
        {
            int ret = 0;

            if (((object)other) != null)
            {
                if (Valid && other.Valid)
                {
                    // Position comes first. The camera only decides ties, so camera 2 at an
                    // earlier spot sorts before camera 1 at a later one.
                    ret = _spot < other._spot ? -1 : _spot > other._spot ? 1 : 0;
                    if (ret == 0)
                    {
                        // For the same spot, camera 1 against camera 2 gives -1 and camera 2
                        // against camera 1 gives 1.
                        ret = _camera < other._camera ? -1 : _camera > other._camera ? 1 : 0;
                    }
                }
                else
                {
                    // Validity is required on both sides, so sorting a collection that holds any
                    // invalid entry, including Invalid itself, throws.
                    throw new ArgumentException();
                }
            }
            else
            {
                throw new ArgumentNullException();
            }
            return ret;
        }

        #endregion

        #region IComparable Members

        /// <summary>Comparison for ordering by spot.</summary>
        /// <remarks>Breaks ties on camera index. Throws unless both are
        /// valid cameras.</remarks>
        /// <param name="other">Another camera-spot.</param>
        /// <returns>Number less than, equal to, or greater than zero if this
        /// camera-spot is less than, equal to, or greater than the
        /// other.</returns>
        public int CompareTo(object other)
        {
            // A null argument casts to null and reaches ArgumentNullException. Any other type
            // fails the cast with InvalidCastException.
            return CompareTo((CameraSpot)other);
        }

        #endregion

        #region IEquatable<CameraSpot> Members

        /// <summary>Test for equality with the given camera-spot.</summary>
        /// <param name="other">The other camera-spot.</param>
        /// <returns>True if the other is not null and the terms are
        /// equal.</returns>
        public bool Equals(CameraSpot other)
        {
            // Equality does not require validity, so two invalid camera-spots with the same terms
            // are equal even though they cannot be compared.
            return (((object)other) != null) &&
                _camera == other._camera &&
                _spot == other._spot
                ;
        }

        #endregion

        #region Object Members

        /// <summary>Test for equality with the given object.</summary>
        /// <param name="obj">The other camera-spot.</param>
        /// <returns>True if other is camera-spot and the terms are equal.
        /// </returns>
        public override bool Equals(object obj)
        {
            // The as operator yields null for any other type, so such objects are never equal.
            return Equals(obj as CameraSpot);
        }

        /// <summary>Hash code.</summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode()
        {
            // The hash uses the same two terms that Equals compares, so equal values hash alike.
            // Mutating the shared Spot changes the hash.
            return (int)Hash.combine(0, _camera).combine(_spot);
        }

        #endregion

        #region Relational operators on camera-spot

        /// <summary>Less than comparison on camera-spot.</summary>
        /// <param name="lhs">Left-hand side.</param>
        /// <param name="rhs">Right-hand side.</param>
        /// <returns>True if CompareTo is -1.</returns>
        /// <exception cref="ArgumentNullException">If either is null.</exception>
        /// <seealso cref="CompareTo(CameraSpot)"/>
        public static bool operator <(
            CameraSpot lhs, CameraSpot rhs)
        {
            if (((object)lhs) == null || ((object)rhs) == null)
            {
                throw new ArgumentNullException();
            }
            else
            {
                // This relies on CompareTo returning exactly -1, 0 or 1, which it does. Returning
                // differences would break this test.
                return lhs.CompareTo(rhs) == -1;
            }
        }

        /// <summary>More than camera-spot.</summary>
        /// <param name="lhs">Left-hand side.</param>
        /// <param name="rhs">Right-hand side.</param>
        /// <returns>True if CompareTo is +1.</returns>
        /// <exception cref="ArgumentNullException">If either is null.</exception>
        /// <seealso cref="CompareTo(CameraSpot)"/>
        public static bool operator >(
            CameraSpot lhs, CameraSpot rhs)
        {
            if (((object)lhs) == null || ((object)rhs) == null)
            {
                throw new ArgumentNullException();
            }
            else
            {
                // The same exact-value reliance applies here as in the less-than operator.
                return lhs.CompareTo(rhs) == 1;
            }
        }

        /// <summary>Greater than or equal comparison on Spot.</summary>
        /// <param name="lhs">Left-hand side.</param>
        /// <param name="rhs">Right-hand side.</param>
        /// <returns>True if not less than.</returns>
        /// <exception cref="ArgumentNullException">If either is null.</exception>
        /// <seealso cref="CompareTo(CameraSpot)"/>
        public static bool operator >=(
            CameraSpot lhs, CameraSpot rhs)
        {
            // Null and invalid arguments throw through the less-than operator. For equal values
            // both this and the less-or-equal operator are true.
            return !(lhs < rhs);
        }

        /// <summary>Less than or equal comparison on Spot.</summary>
        /// <param name="lhs">Left-hand side.</param>
        /// <param name="rhs">Right-hand side.</param>
        /// <returns>True if not more than.</returns>
        /// <exception cref="ArgumentNullException">If either is null.</exception>
        /// <seealso cref="CompareTo(CameraSpot)"/>
        public static bool operator <=(
            CameraSpot lhs, CameraSpot rhs)
        {
            return !(lhs > rhs);
        }

        /// <summary>Equal on camera-spot.</summary>
        /// <param name="lhs">Left-hand side.</param>
        /// <param name="rhs">Right-hand side.</param>
        /// <returns>True if equal.</returns>
        public static bool operator ==(
            CameraSpot lhs, CameraSpot rhs)
        {
            bool ret = false;
            if (((object)lhs) != null && ((object)rhs) != null)
            {
                ret = lhs.Equals(rhs);
            }
            else
            {
                // Two nulls are equal, and a null is never equal to an instance.
                ret = (((object)lhs) == null) && (((object)rhs) == null);
            }

            return ret;
        }

        /// <summary>Not equal on camera-spot.</summary>
        /// <param name="lhs">Left-hand side.</param>
        /// <param name="rhs">Right-hand side.</param>
        /// <returns>True if not equal.</returns>
        /// <seealso cref="operator ==(CameraSpot, CameraSpot)"/>
        public static bool operator !=(
            CameraSpot lhs, CameraSpot rhs)
        {
            return !(lhs == rhs);
        }
        #endregion

        #region ICloneable Members
        /// <summary>Clone.</summary>
        /// <returns>The clone.</returns>
        public object Clone()
        {
            // The result shares no Spot with this one, so later changes to either do not affect
            // the other.
            return new CameraSpot(Camera, (Spot)Spot.Clone());
        }
        #endregion

        /// <summary>Test validity.</summary>
        /// <returns>True, if both terms are valid.</returns>
        public bool Valid
        {
            get
            {
                return validCamera(_camera) && valid(_spot);
            }
        }

        public int Camera { get { return _camera; } }

        /// <summary>
        /// This returns the stored Spot itself, so changing it alters this camera-spot's equality
        /// and hash.
        /// </summary>
        public Spot Spot { get { return _spot; } }

        /// <summary>String representation.</summary>
        /// <returns>A spot.</returns>
        public override string ToString()
        {
            // The camera is padded to three digits, so 7 becomes "007" and -1 becomes "-001".
            return string.Format(
                    "{0:D03} {1}",
                    _camera,
                    _spot
                    );
        }
    }
}
