/*
 * Holds one Version string that the Loadable base loads from and saves to c_stamp.json in the
 * application directory.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Utilizr.Info;
using Utilizr;

namespace SharedDesktop
{
    public class VersionCheck : Loadable<VersionCheck>
    {
        public string Version { get; set; }
      
        /// <summary>
        /// Both custom steps return the text unchanged, so nothing is transformed on load or save.
        /// </summary>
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
            return Path.Combine(AppInfo.AppDirectory, "c_stamp.json");
        }

    }
}
