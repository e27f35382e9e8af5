namespace SystemToolsWindows.WebData
{
    /// <summary>
    /// These are the browsers the web data code handles; ToFriendlyName gives each one a display
    /// label.
    /// </summary>
    public enum Browser
    {
        InternetExplorer,
        Firefox,
        Chrome,
        Opera,
        Safari,
        Edge,
    }
}
