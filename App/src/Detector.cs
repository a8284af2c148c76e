/*
 * A detector whose reset does nothing and whose detected-region list getter returns null.
 */
using sdk;
using System.Collections.Generic;

namespace solnevo
{
    public class Detector
    {
        public Detector() { }
        public void reset() { }

        public List<RectF> DetectedObjectsROIs
        {
            get{ return null; }
        }
    }
}
