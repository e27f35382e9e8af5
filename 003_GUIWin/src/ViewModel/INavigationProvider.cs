namespace GUI.Win.ViewModel
{
    public enum NavCategory
    {
        Security,
        Tuneup
    }

    /// <summary>
    /// A module with one page in the navigation.
    /// </summary>
    public interface INavigationProvider
    {
        NavigationItemViewModel NavItemVm { get; }
    }

    /// <summary>
    /// A module with a navigation entry of its own that may hold other modules' pages.
    /// </summary>
    public interface IGroupNavigationProvider
    {
        NavigationGroupViewModel NavGroupVm { get; }
    }
}
