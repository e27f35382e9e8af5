namespace Utilizr.VPN
{
    /// <summary>
    /// The credentials a provider signs in to the VPN server with.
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
