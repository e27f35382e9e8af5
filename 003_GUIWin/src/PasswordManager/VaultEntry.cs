namespace PasswordManager
{
    /// <summary>
    /// Serialized as JSON inside the vault; renaming a property stops it loading from existing
    /// files.
    /// </summary>
    public class VaultEntry
    {
        public string Title { get; set; }
        public string Url { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }
}
