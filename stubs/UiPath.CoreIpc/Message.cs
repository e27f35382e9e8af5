namespace UiPath.CoreIpc
{
    /// <summary>
    /// Replacement for the Message of the UiPath.CoreIpc library (outside code, not served here):
    /// the call context that every IPC method takes. Callers pass new Message(), which names no
    /// client; the serving end (Utilizr.IPC) hands the service a Message naming the client's
    /// connection (ClientKey) and program (Path) instead.
    /// </summary>
    public class Message
    {
        public string Path { get; set; }

        public string ClientKey { get; set; }

        public string Authentication { get; set; }
    }
}
