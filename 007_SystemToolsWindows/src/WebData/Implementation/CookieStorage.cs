namespace SystemToolsWindows.WebData.Implementation
{
    /// <summary>
    /// How a browser keeps its cookies on disk, which decides whether and how they can be read.
    /// </summary>
    public enum CookieStorage
    {
        SQLite,
        TextFiles,
        BinaryCookies,
    }
}
