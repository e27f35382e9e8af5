namespace AviraLib.CustomApc
{
    /// <summary>
    /// Process-wide and settable by anyone. Null until assigned.
    /// </summary>
    public static class ApiKey
    {
        public static string Key { get; set; }
    }
}
