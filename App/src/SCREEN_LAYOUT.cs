/*
 * Describes a grid of screen panes by row and column and maps it to and from integer layout ids,
 * where id n stands for a square of n + 1 by n + 1, up to 16×16. Non-square grids report
 * LO_USER_DEFINED and empty grids report -1. Ints convert implicitly both ways, through the int
 * operator and layoutId.
 */
using System;
using sdk;

namespace solnevo
{
    public struct SCREEN_LAYOUT
    {
        public const int LO_INVALID = -1;

        public const int LO_01x01 = 0x00;
        public const int SQ_LO_FIRST = LO_01x01;
        public const int LO_02x02 = 0x01;
        public const int LO_03x03 = 0x02;
        public const int LO_04x04 = 0x03;
        public const int LO_05x05 = 0x04;
        public const int LO_06x06 = 0x05;
        public const int LO_07x07 = 0x06;
        public const int LO_08x08 = 0x07;
        public const int LO_09x09 = 0x08;
        public const int LO_10x10 = 0x09;
        public const int LO_11x11 = 0x0A;
        public const int LO_12x12 = 0x0B;
        public const int LO_13x13 = 0x0C;
        public const int LO_14x14 = 0x0D;
        public const int LO_15x15 = 0x0E;
        public const int LO_16x16 = 0x0F;
        public const int SQ_LO_LAST = LO_16x16;

        public const int LO_END = LO_16x16 + 1;
        public const int LO_USER_DEFINED = 0xFF;


        int _row, _column;


        /// <summary>
        /// Any non-positive dimension yields an empty, invalid 0×0 layout.
        /// </summary>
        public SCREEN_LAYOUT(int row, int column)
        {
            if (row > 0 && column > 0) {
                _row = row; _column = column;
            }
            else {
                _row = _column = 0;
            }
        }


        /// <summary>
        /// A square grid whose row - 1 INDEX.valid accepts below LO_END maps to row - 1, so 4×4
        /// gives 3. Other valid grids, such as 3×5, give 0xFF.
        /// </summary>
        public static int layoutId(SCREEN_LAYOUT p)
        {
            int id = -1;
            if (p.Valid) {
                id = p.Row == p.Column && INDEX.valid(p.Row - 1, LO_END) ? p.Row - 1 : LO_USER_DEFINED;
            }
            return id;
        }


        public static SCREEN_LAYOUT create()
        {
            return new SCREEN_LAYOUT(0, 0);
        }


        /// <summary>
        /// An id that INDEX.valid rejects against LO_END, such as -1, gives the empty layout; id 2
        /// gives 3×3.
        /// </summary>
        public static implicit operator SCREEN_LAYOUT(int id)
        {
            return !INDEX.valid(id, LO_END) ? create() : new SCREEN_LAYOUT(id + 1, id + 1);
        }


        public static implicit operator int(SCREEN_LAYOUT p)
        {
            return layoutId(p);
        }


        /// <summary>
        /// Two-digit padding, so a 4×4 grid prints as 04x04.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0:D02}x{1:D02}", _row, _column);
        }


        public int ID
        {
            get
            {
                return layoutId(this);
            }
        }


        public int Row
        {
            get
            {
                return _row;
            }
        }


        public int Column
        {
            get
            {
                return _column;
            }
        }


        public int PaneCount
        {
            get
            {
                return _row * _column;
            }
        }


        public bool Valid
        {
            get
            {
                return _row > 0 && _column > 0;
            }
        }


        /// <summary>
        /// User-defined grids report 0xFF, which lies beyond LO_END (16).
        /// </summary>
        public bool IsPredefined
        {
            get
            {
                return INDEX.valid(layoutId(this), LO_END);
            }
        }


        public Tuple<int, int> RowColumn
        {
            get
            {
                return new Tuple<int, int>(_row, _column);
            }
        }


        public bool IsSingle
        {
            get
            {
                return layoutId(this) == LO_01x01;
            }
        }
    };
}
