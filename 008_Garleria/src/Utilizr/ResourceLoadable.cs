using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Utilizr
{
    public class ResourceLoadable : Loadable<ResourceLoadable>
    {
        public override bool ReadOnly => true;

        /// <summary>
        /// Copies the first entry-assembly resource whose name ends with name (case ignored) and
        /// rewinds it. Returns null if nothing matches or there is no entry assembly.
        /// </summary>
        public MemoryStream Get(string name)
        {
            var assembly = Assembly.GetEntryAssembly();
            // Callers may pass just a file name. If several resources match, manifest order
            // decides.
            var resourceName = assembly?.GetManifestResourceNames().FirstOrDefault(p => p.EndsWith(name, StringComparison.OrdinalIgnoreCase));
            if (resourceName == null)
                return null;

            var result = new MemoryStream();
            using (var stream = assembly.GetManifestResourceStream(resourceName))
                stream.CopyTo(result);
            result.Position = 0;
            return result;
        }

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
            return null;
        }
    }
}
