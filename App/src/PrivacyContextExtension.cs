using sdk;

namespace solnevo
{
    public static class PrivacyContextExtension
    {
        /// <summary>
        /// Returns false for a null context, so callers can test validity without a separate null
        /// check.
        /// </summary>
        public static bool valid(this PrivacyContext ctx)
        {
            return ctx?.Valid ?? false;
        }

        /// <summary>
        /// Range operation for MaskRangeWindow.FnInterpolateMasks: the frames strictly between the
        /// range's ends get masks interpolated linearly, by frame index, between the object's masks
        /// on the two end frames. Both ends must hold a mask. Stops at the first mask the data
        /// context refuses.
        /// </summary>
        public static bool interpolateMasks(this PrivacyContext ctx, PrivacyObject obj, IndexRange ir)
        {
            if (ctx == null || obj == null || ir == null || !ir.Valid || ir.Begin == ir.End)
                return false;
            RectF m0 = ctx.mask(obj, ir.Begin, true);
            RectF m1 = ctx.mask(obj, ir.End, true);
            if (!m0.valid() || !m1.valid())
                return false;
            float n = ir.End - ir.Begin;
            for (int i = ir.Begin + 1; i < ir.End; i++)
            {
                float t = (i - ir.Begin) / n;
                var rect = new RectF(m0.Left + (m1.Left - m0.Left) * t, m0.Top + (m1.Top - m0.Top) * t,
                                     m0.Right + (m1.Right - m0.Right) * t, m0.Bottom + (m1.Bottom - m0.Bottom) * t);
                if (!ctx.setMask(obj, i, new PrivacyMask(rect, ctx.spotByIndex(obj.Channel, i, true), obj.Reversed), true))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Range operation for MaskRangeWindow.FnRemoveMasks and ScreenPane.FnRemoveMasks: the
        /// object's masks on every frame of the range, ends included, are set empty.
        /// </summary>
        public static bool removeMasks(this PrivacyContext ctx, PrivacyObject obj, IndexRange ir)
        {
            return ctx.addMasks(obj, ir, new PrivacyMask());
        }

        /// <summary>
        /// Range operation for ScreenPane.FnAddMasks: every frame of the range, ends included, gets
        /// the mask's rectangle, each with its own frame's spot.
        /// </summary>
        public static bool addMasks(this PrivacyContext ctx, PrivacyObject obj, IndexRange ir, PrivacyMask mask)
        {
            if (ctx == null || obj == null || ir == null || !ir.Valid || mask == null)
                return false;
            for (int i = ir.Begin; i <= ir.End; i++)
            {
                if (!ctx.setMask(obj, i, new PrivacyMask(mask, ctx.spotByIndex(obj.Channel, i, true), mask.Reversed), true))
                    return false;
            }
            return true;
        }
    }
}
