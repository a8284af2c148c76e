/*
 * Extension methods that connect WPF's double-based Rect, Size and Point with the sdk library's
 * integer and float geometry types and with the SIZE and RECT_F64 structs, plus fluent helpers for
 * Canvas placement, Panel children and ToolTips. The struct helpers take their receiver by ref and
 * return it by ref. Calls therefore chain and change the caller's own variable. Conversions from
 * sdk types fall back to a default value when the source is null, and the rect ones also when it
 * is not Valid. Conversions toward sdk types construct a new object. Most UI helpers return their
 * receiver and skip null arguments, so a chain goes on instead of throwing.
 */
#nullable enable
using System;
using System.Linq;
using System.Collections.Generic;
using sdk;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Shapes;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Rect = System.Windows.Rect;
using Size = System.Windows.Size;
using Point = System.Windows.Point;

namespace solnevo
{
	/// <summary>
	/// Holds only extension methods, so each helper is called on its first argument, as in
	/// rect.center() or canvas.move(el, 5, 5).
	/// </summary>
	public static class GraphicsExtension
	{
		//structure extensions
		public static bool empty(this Rect rect)
		{
			// A width or height at or below zero counts as empty. This also catches Rect.Empty,
			// whose width and height are negative infinity.
			return rect.Width<=0 || rect.Height<=0;
		}
		public static bool empty(this Size size)
		{
			return size.Width<=0 || size.Height<=0;
		}
		public static bool empty(this Int32Rect rect)
		{
			return rect.Width<=0 || rect.Height<=0;
		}
		/// <summary>
		/// The receiver is this ref, so it must be an assignable variable. The returned reference
		/// lets r.offset(5, 0).inflate(2, 2) move and grow r itself. WPF's Rect.Offset throws on
		/// Rect.Empty, so check empty() first.
		/// </summary>
		public static ref Rect offset(this ref Rect rect,double cx, double cy)
		{
			rect.Offset(cx, cy);
			return ref rect;
		}
		public static ref Rect offset(this ref Rect rect, Point lt)
		{
			rect.Offset(lt.X, lt.Y);
			return ref rect;
		}
		public static ref Rect offset(this ref Rect rect, Size amount)
		{
			rect.Offset(amount.Width, amount.Height);
			return ref rect;
		}
		/// <summary>
		/// Negative amounts shrink every side. If a resulting dimension would drop below zero, WPF
		/// turns the rect into Rect.Empty.
		/// </summary>
		public static ref Rect inflate(this ref Rect rect, double cx, double cy)
		{
			rect.Inflate(cx, cy);
			return ref rect;
		}
		public static ref Rect inflate(this ref Rect rect, Size amount)
		{
			rect.Inflate(amount.Width, amount.Height);
			return ref rect;
		}
		/// <summary>
		/// Rect.Scale multiplies the position as well as the size, so Rect(10, 10, 20, 20) scaled
		/// by 2 becomes Rect(20, 20, 40, 40).
		/// </summary>
		public static ref Rect scale(this ref Rect rect,double cx, double cy)
		{
			rect.Scale(cx, cy);
			return ref rect;
		}
		public static ref Rect scale(this ref Rect rect, Size ratio)
		{
			rect.Scale(ratio.Width, ratio.Height);
			return ref rect;
		}
        public static Point center(this Rect rect)
        {
			// Midpoint of opposite edges: Rect(10, 20, 30, 40) gives (25, 40).
			return new Point((rect.Left+rect.Right)/2, (rect.Top+rect.Bottom)/2);
        }
        public static ref Point offset(this ref Point pt, double cx, double cy)
		{
			pt.Offset(cx, cy);
			return ref pt;
		}
		public static ref Point offset(this ref Point pt, Point lt)
		{
			pt.Offset(lt.X, lt.Y);
			return ref pt;
		}
		public static ref Point scale(this ref Point pt, double cx, double cy)
		{
			// Coordinates are multiplied relative to the origin, so (3, 4) scaled by (2, 0.5)
			// becomes (6, 2).
			pt.X *= cx;
			pt.Y *= cy;
			return ref pt;
		}
		public static ref Point scale(this ref Point pt, Size sr)
		{
			pt.X *= sr.Width;
			pt.Y *= sr.Height;
			return ref pt;
		}
		public static ref Size inflate(this ref Size sz, double cx, double cy)
		{
			// WPF Size rejects negative dimensions, so shrinking below zero throws instead of
			// clamping.
			sz.Width += cx;
			sz.Height += cy;
			return ref sz;
		}
		public static Rect toRect(this sdk.Rect rect)
		{
			// Null and not-Valid inputs both give new Rect(). That is a zero-size rect at the
			// origin, not Rect.Empty, and empty() on it is true.
			if (!(rect?.Valid == true))
				return new Rect();
			return new Rect(rect.Left, rect.Top, rect.Width, rect.Height);
		}
		public static Rect toRect(this RectF rect)
		{
			if (!(rect?.Valid == true))
				return new Rect();
			return new Rect(rect.Left, rect.Top, rect.Width, rect.Height);
		}
		public static Rect toRect(this RectHF rect)
		{
			if (!(rect?.Valid == true))
				return new Rect();
			return new Rect(rect.Left, rect.Top, rect.Width, rect.Height);
		}

		public static Size toSize(this sdk.Size size)
		{
			// A null source gives a zero Size. Unlike the rect conversions, there is no Valid
			// check.
			if (size==null)
				return new Size();
			return new Size(size.Width, size.Height);
		}
		public static Size toSize(this SizeF size)
		{
			if (size == null)
				return new Size();
			return new Size(size.Width, size.Height);
		}
		public static Size toSize(this SizeHF size)
		{
			if (size == null)
				return new Size();
			return new Size(size.Width, size.Height);
		}

		public static SizeF toSingle(this sdk.Size size)
		{
			if(size == null) return new SizeF();
			return new SizeF(size.Width, size.Height);
		}
		public static sdk.Size toInt32(this SizeF size)
		{
			if(size==null) return new sdk.Size();
			return new sdk.Size(size.Width, size.Height);
		}
		public static SizeF toSingle(this SizeHF size)
		{
			if (size == null) return new SizeF();
			return new SizeF(size.Width, size.Height);
		}

		public static Point toPoint(this sdk.Point point)
		{
			if (point == null)
				return new Point();
			return new Point(point.X, point.Y);
		}
		public static Point toPoint(this PointF point)
		{
			if (point == null)
				return new Point();
			return new Point(point.X, point.Y);
		}
		public static Point toPoint(this PointHF point)
		{
			if (point == null)
				return new Point();
			return new Point(point.X, point.Y);
		}

		public static Int32Rect toInt32Rect(this sdk.Rect rect)
		{
			if (!(rect?.Valid == true))
				return new Int32Rect();
			// No rounding happens here: Left, Top, Width and Height pass straight into Int32Rect.
			return new Int32Rect(rect.Left, rect.Top, rect.Width, rect.Height);
		}
		public static sdk.Rect toSDKRect(this Int32Rect irect)
		{
			// The third and fourth arguments are far edges, not the size. Int32Rect(2, 3, 10, 5)
			// becomes 2, 3, 12, 8.
			return new sdk.Rect(irect.X, irect.Y, irect.X + irect.Width, irect.Y + irect.Height);
		}
		public static Rect toRect(this Int32Rect irect)
		{
			return new Rect(irect.X, irect.Y, irect.Width, irect.Height);
		}

		public static Int32Rect toInt32Rect(this Rect rect)
		{
			// Each value goes through toInt32 on its own. toI32 below instead derives the size
			// from converted edges.
			return new Int32Rect(rect.Left.toInt32(), rect.Top.toInt32(), rect.Width.toInt32(), rect.Height.toInt32());
		}
		public static sdk.Rect toSDKRect(this Rect rect)
		{
			// Edges are converted, not width and height, matching the left, top, right, bottom
			// order used in toSDKRect(Int32Rect).
			return new sdk.Rect(rect.Left.toInt32(), rect.Top.toInt32(), (rect.Left+rect.Width).toInt32(), (rect.Top+rect.Height).toInt32());
		}
		public static RectF toSDKRectF(this Rect rect)
		{
			return new RectF(rect.Left.toFloat32(), rect.Top.toFloat32(), (rect.Left + rect.Width).toFloat32(), (rect.Top + rect.Height).toFloat32());
		}
		public static RectHF toSDKRectHF(this Rect rect)
		{
			return new RectHF(rect.Left.toFloat32(), rect.Top.toFloat32(), (rect.Left + rect.Width).toFloat32(), (rect.Top + rect.Height).toFloat32());
		}
		public static sdk.Size toSDKSize(this Size size)
		{
			return new sdk.Size(size.Width.toInt32(), size.Height.toInt32());
		}
		public static SizeF toSDKSizeF(this Size size)
		{
			return new SizeF(size.Width.toFloat32(), size.Height.toFloat32());
		}
		public static SizeHF toSDKSizeHF(this Size size)
		{
			return new SizeHF(size.Width.toFloat32(), size.Height.toFloat32());
		}
		public static sdk.Point toSDKPoint(this Point pt)
		{
			// Passes false to toInt32, as toI32 does for rect edges. The size and rect conversions
			// above use its default.
			return new sdk.Point(pt.X.toInt32(false), pt.Y.toInt32(false));
		}
		public static PointF toSDKPointF(this Point pt)
		{
			return new PointF(pt.X.toFloat32(), pt.Y.toFloat32());
		}
		public static PointHF toSDKPointHF(this Point pt)
		{
			return new PointHF(pt.X.toFloat32(), pt.Y.toFloat32());
		}
		public static SIZE to_SIZE(this Size size)
		{
			return new SIZE(size.Width.toInt32(), size.Height.toInt32());
		}
		public static Size toSize(this SIZE sz)
		{
			// Reads the struct's raw _cx and _cy fields.
			return new Size(sz._cx, sz._cy);
		}

		public static RECT_F64 to_RECT_F64(this Rect rect)
        {
			// Built from the four edges. toRect below reads back _l and _t with Width and Height
			// as origin plus size.
			return new RECT_F64(rect.Left, rect.Top, rect.Right, rect.Bottom);
        }
		public static Rect toRect(this RECT_F64 rf64)
        {
			return new Rect(rf64._l, rf64._t, rf64.Width, rf64.Height);
        }
		
		public static Point round(this Point pt) { return new Point(pt.X.round(), pt.Y.round()); }
		public static Point floor(this Point pt) { return new Point(pt.X.floor(), pt.Y.floor()); }
		public static Point ceil(this Point pt) { return new Point(pt.X.ceil(), pt.Y.ceil()); }
		/// <summary>
		/// Each axis is limited separately, with the rect's edges as bounds.
		/// </summary>
		public static Point clamp(this Point pt, Rect r) { return new Point(pt.X.clamp(r.Left, r.Right), pt.Y.clamp(r.Top, r.Bottom)); }

		//This is for WPF double:
		public static double area(this Rect rect) { return rect.empty() ? 0 : rect.Width * rect.Height; }
		/// <summary>
		/// An empty size or rect gives 0, which also avoids multiplying Rect.Empty's infinite
		/// dimensions.
		/// </summary>
		public static double area(this Size size) { return size.empty() ? 0 : size.Width * size.Height; }

		//This is for sdk stuffs:
		public static int area(this sdk.Rect rect) { return rect.empty() ? 0 : rect.Width * rect.Height; }
		/// <summary>
		/// Same zero-for-empty rule for the sdk types. The result is int for sdk.Rect and sdk.Size,
		/// float for RectF and SizeF.
		/// </summary>
		public static int area(this sdk.Size size) { return size.empty() ? 0 : size.Width * size.Height; }
		public static float area(this RectF rect) { return rect.empty() ? 0 : rect.Width * rect.Height; }
		public static float area(this SizeF size) { return size.empty() ? 0 : size.Width * size.Height; }

		/// <summary>
		/// An empty rect yields null rather than an intersection, so callers must handle a null
		/// result.
		/// </summary>
		public static sdk.Rect clamp(this sdk.Rect rect, sdk.Rect region) { return rect.empty() ? null : rect.intersection(region); }
		public static RectF clamp(this RectF rect, RectF region) { return rect.empty() ? null : rect.intersection(region); }

		public static Rect toI32(this Rect rect)
		{
			// Converting the edges first and then taking differences means two rects sharing an
			// edge before conversion still share it afterwards. The same double always maps to the
			// same integer.
			long x0 = rect.Left.toInt32(false);
			long y0 = rect.Top.toInt32(false);
			long x1 = rect.Right.toInt32(false);
			long y1 = rect.Bottom.toInt32(false);
			return new Rect(x0, y0, x1-x0, y1-y0);
		}
		public static Rect round(this Rect rect)
		{
			// Same edge-first scheme as toI32, with round on each edge. floor and ceil below
			// differ only in the conversion used.
			long x0 = rect.Left.round();
			long y0 = rect.Top.round();
			long x1 = rect.Right.round();
			long y1 = rect.Bottom.round();
			return new Rect(x0, y0, x1-x0, y1-y0);
		}
		public static Rect floor(this Rect rect)
		{
			long x0 = rect.Left.floor();
			long y0 = rect.Top.floor();
			long x1 = rect.Right.floor();
			long y1 = rect.Bottom.floor();
			return new Rect(x0, y0, x1-x0, y1-y0);
		}
		public static Rect ceil(this Rect rect)
		{
			long x0 = rect.Left.ceil();
			long y0 = rect.Top.ceil();
			long x1 = rect.Right.ceil();
			long y1 = rect.Bottom.ceil();
			return new Rect(x0, y0, x1-x0, y1-y0);
		}
        public static Size round(this Size size)
        {
			// A size has no edges to keep aligned, so each dimension is converted on its own.
			return new Size(size.Width.round(), size.Height.round());
        }
        public static Size floor(this Size size)
        {
			return new Size(size.Width.floor(), size.Height.floor());
        }
        public static Size ceil(this Size size)
        {
			return new Size(size.Width.ceil(), size.Height.ceil());
        }
        public static bool contains(this Rect rect, Point pt)
		{
			// WPF's Rect.Contains includes the right and bottom edges. ptInRect below excludes
			// them.
			return rect.Contains(pt);
		}
		public static bool ptInRect(this Rect rect, Point pt)
		{
			// Half-open test: for Rect(0, 0, 10, 10), the point (10, 5) is outside here but inside
			// contains().
			return pt.X>=rect.Left && pt.X<rect.Right && pt.Y>=rect.Top && pt.Y<rect.Bottom;
		}
		public static bool in_(this Point pt, Rect rect)
		{
			// Uses the half-open ptInRect, not contains.
			return ptInRect(rect, pt);
		}
		public static Rect lessOrEqualEven(this Rect rect)
		{
			// Each dimension is floored, then lowered by one when odd: if floor gives 7, the width
			// becomes 6. Left and Top are kept, so the rect only shrinks toward its top-left.
			var cw = rect.Width.floor();
			cw = cw%2==0 ? cw : cw-1; 
			var ch = rect.Height.floor();
			ch = ch%2==0 ? ch : ch-1; 
			return new Rect(rect.Left, rect.Top, cw, ch);
		}
		//visual extension
		public static P clear<P>(this P panel) where P:Panel
		{
			// A null panel or null Children does nothing, and the panel is returned for chaining.
			panel?.Children?.Clear();
			return panel;
		}
		public static bool contains<P, F>(this P panel, F element)
			where P:Panel
			where F:UIElement
		{
			// False when either element or panel is null.
			return element!=null && panel?.Children?.Contains(element) == true;
		}
		public static bool in_<P, F>(this F element, P panel)
			where P:Panel
			where F:UIElement
		{
			// Goes through contains, so a null panel gives false instead of throwing.
			return panel.contains(element);
		}
		public static P remove<P, F>(this P panel, F element)
			where P:Panel
			where F:UIElement
		{
			// Removes only a child of this very panel; otherwise nothing changes.
			if(element!=null && panel?.Children?.Contains(element) == true)
				panel?.Children?.Remove(element);
			return panel;
		}
		public static P add<P, F>(this P panel, F element)
			where P:Panel
			where F:UIElement
		{
			// The check stops a second add to the same panel. WPF also refuses an element that
			// already has another parent, so remove it from that panel first.
			if(element!=null && panel?.Children?.Contains(element) != true)
				panel?.Children?.Add(element);
			return panel;
		}
		public static F setLeft<F>(this F element, double left)
			where F:UIElement
		{
			// Canvas.Left is an attached property. Any element stores it, but only a parent Canvas
			// acts on it.
			if(element!=null)
				Canvas.SetLeft(element, left);
			return element;
		}
		public static F setTop<F>(this F element, double top)
			where F:UIElement
		{
			if(element!=null)
				Canvas.SetTop(element, top);
			return element;
		}
		public static F setLeftTop<F>(this F element, Point lt)
			where F:UIElement
		{
			if(element!=null)
			{
				Canvas.SetLeft(element, lt.X);
				Canvas.SetTop(element, lt.Y);
			}
			return element;
		}
		public static F setLeftTop<F>(this F element, double left, double top)
			where F:UIElement
		{
			if(element!=null)
			{
				Canvas.SetLeft(element, left);
				Canvas.SetTop(element, top);
			}
			return element;
		}
		public static Point? getLeftTop<F>(this F element)
			where F:UIElement
		{
			if(element==null)
				return null;
			// GetLeft and GetTop return NaN for a property never set, so the point may hold NaN.
			return new Point(Canvas.GetLeft(element), Canvas.GetTop(element));
		}
		public static Point? getLeftTop<P, F>(this F element, P panel)
			where P:Panel
			where F:UIElement
		{
			// Membership in panel is checked, but the coordinates are still Canvas.Left and Top,
			// which only a Canvas parent uses.
			if(!panel.contains(element))
				return null;
			return new Point(Canvas.GetLeft(element), Canvas.GetTop(element));
		}
		public static Point? getCenter<P, F>(this F element, P panel)
			where P:Panel
			where F:UIElement
		{
			if(!panel.contains(element))
				return null;
			// RenderSize is zero until layout has run, so before that this returns the top-left
			// point.
			return new Point(Canvas.GetLeft(element) + element.RenderSize.Width/2, Canvas.GetTop(element) + element.RenderSize.Height/2);
		}
		public static F setRightBottom<F>(this F element, Point rb)
			where F:UIElement
		{
			if(element!=null)
			{
				// Canvas.Right and Bottom are distances from the canvas's right and bottom edges.
				// Where Left or Top is also set, Canvas uses those instead.
				Canvas.SetRight(element, rb.X);
				Canvas.SetBottom(element, rb.Y);
			}
			return element;
		}
		public static Point? getRightBottom<F>(this F element)
			where F:UIElement
		{
			if(element==null)
				return null;
			return new Point(Canvas.GetRight(element), Canvas.GetBottom(element));
		}
		public static Point? getRightBottom<P, F>(this F element, P panel)
			where P:Panel
			where F:UIElement
		{
			if(!panel.contains(element))
				return null;
			return new Point(Canvas.GetRight(element), Canvas.GetBottom(element));
		}
		public static C move<C, F>(this C canvas, F element, Point lt)
			where C:Canvas
			where F:UIElement
		{
			// Only moves an element that is already a child of this canvas; anything else is
			// ignored.
			if(element!=null && canvas?.Children?.Contains(element)==true)
				element.setLeftTop(lt);
			return canvas;
		}
		public static C move<C, F>(this C canvas, F element, double left, double top)
			where C:Canvas
			where F:UIElement
		{
			return canvas.move(element, new Point(left, top));
		}
		public static F move<F>(this F element, Point lt)
			where F:UIElement
		{
			if(element!=null)
				element.setLeftTop(lt);
			return element;
		}
		public static F move<F>(this F element, double left, double top)
			where F:UIElement
		{
			// A null element comes back as null through the conditional call.
			return element?.move(new Point(left, top));
		}
		public static F removeFrom<P, F>(this F element, P panel)
			where P:Panel
			where F:UIElement
		{
			// Returns the element rather than the panel, so a chain continues on the element.
			panel.remove(element);
			return element;
		}
		public static F addTo<P, F>(this F element, P panel)
			where P:Panel
			where F:UIElement
		{
			panel.add(element);
			return element;
		}
		public static F setToolTipOpen<F>(this F element, bool value, bool reopen=false)
			where F:FrameworkElement
		{
			// Acts only when ToolTip holds a ToolTip object; string content is left alone. With
			// reopen, an open tooltip is closed first, so setting true shows it again.
			if(element!=null && element.ToolTip is ToolTip tt)
			{
				if(reopen)
					tt.setOpen(false);
				tt.setOpen(value);
			}
			return element;
		}
		public static F setOpacity<F>(this F element, double value)
			where F:FrameworkElement
		{
			if(element!=null)
				element.Opacity = value;
			return element;
		}
		public static F setWidth<F>(this F element, double width)
			where F:FrameworkElement
		{
			// No null check here, unlike the setters above: element must not be null.
			element.Width = width;
			return element;
		}
		public static F setHeight<F>(this F element, double height)
			where F:FrameworkElement
		{
			element.Height = height;
			return element;
		}
		public static F setSize<F>(this F element, double width, double height)
			where F:FrameworkElement
		{
			element.Width = width;
			element.Height = height;
			return element;
		}
		public static F setSize<F>(this F element, Size size)
			where F:FrameworkElement
		{
			return element.setSize(size.Width, size.Height);
		}

		public static S scale<S>(this S shape, double ratiow=1, double ratioh=1)
			where S:Shape
		{
			// Multiplies the explicit Width and Height. An unset one is NaN and stays NaN. Ratios
			// of exactly 1 skip the writes.
			if(shape!=null && (ratiow!=1 || ratioh!=1))
			{
				shape.Width *= ratiow;
				shape.Height *= ratioh;
			}
			return shape;
		}
		public static S offset<S>(this S shape, double x, double y)
			where S:Shape
		{
			// Shifts the current Canvas.Left and Top. Unset NaN positions stay NaN.
			if(shape!=null)
			if(shape.getLeftTop() is Point lt)
				shape.setLeftTop(new Point(lt.X+x, lt.Y+y));
			return shape;
		}
		public static Line set(this Line line, double x1, double y1, double x2, double y2)
		{
			if(line!=null)
			{
				line.X1 = x1;
				line.Y1 = y1;
				line.X2 = x2;
				line.Y2 = y2;
			}
			return line;
		}
        public static UIElementCollection foreach_(this UIElementCollection collection, Action<UIElement>? fn=null, Func<UIElement, bool>? pred=null)
		{
			if(collection != null)
			{
			    // Each child that passes pred is handed to fn. A null pred accepts every child,
			    // and a null fn does nothing.
			    foreach(var it in collection)
				if(it is UIElement ue)
			    	if(pred?.invoke(ue)??true)
			    		fn?.invoke(ue);
			}
			return collection;
		}

		//ToolTip相关：
		public static ToolTip setInitialShowDelay(this ToolTip tooltip, int msec)
        {
			// A null tooltip passes through unchanged, as in every ToolTip helper below.
			if(tooltip!=null)
				ToolTipService.SetInitialShowDelay(tooltip, msec);
			return tooltip;
        }
		public static ToolTip setBetweenShowDelay(this ToolTip tooltip, int msec)
        {
			if(tooltip!=null)
				ToolTipService.SetBetweenShowDelay(tooltip, msec);
			return tooltip;
        }
		public static ToolTip setContent(this ToolTip tooltip, string content)
		{
			if(tooltip!=null)
				tooltip.Content = content;
			return tooltip;
		}
		public static ToolTip setOpen(this ToolTip tooltip, bool value)
        {
			if(tooltip!=null)
				tooltip.IsOpen = value;
			return tooltip;
        }
		public static ToolTip attachTo(this ToolTip tooltip, FrameworkElement element)
        {
			// Replaces any tooltip the element already had.
			if(tooltip!=null && element!=null)
				element.ToolTip = tooltip;
			return tooltip;
        }
		public static ToolTip detachFrom(this ToolTip tooltip, FrameworkElement element)
        {
			// Clears only if the element still holds this same tooltip, so one attached later
			// elsewhere survives.
			if(tooltip!=null && element!=null && element.ToolTip==tooltip)
				element.ToolTip = null;
			return tooltip;
        }
		public static Rect pixelRect(this BitmapImage bitmap)
		{
			if(bitmap==null) return new Rect();
			// Uses the bitmap's pixel counts, not its device-independent Width and Height.
			return new Rect(0, 0, bitmap.PixelWidth, bitmap.PixelHeight);
		}
		public static bool enabled(this UIElement? ue)
		{
			// A null element reads as disabled.
			return ue?.IsEnabled??false;
		}
		public static UIElement enabled(this UIElement? ue, bool value)
		{
			if(ue!=null)
				ue.IsEnabled = value;
			// A null ue is returned as null.
			return ue!;
		}
    }
}
