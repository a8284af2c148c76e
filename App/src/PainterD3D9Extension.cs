/*
 * Extensions that check an int ID through PainterD3D9.ID.valid and fetch a surface pointer, giving
 * IntPtr.Zero when the painter is null.
 */
namespace solnevo {
  public static class PainterD3D9Extension {
    public static bool validID(this int id) {
      return PainterD3D9.ID.valid(id);
    }

    public static System.IntPtr surfacePtr(this PainterD3D9 painter, int tid) {
      if (painter == null) return System.IntPtr.Zero;
      return painter.acquireSurfacePointer(tid);
    }
  }
}
