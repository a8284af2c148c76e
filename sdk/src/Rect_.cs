/*
 * Defines a generic axis-aligned rectangle held as left, top, right and bottom edges: RECT_<T> is
 * the packed raw struct, and Rect_<T> wraps it with ordering, geometry queries and operators.
 * Every calculation in Rect_<T> goes through GetArithmetic(), which returns null here. With that
 * null, Width, Height and Area give default(T), Valid is false, and the operators, contains,
 * pointInRect and isEmpty throw ArithmeticException, so a subclass supplies the real arithmetic.
 * Operator and intersection results are built by createLike, which clones the current object and
 * so keeps the subclass's runtime type.
 */
using System;
using System.Runtime.InteropServices;

namespace sdk {
//----------------------------------------
/// <summary>
/// 矩形体2
/// </summary>

//----------------------------------------
[StructLayout(LayoutKind.Sequential, Pack=1)]
public struct RECT_<T> : IEquatable<RECT_<T>>
    where T : struct, IComparable<T>       // T implements IComparable
{
    /// <summary>
    /// Fields are declared left, top, right, bottom; with sequential layout and Pack=1 that is also
    /// their order in memory, with no padding.
    /// </summary>
    public T _l;
    public T _t;
    public T _r;
    public T _b;

	//! コンストラクタ
    public RECT_(T l, T t, T r, T b) {
        _l = l;
        _t = t;
        _r = r;
        _b = b;
    }
    /// <summary>
    /// 生成
    /// </summary>
    /// <returns>RECT_</returns>
    /// <remarks>
    /// C#の場合は、構文の関係上、構造体の初期化でも使えないから、これで初期化する
    /// </remarks>
    public static RECT_<T> create() {
        // All four edges become default(T), the same value as default(RECT_<T>).
        return new RECT_<T>((T)(default(T)), (T)(default(T)), (T)(default(T)), (T)(default(T)));
    }

    // 演算子定義
    public static bool operator == (RECT_<T> l, RECT_<T> r) {
        // Compares edge by edge with T.Equals and does no reordering, so (0,0,10,10) and
        // (10,10,0,0) are not equal.
        return (((l._l).Equals(r._l)) && ((l._t).Equals(r._t)) && ((l._r).Equals(r._r)) && ((l._b).Equals(r._b)));
    }
    public static bool operator !=(RECT_<T> l, RECT_<T> r) {
        return (!(l == r));
    }

	//! オーバーライド
    public override int GetHashCode() {
            // ハッシュ生成
        Hash pHash = Hash.combine<T>(0, _l);
        // Folds the edges into the hash in left, top, right, bottom order, seeded with 0, then
        // casts to int; equal rectangles therefore hash alike.
        pHash = pHash.combine<T>(_t);
        pHash = pHash.combine<T>(_r);
        return (int)pHash.combine<T>(_b);
    }

    // 等出判定用インターフェイス
    public bool Equals(RECT_<T> other) {
        return (this == other) ? true : false;
    }
    public override bool Equals(Object obj) {
        // Returns false for null and for any other type, including a boxed Rect_<T>.
        return obj is RECT_<T> && Equals((RECT_<T>)obj);
    }
    public override String ToString() {
        // For a struct, base.ToString() yields the type name, which prefixes the four edge values.
        return String.Format("{0}_(L:{1}, T:{2}, R:{3}, B:{4})", base.ToString(), _l, _t, _r, _b);
    }
}

public class Rect_<T> : IEquatable<Rect_<T>>
    where T : struct, IComparable<T>      // T implements IComparable
{
	//! 矩形体構造体
    protected RECT_<T> _rect;
    /// <summary>
    /// Builds a new all-default instance on every read, so a caller can change the result without
    /// affecting later reads.
    /// </summary>
    public static Rect_<T> Empty {
        get { return new Rect_<T>(); }
    }
    //! 矩形体2を作る
    public Rect_() {
        reset(); // 初期化しておきたい
    }
    //! 矩形体2をコピーして作る
    public Rect_(Rect_<T> r) {
        set((RECT_<T>)r);
    }
    //! 矩形体2を作る
    public Rect_(RECT_<T> r) {
        set(r);
    }
    //! 矩形体2を作る
    public Rect_(T l, T t, T r, T b) {
        // Stores the edges exactly as given, without the ordering that set applies, so this
        // constructor can produce left > right.
        _rect = new RECT_<T>(l, t, r, b);
    }
    //! 同じ型で矩形体2を作る
    private Rect_<T> createLike(T l, T t, T r, T b) {
        // MemberwiseClone keeps the runtime subclass and its fields, so the copy uses the same
        // GetArithmetic override; only the edges are replaced, and they are not reordered.
        Rect_<T> rc = (Rect_<T>)MemberwiseClone();
        rc._rect = new RECT_<T>(l, t, r, b);
        return rc;
    }

    //! 値設定
    public void set(T l, T t, T r, T b) {
        IArithmetic_<T> pArithmetic = GetArithmetic();
        // Orders each axis so that left <= right and top <= bottom; each test uses the original
        // arguments, e.g. set(10,5,2,8) stores left 2, top 5, right 10, bottom 8.
        _rect._l = (pArithmetic.GreaterThan(l, r)) ? r : l; 
        _rect._t = (pArithmetic.GreaterThan(t, b)) ? b : t; 
        _rect._r = (pArithmetic.GreaterThan(l, r)) ? l : r; 
        _rect._b = (pArithmetic.GreaterThan(t, b)) ? t : b;
    }
    public void set(RECT_<T> p) {
        set(p._l, p._t, p._r, p._b);
    }
    //! 初期化
    public void reset() {
        _rect = (RECT_<T>)(default(RECT_<T>));
    }

    // 有効性判定
    public bool isEmpty() {
        IArithmetic_<T> pArithmetic = GetArithmetic();
        if(pArithmetic == null) {
            throw new ArithmeticException();
        }
        // Empty when width or height is zero or negative, e.g. (0,0,5,0) has height 0 and counts
        // as empty.
        return ((pArithmetic.LesserThanOrEqualTo(Width, (T)(default(T))) || (pArithmetic.LesserThanOrEqualTo(Height, (T)(default(T))))));
    }
    public bool isValid() {
        return ((isEmpty()) ? false : true) ;
    }

	//----------------------------------------
	/// <summary>
	/// 演算子定義
	/// </summary>
	//----------------------------------------
    public static bool operator == (Rect_<T> l, Rect_<T> r) {
        // Two nulls are equal and one null is unequal; otherwise the edge values decide, whatever
        // the runtime subclass.
        return(((object)l == (object)r) || ((object)l != null && (object)r != null && l._rect == r._rect)) ;
    }
    public static bool operator != (Rect_<T> l, Rect_<T> r) {
        return ((l == r) ? false : true) ;
    }

    // equals
    public bool Equals(Rect_<T> other) {
        // Compares only the edges, so instances of different subclasses with the same edges are
        // equal.
        return (((object)other != null) && ((object)this == (object)other || _rect.Equals(other._rect))) ;
    }
    public override bool Equals(object obj) {
        return obj is Rect_<T> && Equals((Rect_<T>)obj) ;
    }
    public override int GetHashCode() {
        return _rect.GetHashCode() ;
    }
    public override string ToString() {
        return _rect.ToString();
    }

	//! 独自キャスト演算子
    public static implicit operator RECT_<T>(Rect_<T> r) {
        // Throws rather than yielding a default struct when the reference is null.
        if((object)r == null) {
            throw new ArgumentNullException();
        }
        return r._rect;
    }
    public static implicit operator Rect_<T>(RECT_<T> p) {
        // Goes through the four-value constructor, so the edges are not reordered and the result
        // is a plain Rect_<T>.
        return new Rect_<T>(p._l, p._t, p._r, p._b);
    }

    public bool IsEmpty { get { return isEmpty(); } }
    /// <summary>
    /// The edge setters write directly and skip set's ordering; after Left = 20 on (0,0,10,10),
    /// Width is -10 and isEmpty is true.
    /// </summary>
    public T Left { get { return _rect._l; } set { _rect._l = value; } }
    public T Top { get { return _rect._t; } set { _rect._t = value; } }
    public T Right { get { return _rect._r; } set { _rect._r = value; } }
    public T Bottom { get { return _rect._b; } set { _rect._b = value; } }
    public virtual Point_<T> LeftTop { get { return new Point_<T>(_rect._l, _rect._t); } }
    public virtual Point_<T> RightTop { get { return new Point_<T>(_rect._r, _rect._t); } }
    public virtual Point_<T> RightBottom { get { return new Point_<T>(_rect._r, _rect._b); } }
    public virtual Point_<T> LeftBottom { get { return new Point_<T>(_rect._l, _rect._b); } }
    //! 四則演算インタフェイス取得
    public virtual IArithmetic_<T> GetArithmetic() {
        // The base returns null; subclasses override this to supply arithmetic for T.
        return null;
    }
    public T Width {
        get {
            IArithmetic_<T> pArithmetic = GetArithmetic();
            T tmp = (T)(default(T));
            if(pArithmetic != null) {
                // Right minus Left, e.g. (2,5,10,8) gives 8; this stays default(T) when there is
                // no arithmetic.
                tmp = pArithmetic.Subtract(Right, Left);
            }
            return tmp;
        }
    }
    public T Height {
        get {
            IArithmetic_<T> pArithmetic = GetArithmetic();
            T tmp = (T)(default(T));
            if(pArithmetic != null) {
                tmp = pArithmetic.Subtract(Bottom, Top);
            }
            return tmp;
        }
    }
    public bool Valid {
        get {
            // Makes the same positive-size test as isValid, but returns false instead of throwing
            // when there is no arithmetic.
            IArithmetic_<T> pArithmetic = GetArithmetic();
            return ((pArithmetic != null) &&
                pArithmetic.GreaterThan(Width, (T)(default(T))) &&
                pArithmetic.GreaterThan(Height, (T)(default(T)))) ? true : false;
        }
    }
    public Size_<T> Size {
        get {
            return new Size_<T>(Width, Height);
        }
    }
    public T Area {
        get {
            IArithmetic_<T> pArithmetic = GetArithmetic();
            // Width times Height, e.g. (2,5,10,8) gives 8 * 3 = 24.
            return ((pArithmetic != null) ? pArithmetic.Multiply(Width, Height) : (T)(default(T)));
        }
    }

	//! サイズ作成
    public static Size_<T> operator - (Rect_<T> l, Rect_<T> r) {
        // Subtracts sizes, not positions: a 10x4 rectangle minus a 6x1 one gives (4,3). The left
        // operand's arithmetic is used.
        if((object)l == null || (object)r == null) {
            throw new ArgumentNullException();
        }
        IArithmetic_<T> pArithmetic = l.GetArithmetic();
        if(pArithmetic == null) {
            throw new ArithmeticException();
        }
        return new Size_<T>(pArithmetic.Subtract(l.Width, r.Width), pArithmetic.Subtract(l.Height, r.Height));
    }

	//! +
    public static Rect_<T> operator + (Rect_<T> l, Size_<T> r) {
        if((object)l == null || (object)r == null) {
            throw new ArgumentNullException();
        }
        IArithmetic_<T> pArithmetic = l.GetArithmetic();
        if(pArithmetic == null) {
            throw new ArithmeticException();
        }
        // Keeps left and top and extends right and bottom, e.g. (0,0,10,10) + (5,2) gives
        // (0,0,15,12).
        return l.createLike(l.Left, l.Top, pArithmetic.Add(l.Right, r.Width), pArithmetic.Add(l.Bottom, r.Height));
    }
	//! −
    public static Rect_<T> operator - (Rect_<T> l, Size_<T> r) {
        if((object)l == null || (object)r == null) {
            throw new ArgumentNullException();
        }
        IArithmetic_<T> pArithmetic = l.GetArithmetic();
        if(pArithmetic == null) {
            throw new ArithmeticException();
        }
        // Shrinks from the right and bottom; a size larger than the rectangle leaves right < left,
        // since createLike does not reorder.
        return l.createLike(l.Left, l.Top, pArithmetic.Subtract(l.Right, r.Width), pArithmetic.Subtract(l.Bottom, r.Height));
    }
	//! *
    public static Rect_<T> operator * (Rect_<T> l, Size_<T> r) {
        // Only the rectangle is null-checked here. Scaling is measured from the origin: x edges by
        // Width and y edges by Height, e.g. (2,2,4,4) * (2,3) gives (4,6,8,12).
        if((object)l == null) {
            throw new ArgumentNullException();
        }
        IArithmetic_<T> pArithmetic = l.GetArithmetic();
        if(pArithmetic == null) {
            throw new ArithmeticException();
        }
        return l.createLike(pArithmetic.Multiply(l.Left, r.Width), pArithmetic.Multiply(l.Top, r.Height),
                        pArithmetic.Multiply(l.Right, r.Width), pArithmetic.Multiply(l.Bottom, r.Height));
    }
	//! /
    public static Rect_<T> operator / (Rect_<T> l, Size_<T> r) {
        if((object)l == null) {
            throw new ArgumentNullException();
        }
        IArithmetic_<T> pArithmetic = l.GetArithmetic();
        if(pArithmetic == null) {
            throw new ArithmeticException();
        }
        // Divides the x edges by Width and the y edges by Height, measured from the origin like
        // the multiplication above.
        return l.createLike(pArithmetic.Divide(l.Left, r.Width), pArithmetic.Divide(l.Top, r.Height),
                        pArithmetic.Divide(l.Right, r.Width), pArithmetic.Divide(l.Bottom, r.Height));
    }
	//! 倍率、割増
    public static Rect_<T> operator * (Rect_<T> l, T multiplier) {
        if((object)l == null) {
            throw new ArgumentNullException();
        }
        // A scalar becomes a uniform size, so both axes are scaled by the same factor.
        return l * new Size_<T>(multiplier, multiplier);
    }
	//! 1/m、割増
    public static Rect_<T> operator / (Rect_<T> l, T divisor) {
        if((object)l == null) {
            throw new ArgumentNullException();
        }
        return l / new Size_<T>(divisor, divisor);
    }
	//! 交差領域を求める
    public static Rect_<T> operator ^ (Rect_<T> l, Rect_<T> r) {
        if((object)l == null || (object)r == null) {
            throw new ArgumentNullException();
        }
        // Uses intersection with its overlap test on, so the result is null when the rectangles do
        // not intersect.
        return l.intersection(r);
    }

	//----------------------------------------
	/// <summary>
	/// 包含関係チェック
	/// </summary>
	//----------------------------------------
	public bool contains(Rect_<T> r) {
        if((object)r == null) {
            throw new ArgumentNullException();
        }
        IArithmetic_<T> pArithmetic = GetArithmetic();
        if(pArithmetic == null) {
            throw new ArithmeticException();
        }
        // Inclusive on all four edges, so a rectangle contains itself.
        return (pArithmetic.LesserThanOrEqualTo(Left, r.Left) &&
                pArithmetic.LesserThanOrEqualTo(Top, r.Top) &&
                pArithmetic.GreaterThanOrEqualTo(Right, r.Right) &&
                pArithmetic.GreaterThanOrEqualTo(Bottom, r.Bottom));
    }

	//! 座標から矩形体にはいっているかチェック
    public bool pointInRect(Point_<T> p) {
        if((object)p == null) {
            throw new ArgumentNullException();
        }
        IArithmetic_<T> pArithmetic = GetArithmetic();
        if(pArithmetic == null) {
            throw new ArithmeticException();
        }
        // Half-open: the left and top edges are inside, the right and bottom are not; (0,0,10,10)
        // holds (0,0) but not (10,5).
        return (pArithmetic.LesserThanOrEqualTo(Left, p.X) &&
                pArithmetic.LesserThanOrEqualTo(Top, p.Y) &&
                pArithmetic.GreaterThan(Right, p.X) &&
                pArithmetic.GreaterThan(Bottom, p.Y));
    }

	//----------------------------------------
	/// <summary>
	/// 交差判定
	/// </summary>
	/// <param name="r">対象範囲</param>
	/// <returns>交差するなら true</returns>
	//----------------------------------------
    public bool intersects(Rect_<T> r) {
		// Starts false, so a null or invalid r yields false without running the tests.
		bool isIntersect = false;
    	// First checks corners of each rectangle inside the other. The last clause catches
    	// crossings where no corner is inside, e.g. (0,4,10,6) and (4,0,6,10). Because left edges
    	// are inclusive, (0,0,10,10) and (10,0,20,10), which only share an edge, pass through the
    	// first one's right-top corner.
    	if(r != null && r.isValid() == true) {
	        // 左上, 右上, 右下,　左下
            isIntersect = pointInRect(r.LeftTop) || pointInRect(r.RightTop) || pointInRect(r.RightBottom) || pointInRect(r.LeftBottom) ||
                            // 左上, 右上, 右下,　左下
                            r.pointInRect(LeftTop) || r.pointInRect(RightTop) || r.pointInRect(RightBottom) || r.pointInRect(LeftBottom) ||
                            (GetArithmetic().GreaterThan(r.Right, Left) && GetArithmetic().GreaterThan(Right, r.Left) &&
                             GetArithmetic().GreaterThan(r.Bottom, Top) && GetArithmetic().GreaterThan(Bottom, r.Top));
	    }
    	return isIntersect;
	}

	//----------------------------------------
	/// <summary>
	/// 交差領域を求める
	/// </summary>
	/// <param name="rect">対象範囲</param>
	/// <param name="examine">交差判定するか</param>
	/// <returns>交差領域。領域がないなら Null が返る</returns>
	//----------------------------------------
	public Rect_<T> intersection(Rect_<T> rect, bool examine=true) {
		Rect_<T> rc = null;

		// With examine false the overlap test is skipped, and the edges are combined even for
		// disjoint rectangles; createLike does not reorder them.
		if(examine ? intersects(rect) : true) {
			// Combines MinMax.max of the left and top edges with MinMax.min of the right and
			// bottom edges.
			T l = (T)MinMax.max<T>(Left, rect.Left);
			T t = (T)MinMax.max<T>(Top, rect.Top);
			T r = (T)MinMax.min<T>(Right, rect.Right);
			T b = (T)MinMax.min<T>(Bottom, rect.Bottom);

			rc = createLike(l, t, r, b);
		}
		return rc;
	}

	//! 矩形体の中心点を取得
    public virtual Point_<T> center() {
        // The base returns a new Point_<T>() built without edge values; subclasses can override
        // it.
        return new Point_<T>();
    }
	//! サイズを増やす
    public void inflate(T inc) {
        // Moves every edge outward by inc, e.g. (2,2,4,4) with 1 gives (1,1,5,5); set reorders the
        // edges if a negative inc makes them cross.
        IArithmetic_<T> pArithmetic = GetArithmetic();
        set(pArithmetic.Subtract(Left, inc), pArithmetic.Subtract(Top, inc),
            pArithmetic.Add(Right, inc), pArithmetic.Add(Bottom, inc));
    }
    public void inflate(T winc, T hinc) {
        IArithmetic_<T> pArithmetic = GetArithmetic();
        set(pArithmetic.Subtract(Left, winc), pArithmetic.Subtract(Top, hinc),
            pArithmetic.Add(Right, winc), pArithmetic.Add(Bottom, hinc));
    }
	//! サイズを減らす
    public void deflate(T dec) {
        // Moves the edges inward; crossing edges are reordered by set, so (0,0,10,10) deflated by
        // 6 gives (6,6,4,4), stored as (4,4,6,6).
        IArithmetic_<T> pArithmetic = GetArithmetic();
        set(pArithmetic.Add(Left, dec), pArithmetic.Add(Top, dec),
            pArithmetic.Subtract(Right, dec), pArithmetic.Subtract(Bottom, dec));
    }
    public void deflate(T wdec, T hdec) {
        IArithmetic_<T> pArithmetic = GetArithmetic();
        set(pArithmetic.Add(Left, wdec), pArithmetic.Add(Top, hdec),
            pArithmetic.Subtract(Right, wdec), pArithmetic.Subtract(Bottom, hdec));
    }

	//! オフセットさせる
    public Rect_<T> offset(T cx, T cy) {
        // Changes this instance in place and returns it for chaining, unlike the operators, which
        // return new objects.
        IArithmetic_<T> pArithmetic = GetArithmetic();
        set(pArithmetic.Add(Left, cx), pArithmetic.Add(Top, cy), pArithmetic.Add(Right, cx), pArithmetic.Add(Bottom, cy));
        return this;
    }
    public Rect_<T> offset(Point_<T> pt) {
        T x;
        T y;
        // A null point gives a default(T) shift on both axes.
        x = (((object)pt != null) ? pt.X : (T)(default(T)));
        y = (((object)pt != null) ? pt.Y : (T)(default(T)));
        return offset(x, y);
    }
    public Rect_<T> offset(Size_<T> sz) {
        T w;
        T h;
        w = (((object)sz != null) ? sz.Width : (T)(default(T)));
        h = (((object)sz != null) ? sz.Height : (T)(default(T)));
        return offset(w, h);
    }
    public Rect_<T> offsetNegative(T cx, T cy) {
        // Same as offset with the shift subtracted, again changing this instance in place.
        IArithmetic_<T> pArithmetic = GetArithmetic();
        set(pArithmetic.Subtract(Left, cx), pArithmetic.Subtract(Top, cy), pArithmetic.Subtract(Right, cx), pArithmetic.Subtract(Bottom, cy));
        return this;
    }
    public Rect_<T> offsetNegative(Point_<T> pt) {
        T x;
        T y;
        x = (((object)pt != null) ? pt.X : (T)(default(T)));
        y = (((object)pt != null) ? pt.Y : (T)(default(T)));
        return offsetNegative(x, y);
    }
    public Rect_<T> offsetNegative(Size_<T> sz) {
        T w;
        T h;
        w = (((object)sz != null) ? sz.Width : (T)(default(T)));
        h = (((object)sz != null) ? sz.Height : (T)(default(T)));
        return offsetNegative(w, h);
    }
}

}
