using System;
using System.Reflection;

namespace Utilizr.WPF.Util
{
    public static class ResourceHelper
    {
        public static Uri GetImageUri(string fileName)
        {
            // Points into the images folder of the entry assembly's resources.
            return new Uri($"pack://application:,,,/{Assembly.GetEntryAssembly()?.GetName().Name};component/images/{fileName}", UriKind.Absolute);
        }
    }
}
