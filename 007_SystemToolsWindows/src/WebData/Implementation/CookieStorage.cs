namespace SystemToolsWindows.WebData.Implementation
{
    /// <summary>
    /// How a browser keeps its cookies.
    /// </summary>
    public enum CookieStorage
    {
        /// <summary>An SQLite database.</summary>
        SQLite,
        /// <summary>One text file per site (Internet Explorer).</summary>
        TextFiles,
        /// <summary>A binary cookie file (Safari), which is not read.</summary>
        BinaryCookies,
    }
}
