namespace Utilizr.Rest
{
    /// <summary>
    /// Names are sent verbatim as the HTTP method, so they must stay upper case.
    /// </summary>
    public enum RequestMethod
    {
        GET,
        POST,
        PUT,
        DELETE,
    }
}
