namespace Utilizr.VPN
{
    public interface IVPNController
    {
    }
}
