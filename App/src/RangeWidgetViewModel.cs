using System;
using System.ComponentModel;

namespace solnevo
{
    /// <summary>
    /// A bounded int setting: its range and starting value.
    /// </summary>
    public class RangeDataObject
    {
        public RangeDataObject(int min, int max, int current)
        {
            Min = min;
            Max = max;
            Current = current;
        }

        public int Min { get; }

        public int Max { get; }

        public int Current { get; set; }
    }

    /// <summary>
    /// The data context of a slider and an up-down showing one RangeDataObject. Current is kept
    /// inside [Min, Max]; a start value outside the range is clamped too.
    /// </summary>
    public class RangeWidgetViewModel : INotifyPropertyChanged
    {
        private readonly RangeDataObject _data;

        public RangeWidgetViewModel(RangeDataObject data)
        {
            _data = data;
            _data.Current = clamp(_data.Current);
        }

        public int Min => _data.Min;

        public int Max => _data.Max;

        public int Current
        {
            get => _data.Current;
            set
            {
                int v = clamp(value);
                if (_data.Current != v)
                {
                    _data.Current = v;
                }
                // Raised even when clamping kept the old value, so bound widgets drop the rejected entry.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Current)));
            }
        }

        private int clamp(int value)
        {
            return (Min <= Max) ? Math.Clamp(value, Min, Max) : value;
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
