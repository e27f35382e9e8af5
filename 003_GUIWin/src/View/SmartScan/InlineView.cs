namespace GUI.Win.View.SmartScan
{
    public enum InlineView
    {
        Working,
        Complete,
        Success,
        Failure
    }
}
