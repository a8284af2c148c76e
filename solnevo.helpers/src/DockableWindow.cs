/*
 * A Window subclass that adds nothing beyond the base constructor.
 */
using System.Windows;

namespace solnevo
{
  public class DockableWindow : Window
  {
    public DockableWindow() : base() { }
  }
}
