/*
 * Holds one SCREEN_LAYOUT and passes its properties through. It also finds square layout ids from
 * a pane count or from a side length by scanning the predefined square layouts.
 */
using System;
using sdk;

namespace solnevo
{
    public class ScreenLayout
    {
        SCREEN_LAYOUT _value;

        public ScreenLayout(int id = -1)
        {
            reset(id);
        }

        /// <summary>
        /// The int converts implicitly, so -1 or any other rejected id leaves an empty, invalid
        /// layout.
        /// </summary>
        public void reset(int id = -1)
        {
            _value = id;
        }


        public bool Valid
        {
            get
            {
                return _value.Valid;
            }
        }


        public int ID
        {
            get
            {
                return _value.ID;
            }
        }


        public int PaneCount
        {
            get
            {
                return _value.PaneCount;
            }
        }


        public bool IsPredefined
        {
            get
            {
                return _value.IsPredefined;
            }
        }


        public bool IsSingle
        {
            get
            {
                return _value.IsSingle;
            }
        }


        public int Row
        {
            get
            {
                return _value.Row;
            }
        }


        public int Column
        {
            get
            {
                return _value.Column;
            }
        }


        public override string ToString()
        {
            return _value.ToString();
        }


        /// <summary>
        /// Rounds the count up to the next perfect square and scans the square ids for a matching
        /// pane count. A count of 10 gives 4×4 = 16 and id 3, while a non-positive count or more
        /// than 256 panes gives -1.
        /// </summary>
        public static int getNearestSquareLayoutFromPaneCount(int count)
        {
            int id = -1;
            if (count > 0) {
                int n = (int)Math.Ceiling(Math.Sqrt(count));
                int paneCount = n * n;
                for (int i = SCREEN_LAYOUT.SQ_LO_FIRST; i <= SCREEN_LAYOUT.SQ_LO_LAST; i++) {
                    if (((SCREEN_LAYOUT)i).PaneCount == paneCount) {
                        id = i;
                        break;
                    }
                }
            }
            return id;
        }


        /// <summary>
        /// Squares the side length and scans the square ids for that pane count, so 3 gives id 2
        /// and 17 gives -1.
        /// </summary>
        public static int getSquareLayoutFromRowColumnCount(int count)
        {
            int id = -1;
            if (count > 0) {
                int paneCount = count * count;
                for (int i = SCREEN_LAYOUT.SQ_LO_FIRST; i <= SCREEN_LAYOUT.SQ_LO_LAST; i++) {
                    if (((SCREEN_LAYOUT)i).PaneCount == paneCount) {
                        id = i;
                        break;
                    }
                }
            }
            return id;
        }
    };
}
