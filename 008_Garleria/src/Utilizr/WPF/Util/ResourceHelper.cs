using System;
using System.Reflection;

namespace Utilizr.WPF.Util
{
    public static class ResourceHelper
    {
        /// <summary>
        /// The pack URI of an image in the app's "images" folder.
        /// </summary>
        public static Uri GetImageUri(string fileName)
        {
            return new Uri($"pack://application:,,,/{Assembly.GetEntryAssembly()?.GetName().Name};component/images/{fileName}", UriKind.Absolute);
        }
    }
}
