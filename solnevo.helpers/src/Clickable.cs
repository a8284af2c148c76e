/*
 * Wraps a UIElement so that a left press followed by a left release on it, while it is enabled,
 * raises Clicked, and a press with ClickCount 2 raises DoubleClicked. _mouseDown is the shared
 * press flag: the preview press sets it and leaving the element clears it. The preview release
 * raises Clicked only when clearing the flag through @set returns true. Implicit conversions make
 * the wrapper and the element interchangeable, and addTo puts the element into a panel while
 * returning the wrapper for chaining.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using sdk;

namespace solnevo
{
  public class Clickable<T> : SRWLockable where T : UIElement
  {
    protected T _element;
    protected int _mouseDown;

    public Clickable(T element)
    {
      // With a null element no handlers are attached, and IsEnabled then reads false and ignores
      // writes.
      if (element != null)
      {
        _element = element;
        _element.PreviewMouseDown += onPreviewMouseDown;
        _element.PreviewMouseUp += onPreviewMouseUp;
        _element.MouseDown += onMouseButtonDown;
        _element.MouseEnter += onMouseEnter;
        _element.MouseLeave += onMouseLeave;
        // Clearing the flag on leave means a press that is released outside the element raises no
        // click.
        _element.MouseLeave += (s, e) => _mouseDown.@set(false);
        _element.IsEnabledChanged += onIsEnabledChanged;
      }
    }

    private void onPreviewMouseDown(object s, MouseButtonEventArgs e)
    {
      if (_element.enabled() && e.LeftButton == MouseButtonState.Pressed)
        _mouseDown.@set(true);
    }

    private void onPreviewMouseUp(object s, MouseButtonEventArgs e)
    {
      if (_element.enabled() && e.LeftButton == MouseButtonState.Released && _mouseDown.@set(false))
      {
        onMouseLeftButtonClicked(s, e);
      }
    }

    protected virtual void onMouseButtonDown(object s, MouseButtonEventArgs e)
    {
      // Fires on the second press itself, not on its release.
      if (_element.enabled() && e.LeftButton == MouseButtonState.Pressed && e.ClickCount == 2)
      {
        onMouseLeftButtonDoubleClicked(s, e);
      }
    }

    public event MouseButtonEventHandler Clicked;

    public event MouseButtonEventHandler DoubleClicked;

    protected virtual void onMouseLeftButtonClicked(object s, MouseButtonEventArgs e)
    {
      Clicked?.Invoke(s, e);
    }

    protected virtual void onMouseLeftButtonDoubleClicked(object s, MouseButtonEventArgs e)
    {
      DoubleClicked?.Invoke(s, e);
    }

    protected virtual void onMouseEnter(object s, MouseEventArgs e)
    {
      return;
    }

    protected virtual void onMouseLeave(object s, MouseEventArgs e)
    {
      return;
    }

    protected virtual void onIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      return;
    }

    public static implicit operator T(Clickable<T> clickable) => clickable._element;

    public static implicit operator Clickable<T>(T element) => new(element);

    public static implicit operator UIElement(Clickable<T> clickable) => clickable._element;

    /// <summary>
    /// A UIElement that is not a T becomes a wrapper around null through the as cast.
    /// </summary>
    public static implicit operator Clickable<T>(UIElement element) => new(element as T);

    public bool IsEnabled
    {
      get { return _element?.IsEnabled ?? false; }
      set { if (_element != null) _element.IsEnabled = value; }
    }
  }

  public static class ClickableExtension
  {
    public static C addTo<T, C, P>(this C clickable, P panel) where T : UIElement where C : Clickable<T> where P : Panel
    {
      UIElement element = (Clickable<T>)clickable;
      panel.add(element);
      return clickable;
    }
  }
}
