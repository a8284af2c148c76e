namespace solnevo
{
    /// <summary>
    /// The date-and-time picker of the clip copy and go-to windows (Xceed's DateTimePicker; the
    /// windows use its Value, CurrentDateTimePart, Step, CommitInput and Spinned).
    /// </summary>
    public class DateTimePicker : Xceed.Wpf.Toolkit.DateTimePicker
    {
    }
}
