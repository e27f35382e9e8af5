namespace SystemToolsWindows.WebData
{
    /// <summary>
    /// The web browsers whose data can be read and cleaned.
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
