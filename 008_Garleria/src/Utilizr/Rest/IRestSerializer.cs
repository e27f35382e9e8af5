namespace Utilizr.Rest
{
    /// <summary>
    /// Turns a request into the body sent and a response body into its object.
    /// </summary>
    public interface IRestSerializer
    {
        string ContentType { get; }

        string Serialize(object value);

        T Deserialize<T>(string source);
    }
}
