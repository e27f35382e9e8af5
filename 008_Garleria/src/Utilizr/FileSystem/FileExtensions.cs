using System;
using System.Collections.Generic;

namespace Utilizr.FileSystem
{
    /// <summary>
    /// Entries have no leading dot and match case-insensitively, so an extension from
    /// Path.GetExtension must have its dot stripped before lookup.
    /// </summary>
    public static class FileExtensions
    {
        public static readonly HashSet<string> Photos = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "jpg", "jpeg", "jpe", "jfif", "png", "gif", "bmp", "dib", "tif", "tiff", "webp", "heic", "heif",
            "ico", "raw", "cr2", "nef", "arw", "dng", "orf", "rw2", "psd", "svg",
        };

        public static readonly HashSet<string> Documents = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "txt", "rtf", "pdf", "doc", "docx", "docm", "dot", "dotx", "odt", "xls", "xlsx", "xlsm", "ods", "csv",
            "ppt", "pptx", "pps", "ppsx", "odp", "xps", "epub", "md", "pages", "numbers", "key",
        };

        public static readonly HashSet<string> Videos = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "mp4", "m4v", "mov", "avi", "wmv", "mkv", "flv", "webm", "mpg", "mpeg", "m2ts", "mts", "3gp", "3g2",
            "vob", "ogv", "asf", "rm", "rmvb",
        };
    }
}
