namespace Utilizr.Rest
{
    public interface IRestSerializer
    {
        /// <summary>
        /// Sent as Accept, and as Content-Type whenever there is a body.
        /// </summary>
        string ContentType { get; }

        string Serialize(object value);

        T Deserialize<T>(string source);
    }
}
