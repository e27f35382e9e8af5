namespace Utilizr.Info
{
    /// <summary>
    /// A file to put in a logs archive, and the folder it goes in there.
    /// </summary>
    public class AdditionalItem
    {
        public string Path { get; set; }

        public string PathInArchive { get; set; }
    }
}
