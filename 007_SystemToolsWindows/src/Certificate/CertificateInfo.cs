/*
 * Records whether a file has a readable signing certificate and the publisher its subject names,
 * falling back to a default publisher text otherwise.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Cryptography.X509Certificates;
using EDCommon;
using Newtonsoft.Json;
using Utilizr.Windows;

namespace SystemToolsWindows.Certificate
{
    [DataContract]
    [Serializable]
    public class CertificateInfo
    {
        [DataMember]
        public bool IsSigned{ get; set; }
        [DataMember]
        public string Publisher{ get; set; }

        [JsonConstructor]
        public CertificateInfo()
        {
        }

        public CertificateInfo(string file)
        {
            // When the lowercased path ends with a suffix from ResourceStrings, the signature of
            // the shortcut's target is read instead of the file itself.
            if (file.ToLower().EndsWith(ResourceStrings.aQ()))
            {
                file = ShortcutHelper.GetTargetPath(file);
            }

            try
            {
                // CreateFromSignedFile throws when no signature can be read; the catch then leaves
                // IsSigned false.
                var x509 = new X509Certificate2(X509Certificate2.CreateFromSignedFile(file));
                SetInfo(x509);
            }
            catch (Exception)
            {
                SetDefaults();
            }
        }

        private void SetDefaults()
        {
            Publisher = GetText.L._m(ResourceStrings.aq());
        }

        private void SetInfo(X509Certificate2 X509)
        {
            IsSigned = true;

            // The first comma-separated subject component that starts with the ResourceStrings
            // prefix wins, with that prefix removed; if none matches, IsSigned stays true but
            // Publisher gets the default.
            foreach (string val in X509.Subject.Split(',') )
            {
                if (val.StartsWith(ResourceStrings.aR()))
                {
                    Publisher = IsSigned ? val.Replace(ResourceStrings.aR(), string.Empty) : ResourceStrings.aq();

                    return;
                }
            }

            SetDefaults();
        }

    }
}
