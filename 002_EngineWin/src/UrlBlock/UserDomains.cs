/*
 * Stores the user's own whitelist and blacklist as a Loadable singleton, saved to an encrypted
 * file in the data directory. Both lists share the same helpers: adds and removes normalize input,
 * check for duplicates under a lock on the instance and save after each change. The Get methods
 * return copies, so callers cannot alter the stored lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using Utilizr;
using Utilizr.Crypto;
using Utilizr.Info;

namespace Engine.Win.UrlBlock
{
    class UserDomains : Loadable<UserDomains>
    {
        private readonly SecureString _passPhrase;

        [Newtonsoft.Json.JsonProperty(PropertyName = "Whitelist")]
        private List<string> _whitelist;

        [Newtonsoft.Json.JsonProperty(PropertyName = "Blacklist")]
        private List<string> _blacklist;
        public UserDomains()
        {
            _passPhrase = new SecureString();
            var passPhraseChars = "PASSPHRASE_PLACEHOLDER".ToCharArray();
            foreach (var passPhraseChar in passPhraseChars)
            {
                _passPhrase.AppendChar(passPhraseChar);
            }
        }

        internal List<string> GetWhitelistUrls()
        {
            return GetList(ref _whitelist);
        }

        internal bool AddWhitelistUrl(string url, out string validatedUrl, out bool alreadyExists)
        {
            return AddToList(ref _whitelist, url, out validatedUrl, out alreadyExists);
        }

        internal bool RemoveWhitelistUrl(string url)
        {
            return RemoveFromList(ref _whitelist, url);
        }

        internal List<string> GetBlacklistUrls()
        {
            return GetList(ref _blacklist);
        }

        internal bool AddBlacklistUrl(string url, out string validatedUrl, out bool alreadyExists)
        {
            return AddToList(ref _blacklist, url, out validatedUrl, out alreadyExists);
        }

        internal bool RemoveBlacklistUrl(string url)
        {
            return RemoveFromList(ref _blacklist, url);
        }

        private List<string> GetList(ref List<string> collection)
        {
            // A list missing from the loaded data is null. Creating it here lets every caller
            // treat it as empty.
            if (collection == null)
            {
                collection = new List<string>();
            }
            return collection.ToList();
        }

        private bool AddToList(ref List<string> collection, string url, out string validatedUrl, out bool alreadyExists)
        {
            alreadyExists = false;
            if (String.IsNullOrEmpty(url))
            {
                validatedUrl = url;
                return false;
            }

            string stripped = url;
            if (stripped.StartsWith("http://")) stripped = stripped.Substring(7);
            else if (stripped.StartsWith("https://")) stripped = stripped.Substring(8);
            if (stripped.StartsWith("www.")) stripped = stripped.Substring(4);

            lock (this)
            {
                if (collection == null)
                {
                    collection = new List<string>();
                }

                // validatedUrl is set before the duplicate test, so the caller sees the normalized
                // form even when false is returned with alreadyExists set.
                validatedUrl = stripped;

                if (collection.Any(p => p.ToUpperInvariant() == stripped.ToUpperInvariant()))
                {
                    alreadyExists = true;
                    return false;
                }

                collection.Add(validatedUrl);
                // Only a real change is saved; empty input and duplicates return false without
                // writing.
                SaveInstance();
                return true;
            }
        }

        private bool RemoveFromList(ref List<string> collection, string url)
        {
            lock (this)
            {
                if (collection == null)
                {
                    collection = new List<string>();
                }

                var found = collection.FirstOrDefault(p => p.ToUpperInvariant() == url.ToUpperInvariant());
                if (string.IsNullOrEmpty(found))
                {
                    return false;
                }

                collection.Remove(found);
                SaveInstance();
                return true;
            }
        }

        protected override string CustomDeserializeStep(string source)
        {
            // Decrypts the file text before it is parsed. CustomSerializeStep is the counterpart,
            // encrypting with the same passphrase before the text is written.
            return StringEncrypter.DecryptString(source, _passPhrase.ToUnsecureString());
        }

        protected override string CustomSerializeStep(string source)
        {
            return StringEncrypter.EncryptString(source, _passPhrase.ToUnsecureString());
        }
        protected override string getLoadPath()
        {
            return Path.Combine(AppInfo.DataDirectory, "UrlBlockUserDomains.dat");
        }
    }
}
