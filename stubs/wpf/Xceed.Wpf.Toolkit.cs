// Stands in for Xceed.Wpf.Toolkit (package Extended.Wpf.Toolkit): IntegerUpDown, DateTimePicker, SpinEventArgs, DateTimePart
// and their common base Primitives.UpDownBase<T>, with only the members the program uses. Templates: Themes/Generic.xaml.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using Xceed.Wpf.Toolkit.Primitives;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit.Primitives")]
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace Xceed.Wpf.Toolkit
{
	/// <summary>Raised by a spin button or arrow key, before the value changes.</summary>
	public class SpinEventArgs : RoutedEventArgs
	{
	}

	/// <summary>The part of a date and time that spinning changes.</summary>
	public enum DateTimePart
	{
		Year,
		Month,
		Day,
		Hour24,
		Minute,
		Second,
		Other,
	}

	/// <summary>An int? text box with spin buttons, kept between Minimum and Maximum.</summary>
	public class IntegerUpDown : UpDownBase<int?>
	{
		static IntegerUpDown()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(IntegerUpDown), new FrameworkPropertyMetadata(typeof(IntegerUpDown)));
		}

		public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
			nameof(Minimum), typeof(int?), typeof(IntegerUpDown), new PropertyMetadata(int.MinValue, (d, e) => d.CoerceValue(ValueProperty)));

		public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
			nameof(Maximum), typeof(int?), typeof(IntegerUpDown), new PropertyMetadata(int.MaxValue, (d, e) => d.CoerceValue(ValueProperty)));

		public int? Minimum { get => (int?)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }

		public int? Maximum { get => (int?)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }

		protected override int? coerce(int? value)
		{
			if (value == null) { return null; }
			int v = value.Value;
			if (Maximum != null && v > Maximum.Value) { v = Maximum.Value; }
			if (Minimum != null && v < Minimum.Value) { v = Minimum.Value; }
			return v;
		}

		protected override void spin(bool increase)
		{
			long v = (long)(Value ?? 0) + (increase ? 1 : -1);
			Value = (int)Math.Clamp(v, int.MinValue, int.MaxValue);
		}

		protected override string toText(int? value) => value?.ToString(CultureInfo.CurrentCulture) ?? "";

		protected override bool tryParse(string text, out int? value)
		{
			value = null;
			if (int.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out int v) == false) { return false; }
			value = v;
			return true;
		}
	}

	/// <summary>
	/// A date and time text box ("yyyy-MM-dd HH:mm:ss") with spin buttons and a drop-down calendar. The caret gives
	/// CurrentDateTimePart; a spin changes that part by Step and selects it, as does setting the part from code.
	/// </summary>
	[TemplatePart(Name = "PART_Calendar", Type = typeof(System.Windows.Controls.Calendar))]
	public class DateTimePicker : UpDownBase<DateTime?>
	{
		const string FORMAT = "yyyy-MM-dd HH:mm:ss";

		// start index of each part in FORMAT, in DateTimePart order up to Second
		static readonly int[] PART_START = { 0, 5, 8, 11, 14, 17 };
		static readonly int[] PART_LENGTH = { 4, 2, 2, 2, 2, 2 };

		static DateTimePicker()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(DateTimePicker), new FrameworkPropertyMetadata(typeof(DateTimePicker)));
		}

		public static readonly DependencyProperty CurrentDateTimePartProperty = DependencyProperty.Register(
			nameof(CurrentDateTimePart), typeof(DateTimePart), typeof(DateTimePicker), new PropertyMetadata(DateTimePart.Other, (d, e) => ((DateTimePicker)d).selectPart()));

		public static readonly DependencyProperty StepProperty = DependencyProperty.Register(
			nameof(Step), typeof(int), typeof(DateTimePicker), new PropertyMetadata(1));

		public DateTimePart CurrentDateTimePart { get => (DateTimePart)GetValue(CurrentDateTimePartProperty); set => SetValue(CurrentDateTimePartProperty, value); }

		public int Step { get => (int)GetValue(StepProperty); set => SetValue(StepProperty, value); }

		System.Windows.Controls.Calendar _calendar;

		bool _selecting;

		public override void OnApplyTemplate()
		{
			if (TextBox != null) { TextBox.SelectionChanged -= onTextSelectionChanged; }
			if (_calendar != null) { _calendar.SelectedDatesChanged -= onCalendarSelectedDatesChanged; }
			base.OnApplyTemplate();
			if (TextBox != null) { TextBox.SelectionChanged += onTextSelectionChanged; }
			_calendar = GetTemplateChild("PART_Calendar") as System.Windows.Controls.Calendar;
			if (_calendar != null) { _calendar.SelectedDatesChanged += onCalendarSelectedDatesChanged; }
		}

		void onCalendarSelectedDatesChanged(object sender, SelectionChangedEventArgs e)
		{
			if (_calendar.SelectedDate is DateTime date)
			{
				Value = date.Date + (Value ?? DateTime.Now).TimeOfDay;
			}
		}

		void onTextSelectionChanged(object sender, RoutedEventArgs e)
		{
			if (_selecting || UpdatingText) { return; }
			int caret = TextBox.CaretIndex;
			var part = DateTimePart.Other;
			for (int i = 0; i < PART_START.Length; i++)
			{
				if (caret >= PART_START[i] && caret <= PART_START[i] + PART_LENGTH[i]) { part = (DateTimePart)i; break; }
			}
			// Following the caret selects no text, so typing is left alone.
			_selecting = true;
			CurrentDateTimePart = part;
			_selecting = false;
		}

		void selectPart()
		{
			int i = (int)CurrentDateTimePart;
			if (_selecting || TextBox == null || i >= PART_START.Length || TextBox.Text.Length < FORMAT.Length) { return; }
			_selecting = true;
			TextBox.Select(PART_START[i], PART_LENGTH[i]);
			_selecting = false;
		}

		protected override void spin(bool increase)
		{
			DateTime v = Value ?? DateTime.Now;
			int n = increase ? Step : -Step;
			switch (CurrentDateTimePart)
			{
				case DateTimePart.Year: v = v.AddYears(n); break;
				case DateTimePart.Month: v = v.AddMonths(n); break;
				case DateTimePart.Day: v = v.AddDays(n); break;
				case DateTimePart.Hour24: v = v.AddHours(n); break;
				case DateTimePart.Minute: v = v.AddMinutes(n); break;
				case DateTimePart.Second: v = v.AddSeconds(n); break;
				default: return;
			}
			Value = v;
			selectPart();
		}

		protected override string toText(DateTime? value) => value?.ToString(FORMAT, CultureInfo.InvariantCulture) ?? "";

		protected override bool tryParse(string text, out DateTime? value)
		{
			value = null;
			if (DateTime.TryParseExact(text, FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime v) == false) { return false; }
			value = v;
			return true;
		}

		protected override void onInvalidText() => updateText();
	}
}

namespace Xceed.Wpf.Toolkit.Primitives
{
	/// <summary>
	/// Common base of the up-down controls: a Value shown in the template's PART_TextBox, spun by PART_IncreaseButton,
	/// PART_DecreaseButton or the arrow keys (Spinned is raised first), and committed from the text by CommitInput,
	/// Enter or leaving the text box.
	/// </summary>
	[TemplatePart(Name = "PART_TextBox", Type = typeof(TextBox))]
	[TemplatePart(Name = "PART_IncreaseButton", Type = typeof(ButtonBase))]
	[TemplatePart(Name = "PART_DecreaseButton", Type = typeof(ButtonBase))]
	public abstract class UpDownBase<T> : Control
	{
		public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
			nameof(Value), typeof(T), typeof(UpDownBase<T>),
			new FrameworkPropertyMetadata(default(T), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
				(d, e) => ((UpDownBase<T>)d).updateText(), (d, v) => ((UpDownBase<T>)d).coerce((T)v)));

		public T Value { get => (T)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }

		public event EventHandler<SpinEventArgs> Spinned;

		protected TextBox TextBox { get; private set; }

		ButtonBase _increase;

		ButtonBase _decrease;

		public override void OnApplyTemplate()
		{
			if (TextBox != null)
			{
				TextBox.PreviewKeyDown -= onTextPreviewKeyDown;
				TextBox.LostFocus -= onTextLostFocus;
			}
			if (_increase != null) { _increase.Click -= onIncreaseClick; }
			if (_decrease != null) { _decrease.Click -= onDecreaseClick; }

			base.OnApplyTemplate();

			TextBox = GetTemplateChild("PART_TextBox") as TextBox;
			_increase = GetTemplateChild("PART_IncreaseButton") as ButtonBase;
			_decrease = GetTemplateChild("PART_DecreaseButton") as ButtonBase;

			if (TextBox != null)
			{
				TextBox.PreviewKeyDown += onTextPreviewKeyDown;
				TextBox.LostFocus += onTextLostFocus;
			}
			if (_increase != null) { _increase.Click += onIncreaseClick; }
			if (_decrease != null) { _decrease.Click += onDecreaseClick; }
			updateText();
		}

		/// <summary>Takes the text box's text as the value; text that does not parse leaves the value as it is.</summary>
		public void CommitInput()
		{
			if (TextBox == null) { return; }
			if (tryParse(TextBox.Text, out T value)) { Value = value; updateText(); }
			else { onInvalidText(); }
		}

		void onIncreaseClick(object sender, RoutedEventArgs e) => doSpin(true);

		void onDecreaseClick(object sender, RoutedEventArgs e) => doSpin(false);

		void onTextLostFocus(object sender, RoutedEventArgs e) => CommitInput();

		void onTextPreviewKeyDown(object sender, KeyEventArgs e)
		{
			switch (e.Key)
			{
				case Key.Enter: CommitInput(); break;
				case Key.Up: doSpin(true); e.Handled = true; break;
				case Key.Down: doSpin(false); e.Handled = true; break;
			}
		}

		void doSpin(bool increase)
		{
			Spinned?.Invoke(this, new SpinEventArgs());
			spin(increase);
		}

		/// <summary>True while the text box is being refilled from the value.</summary>
		protected bool UpdatingText { get; private set; }

		protected void updateText()
		{
			if (TextBox == null) { return; }
			UpdatingText = true;
			TextBox.Text = toText(Value);
			UpdatingText = false;
		}

		protected virtual T coerce(T value) => value;

		protected virtual void onInvalidText() { }

		protected abstract void spin(bool increase);

		protected abstract string toText(T value);

		protected abstract bool tryParse(string text, out T value);
	}
}
