using GetText;

namespace GUI.Win.Notifications.LightBox.Marketing
{
    /// <summary>
    /// A value and label pair, both fixed at construction.
    /// </summary>
    public class FreeAndTrialNagDataPoint
    {
        public ITranslatable Value { get; }

        public ITranslatable Label { get; }

        public FreeAndTrialNagDataPoint(ITranslatable value, ITranslatable label)
        {
            Value = value;
            Label = label;
        }
    }
}
