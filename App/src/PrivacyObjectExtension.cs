/*
 * Helpers over PrivacyObject that work with a PrivacyContext: they test whether one object alone
 * holds a mask on a frame, build per-frame JSON mask arrays, and find the highest number used in
 * default object names. The methods are independent and share no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using sdk;

namespace solnevo
{
    public static class PrivacyObjectExtension
    {
        #region JsonPrivacyMask
        //--------------------------------------------------------------------------------
        public static bool hasOnlyMaskAmongOthers(this PrivacyObject obj, int fidx, PrivacyContext context, List<PrivacyObject> others)
        {
            // return claue
            bool retc = false;
            // exception-0
            if(context == null)
                return retc;
            // exception-1
            if(obj.in_(others) == false)
                return retc;

            // check fidx
            if(INDEX.valid(fidx, context.FrameCount) == false)
                return retc;
            // check mask of the object on the frame
            RectF objmask = context.mask(obj, fidx);
            // The object itself must have a valid mask on the frame before the others are
            // examined.
            if(RectFExtension.valid(objmask) == false)
                return retc;
            // retrieve all objects having mask on the frame
            var objs = others.FindAll(o =>
            {
                RectF m = context.mask(o, fidx);
                // Null masks are skipped so valid() is called only on real rectangles.
                return m == null ? false : m.valid();
            });
            // retrieve the result of object having only mask amongt all objects
            retc = objs.count() == 1 && objs[0].equals(obj);

            // True only when exactly one of the others has a mask and it is obj; with A and B in
            // the list and both masked on the frame, the result for A is false.
            return retc;
        }
        //--------------------------------------------------------------------------------
        public static JsonPrivacyMask[] generateJsonMasks(this PrivacyObject obj, PrivacyContext context, IndexRange ir = null)
        {
            // return clause
            JsonPrivacyMask[] masks = null;
            // exception - 0
            if(context == null)
                return masks;

            var channel = obj.Channel;
            var reversed = obj.Reversed;
            // Without a range the array spans every frame of the object's channel; a count of zero
            // or less returns null.
            int frameCount = ir != null ? ir.count() : context.frameCount(channel);
            if(frameCount > 0)
            {
                masks = new JsonPrivacyMask[frameCount];
                var begin = ir != null ? ir.Begin : 0;
                var end = ir != null ? ir.End : frameCount - 1;
                for(var i = begin; i <= end; i++)
                {
                    var srect = context.mask(obj, i);
                    var spot = context.spotByIndex(channel, i);
                    var mask = (JsonPrivacyMask)new PrivacyMask(srect, spot, reversed);
                    // A conversion that yields null leaves that slot null.
                    if(mask != null)
                    {
                        // Slots and indexes start at the range's begin, so with a range from 10,
                        // frame 12 goes to slot 2 with index 2.
                        var setIdx = i - begin;
                        mask.index = setIdx;
                        masks.setAt(setIdx, mask);
                    }
                }
            }
            // return the result
            return masks;
        }
        //--------------------------------------------------------------------------------
        public static int findLastIndexOfDefaultName(List<PrivacyObject> objs)
        {
            // return clause
            int lastIndex = -1;
            // exception-0
            if(objs == null || objs.Count <= 0)
                return lastIndex;
            // exception-1
            if(objs.Any(obj => obj.Channel != objs[0].Channel))
                return lastIndex;

            // Only a list whose objects all share one valid channel is searched; otherwise the
            // result is -1.
            var channel = objs[0].Channel;
            // exception-2
            if(CAMERA.valid(channel) == false)
                return lastIndex;


            // initialize the result
            lastIndex = 0;
            foreach(var obj in objs)
            {
                var objName = obj.Name;
                var objCompareIndex = 0;
                var compareIndex1 = objName.findFirstIndexOf('-');
                // Matches names of the form "#<channel+1>-<n>"; for channel 0, the names "#1-3",
                // "#1-7", "#2-9" and "Car" give 7. When no name matches the result stays 0.
                if(objName.StartsWith("#") && compareIndex1 != -1)
                {
                    ++objCompareIndex;
                    if(objName.Substring(objCompareIndex, compareIndex1 - objCompareIndex) == (channel + 1).ToString())
                    {
                        objCompareIndex = compareIndex1 + 1;
                        // Text after the first '-' that is not an integer, such as "2-3" in
                        // "#1-2-3", is skipped.
                        if(int.TryParse(objName.Substring(objCompareIndex, objName.Length - objCompareIndex), out var index))
                            if(lastIndex < index)
                                lastIndex = index;
                    }
                }
            }
            // return the result
            return lastIndex;
        }
        //--------------------------------------------------------------------------------
        #endregion
    }
}
