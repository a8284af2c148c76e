using System;
using sdk;

namespace solnevo {
	public class PrivacyMask : RectF, IEquatable<PrivacyMask> {	// sdk.h#Privacy_Mask
		private Spot _spot;			// spot-index (-1=대기장소전체)
		private bool _reversed;		// true=마스킹영역-반전

		public PrivacyMask(RectF r = null, Spot spot = null, bool reversed = false) {
			setRegion(r);
			this._spot = spot;
			this._reversed = reversed;
		}

		public void setRegion(RectF r) {
			// A null region resets the inherited rectangle instead of keeping old bounds, so a
			// reused mask never carries a stale area.
			if (r != null) base.set(r);
			else base.reset();
		}

		/// <summary>
		/// Equal masks need the same rectangle, equal spots (two nulls count as equal) and the same
		/// inversion flag.
		/// </summary>
		public bool Equals(PrivacyMask pm) {
			return pm != null && base.Equals(pm) && object.Equals(_spot, pm._spot) && _reversed == pm._reversed;
		}

		public override bool Equals(object obj) {
			return Equals(obj as PrivacyMask);
		}

		/// <summary>
		/// Hashes the same three parts that Equals compares, so equal masks always hash alike.
		/// </summary>
		public override int GetHashCode() {
			Hash h = Hash.combine(0, base.GetHashCode());
			h = h.combine(_spot);
			h = h.combine(_reversed);
			return unchecked((int)h);
		}

		public RectF Region {
			// The mask is its own region, so edits through the returned rectangle change this
			// mask.
			get => this;
			set => setRegion(value);
		}
		public Spot Spot { get => _spot; set => this._spot = value; }
		public bool Reversed { get => _reversed; set => this._reversed = value; }
	}
}
