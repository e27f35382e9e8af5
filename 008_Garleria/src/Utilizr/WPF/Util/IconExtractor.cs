using System;
using System.Drawing;
using System.IO;
using System.Windows;

namespace Utilizr.WPF.Util
{
    public static class IconExtractor
    {
        /// <summary>
        /// Returns the file's associated icon as PNG bytes. For a missing file or any extraction
        /// error, it returns the fallback resource's raw bytes unconverted, or null if the lookup
        /// returns null.
        /// </summary>
        public static byte[] GetInstallerIcon(string path, Uri fallback)
        {
            try
            {
                if (!string.IsNullOrEmpty(path) && File.Exists(path))
                {
                    using (var icon = Icon.ExtractAssociatedIcon(path))
                    using (var bitmap = icon.ToBitmap())
                    using (var stream = new MemoryStream())
                    {
                        bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                        return stream.ToArray();
                    }
                }
            }
            catch (Exception)
            {
            }

            var resource = Application.GetResourceStream(fallback);
            if (resource == null)
                return null;
            using (var stream = new MemoryStream())
            {
                resource.Stream.CopyTo(stream);
                return stream.ToArray();
            }
        }
    }
}
