namespace Utilizr.VPN
{
    /// <summary>
    /// Controls the VPN connection for the app. Its members come with the VPN work; AppState only
    /// holds the controller it is given.
    /// </summary>
    public interface IVPNController
    {
    }
}
