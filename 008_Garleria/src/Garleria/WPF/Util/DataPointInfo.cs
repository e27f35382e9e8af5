using System;
using System.Collections.Generic;
using System.ComponentModel;
using GetText;

namespace Garleria.WPF.Util
{
    public class DataPointInfo : INotifyPropertyChanged, ICloneable
    {
        private readonly Func<long, string> _format;
        private long _total;

        public event PropertyChangedEventHandler PropertyChanged;

        public virtual ITranslatable Label { get; }

        public long Total
        {
            get => _total;
            set
            {
                if (_total == value)
                    return;
                _total = value;
                // Label is raised too, because the plural subclass builds its label from Total.
                OnPropertyChanged(nameof(Total), nameof(TotalString), nameof(Label));
            }
        }

        /// <summary>
        /// Without a formatter this falls back to long.ToString in the current culture.
        /// </summary>
        public virtual string TotalString => _format != null ? _format(Total) : Total.ToString();

        public DataPointInfo(ITranslatable label, Func<long, string> format)
        {
            Label = label;
            _format = format;
        }

        public virtual object Clone()
        {
            // Total is set through the property, so the clone starts with the same value but has
            // no PropertyChanged subscribers.
            return new DataPointInfo(Label, _format) { Total = Total };
        }

        protected void OnPropertyChanged(params string[] propertyNames)
        {
            foreach (var name in propertyNames)
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    public class DataPointInfoPlural : DataPointInfo
    {
        private readonly string[] _totalForms;
        private readonly string[] _labelForms;

        /// <summary>
        /// Both form arrays need at least two entries, singular first and plural second; the label
        /// is rebuilt on every read.
        /// </summary>
        public override ITranslatable Label => L._ip(_labelForms[0], _labelForms[1], () => Total, () => L.args(Total));

        public override string TotalString => L._ip(_totalForms[0], _totalForms[1], () => Total, () => L.args(Total)).Translation;

        /// <summary>
        /// Passes a null label and format because Label and TotalString are both overridden here.
        /// </summary>
        public DataPointInfoPlural(string[] totalForms, string[] labelForms) : base(null, null)
        {
            _totalForms = totalForms;
            _labelForms = labelForms;
        }

        public override object Clone()
        {
            return new DataPointInfoPlural(_totalForms, _labelForms) { Total = Total };
        }
    }

    public static class DataPointInfoEx
    {
        /// <summary>
        /// Each point that changes raises its own notifications; points already at zero raise none.
        /// </summary>
        public static void ClearTotals(this IEnumerable<DataPointInfo> dataPoints)
        {
            foreach (var dataPoint in dataPoints)
                dataPoint.Total = 0;
        }
    }

    public enum OperationControlState
    {
        Stopped,
        Started
    }

    public class PercentEventArgs : EventArgs
    {
        public double Percent { get; }

        public PercentEventArgs(double percent)
        {
            Percent = percent;
        }
    }
}
