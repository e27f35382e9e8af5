using System.Collections.Generic;
using System.IO;
using Utilizr;
using Utilizr.Info;

namespace SharedDesktop
{
    public class SavapiCheck : Loadable<SavapiCheck>
    {
        public Dictionary<string, string> FileHashses { get; set; }

        /// <summary>
        /// Loaded from the application directory, not the data directory.
        /// </summary>
        public override bool ReadOnly => true;

        protected override string CustomDeserializeStep(string source)
        {
            return source;
        }

        protected override string CustomSerializeStep(string source)
        {
            return source;
        }

        protected override string getLoadPath()
        {
            return Path.Combine(AppInfo.AppDirectory, "savapi_check.json");
        }
    }
}
