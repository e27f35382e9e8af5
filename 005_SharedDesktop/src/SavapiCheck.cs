using System.Collections.Generic;
using System.IO;
using Utilizr;
using Utilizr.Info;

namespace SharedDesktop
{
    /// <summary>
    /// The MD5 of every file of the antivirus engine as published, shipped beside the program in
    /// savapi_check.json: the path below the engine folder, in lower case with '\' between
    /// folders, to the hash in lower-case hex.
    /// </summary>
    public class SavapiCheck : Loadable<SavapiCheck>
    {
        public Dictionary<string, string> FileHashses { get; set; }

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
