using GetText;

namespace GUI.Win.Notifications.LightBox.Marketing
{
    /// <summary>
    /// One figure on a free or trial user nag, e.g. "3" "Duplicates removed".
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
