/*
 * Wraps a camera index and a Spot as a CameraSpot subtype and converts both ways to the
 * ROLLBACK_INFO struct, reading its _cameraIndex and _spot fields and writing through its (SPOT,
 * camera) constructor.
 */
using System;

namespace sdk
{
    public class RollbackInfo
        : CameraSpot
    {
        /// <summary>
        /// Uses camera -1 with Spot.Invalid, the same values the parameterless constructor passes
        /// to the base.
        /// </summary>
        public static readonly RollbackInfo Invalid = new RollbackInfo();
        //constructor
        public RollbackInfo()
            : base(-1, Spot.Invalid)
        { }
        public RollbackInfo(CameraSpot cs)
            : base(cs)
        { }
        public RollbackInfo(int camera, Spot spot)
            : base(camera, spot)
        { }
        public RollbackInfo(ref ROLLBACK_INFO p)
            : base(p._cameraIndex, p._spot)
        { }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            var cs = obj as CameraSpot;
            // Accepts any CameraSpot, not only a RollbackInfo; null or any other type gives false.
            return !ReferenceEquals(cs, null) && this.Equals(cs);
        }

        #region Cast
        //ROLLBACK_INFO@RollbackInfo
        public static implicit operator ROLLBACK_INFO(RollbackInfo rbi)
        {
            // A null RollbackInfo converts to camera -1 with a default Spot.
            return new ROLLBACK_INFO((SPOT)(rbi?.Spot ?? new Spot()), rbi?.Camera ?? -1);
        }

        //RollbackInfo@RollbackInfo
        public static implicit operator RollbackInfo(ROLLBACK_INFO p)
        {
            return new RollbackInfo(ref p);
        }
        #endregion
    };
}
