namespace GUI.Win.ViewModel
{
    public enum NavCategory
    {
        Security,
        Tuneup
    }

    /// <summary>
    /// Lets a page supply its own navigation entry.
    /// </summary>
    public interface INavigationProvider
    {
        NavigationItemViewModel NavItemVm { get; }
    }

    public interface IGroupNavigationProvider
    {
        NavigationGroupViewModel NavGroupVm { get; }
    }
}
