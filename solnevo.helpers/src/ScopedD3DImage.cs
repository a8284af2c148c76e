/*
 * Locks a WPF D3DImage for the lifetime of a guard object and unlocks it on dispose. AddDirtyRect
 * is only valid while locked, so invalidate should run inside that scope. Each operation runs
 * directly when on the dispatcher's thread, or when no dispatcher is given. Otherwise it is
 * marshalled to the dispatcher at Render priority, and the caller blocks until it finishes.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Runtime.CompilerServices;

// basic
using MathExtension = sdk.MathExtension;
// graphics
using Size = sdk.Size;
// profile
using Profile = sdk.Profile;

namespace solnevo
{
	// a scoping guard for the d3d image object
	public class ScopedD3DImage: sdk.DisposableBase
	{
		// constructors
		public ScopedD3DImage(D3DImage img, Dispatcher dispatcher = null): base()
		{
			_img = img;
			_dispatcher = dispatcher;

			if(RunningOnDispatcher)
			{
				lockImage();
			}
			else
			{
				// BeginInvoke followed by Wait makes the constructor return only after the lock
				// has actually been taken on the dispatcher thread.
				var res = _dispatcher.BeginInvoke(DispatcherPriority.Render, (Action) lockImage);
				res?.Wait();
			}
		}

		// disposable
		protected override void onDisposingManaged(bool disposing)
		{
			if(RunningOnDispatcher)
			{
				unlockImage();
			}
			else
			{
				var res = _dispatcher.BeginInvoke(DispatcherPriority.Render, (Action) unlockImage);
				res?.Wait();
			}

			base.onDisposingManaged(disposing);
		}

		// operations
		public void lockImage()
		{
			_img?.Lock();
		}

		public void unlockImage()
		{
			_img?.Unlock();
		}

		// invalidate
		public bool invalidate(Rect r)
		{
			bool handled = false;

			if(RunningOnDispatcher)
			{
				invalidateImpl(ref r);
			}
			else
			{
				_dispatcher.Invoke(DispatcherPriority.Render, (Action) (() => {
					invalidateImpl(ref r);
					return;
				}));
			}
			return handled;
		}
		public void invalidateImpl(ref Rect r)
		{
			if(!r.empty())
			{
				Int32Rect t = imageRectIntersection(r);
				if(!t.empty())
				{
					_img?.AddDirtyRect(t);
				}
			}
		}

		/* private methods */
		Int32Rect imageRectIntersection(Rect r)
		{
			Rect imageRect = new Rect(0, 0, _img?.Width ?? 0, _img?.Height ?? 0);
			imageRect.Intersect(r);
			// Left and top are floored while width and height are ceiled; for example, r (-5,
			// 10.4, 20, 30) on a 100x100 image intersects to (0, 10.4, 15, 30) and becomes
			// Int32Rect(0, 10, 15, 30).
			return new Int32Rect(
				MathExtension.toInt32(MathExtension.floor(imageRect.Left)), MathExtension.toInt32(MathExtension.floor(imageRect.Top)),
				MathExtension.toInt32(MathExtension.ceil(imageRect.Width)), MathExtension.toInt32(MathExtension.ceil(imageRect.Height)));
		}

		/* properties */
		public D3DImage Image => _img;
		/// <summary>
		/// A null dispatcher counts as being on the right thread, so calls then run on whatever
		/// thread the caller is using.
		/// </summary>
		public bool RunningOnDispatcher => _dispatcher == null || _dispatcher.Thread.ManagedThreadId == System.Threading.Thread.CurrentThread.ManagedThreadId;


		/* members */
		private D3DImage _img;
		private Dispatcher _dispatcher;
	}

	public static class D3DImageExtension
	{
		// d3d image guard
		public static ScopedD3DImage guard(this D3DImage image, Dispatcher dispatcher = null)
		{
			return new ScopedD3DImage(image, dispatcher);
		}

		public static Size size(this D3DImage image)
		{
			return image!=null ? new Size(image.PixelWidth, image.PixelHeight) : new Size(0, 0);
		}
	}
}
