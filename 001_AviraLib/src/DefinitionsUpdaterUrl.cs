namespace AviraLib
{
    public partial class DefinitionsUpdater
    {
        /// <summary>
        /// Both addresses go into one argument, separated by a comma, with the CDN address first.
        /// </summary>
        private static string UpdateBaseURLParameter => $"-url:{UPDATE_BASE_URL_CDN},{UPDATE_BASE_URL}";
    }
}
