/*
 * Declares an empty Grid subclass and an empty plain class.
 */
using System.Windows;
using System.Windows.Controls;

namespace solnevo;

public class PhotoGrid : Grid
{
  public PhotoGrid() : base() { }
}

public class VitualList
{
  public VitualList() { }
}
