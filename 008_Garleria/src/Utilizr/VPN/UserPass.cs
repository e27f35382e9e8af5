namespace Utilizr.VPN
{
    /// <summary>
    /// Immutable pair. The password is held as a plain string.
    /// </summary>
    public class UserPass
    {
        public UserPass(string username, string password)
        {
            Username = username;
            Password = password;
        }

        public string Username { get; }

        public string Password { get; }
    }
}
