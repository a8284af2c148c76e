using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace solnevo
{
    /// <summary>
    /// One row of the object list: a tracking check box (TrackingWidget) and the object's colour and
    /// name (ObjectWidget, selected by click, edited by double click on PART_ColorControl or
    /// PART_NameControl). ObjectView places it on its canvas with the GraphicsExtension helpers.
    /// </summary>
    public partial class ObjectViewElement : UserControl
    {
        private readonly ObjectChecker _objectWidget;
        private readonly TrackingChecker _trackingWidget;

        public ObjectViewElement(PrivacyObject obj)
        {
            InitializeComponent();

            _objectWidget = new ObjectChecker(PART_ObjectWidget, obj?.Name ?? "");
            _trackingWidget = new TrackingChecker(PART_TrackingWidget, PART_TrackingMark, obj?.Name ?? "");

            ObjectName = obj?.Name ?? "";
            ObjectColor = obj?.Color;
        }

        public ObjectChecker ObjectWidget => _objectWidget;

        public TrackingChecker TrackingWidget => _trackingWidget;

        public string ObjectName
        {
            get => PART_NameControl.Text;
            set
            {
                PART_NameControl.Text = value;
                _objectWidget.ObjectName = value;
                _trackingWidget.ObjectName = value;
            }
        }

        public sdk.Color ObjectColor
        {
            set { PART_ColorControl.Background = (value != null) ? new SolidColorBrush(value.toColor()) : null; }
        }

        public void updateLayout()
        {
            _objectWidget.updateLayout();
            _trackingWidget.updateLayout();
        }
    }

    /// <summary>
    /// The selectable colour-and-name part of an object row; shaded while checked.
    /// </summary>
    public class ObjectChecker : ObjectCheckerBase<Grid>
    {
        private static readonly Brush CHECKED = new SolidColorBrush(Color.FromArgb(0x60, 0x5A, 0xB4, 0xFF));

        public ObjectChecker(Grid element, string objectName) : base(element, objectName)
        {
        }

        /// <summary>
        /// PreviewClick handlers get the checker itself as sender.
        /// </summary>
        protected override void onPreviewMouseLeftButtonClicked(object s, MouseButtonEventArgs e)
        {
            base.onPreviewMouseLeftButtonClicked(this, e);
        }

        public override void updateLayout()
        {
            _element.Background = IsChecked ? CHECKED : Brushes.Transparent;
            _element.Opacity = _element.IsEnabled ? 1.0 : 0.5;
        }
    }

    /// <summary>
    /// The tracking check box of an object row; shows its mark while checked.
    /// </summary>
    public class TrackingChecker : ObjectCheckerBase<Border>
    {
        private readonly UIElement _mark;

        public TrackingChecker(Border element, UIElement mark, string objectName) : base(element, objectName)
        {
            _mark = mark;
        }

        /// <summary>
        /// PreviewClick handlers get the checker itself as sender.
        /// </summary>
        protected override void onPreviewMouseLeftButtonClicked(object s, MouseButtonEventArgs e)
        {
            base.onPreviewMouseLeftButtonClicked(this, e);
        }

        public override void updateLayout()
        {
            _mark.Visibility = IsChecked ? Visibility.Visible : Visibility.Hidden;
            _element.Opacity = _element.IsEnabled ? 1.0 : 0.5;
        }
    }
}
