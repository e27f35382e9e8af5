namespace Utilizr.Info
{
    public class AdditionalItem
    {
        public string Path { get; set; }

        public string PathInArchive { get; set; }
    }
}
