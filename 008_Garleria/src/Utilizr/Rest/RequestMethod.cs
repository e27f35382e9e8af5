namespace Utilizr.Rest
{
    /// <summary>
    /// The HTTP method a request is sent with.
    /// </summary>
    public enum RequestMethod
    {
        GET,
        POST,
        PUT,
        DELETE,
    }
}
