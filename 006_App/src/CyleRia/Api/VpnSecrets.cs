using System.IO;
using Utilizr;
using Utilizr.Crypto;
using Utilizr.Hardware;
using Utilizr.Info;

namespace CyleRia.Api
{
    /// <summary>
    /// Unlike the plain JSON files here, the whole file is encrypted with a hardware-derived key
    /// before writing and decrypted on load.
    /// </summary>
    public class VpnSecrets : Loadable<VpnSecrets>
    {
        public string OpenVpnConfig { get; set; }

        protected override string CustomDeserializeStep(string source)
        {
            return StringEncrypter.DecryptString(source, UniqueID.GenerateUniqueHardwareID());
        }

        protected override string CustomSerializeStep(string source)
        {
            return StringEncrypter.EncryptString(source, UniqueID.GenerateUniqueHardwareID());
        }

        protected override string getLoadPath()
        {
            return Path.Combine(AppInfo.DataDirectory, "vpnSecrets.dat");
        }
    }
}
