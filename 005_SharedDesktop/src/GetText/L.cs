using System;
using System.Dynamic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using NGettext;
using Utilizr.Info;

namespace GetText
{
    public static class L
    {
        private const string DOMAIN = "messages";
        private const string LOCALE_FOLDER = "locale";

        /// <summary>
        /// Matches %s, %d and positional forms such as %2$s, where the number is one-based.
        /// </summary>
        private static readonly Regex PRINTF_PLACEHOLDER = new Regex(@"%(?:(\d+)\$)?[sd]");

        /// <summary>
        /// Volatile, so a catalog swapped by SetLanguage is seen on other threads. The initial
        /// empty catalog returns message ids unchanged.
        /// </summary>
        private static volatile ICatalog _catalog = new Catalog();

        public static event EventHandler LocaleChanged;

        public static string CurrentLanguage { get; private set; } = "en";

        public static void SetLanguage(string locale)
        {
            // A locale such as pt_BR becomes pt-BR for CultureInfo. CurrentLanguage keeps the form
            // passed in.
            var culture = new CultureInfo(locale.Replace('_', '-'));
            _catalog = new Catalog(DOMAIN, Path.Combine(AppInfo.AppDirectory, LOCALE_FOLDER), culture);
            CurrentLanguage = locale;
            LocaleChanged?.Invoke(null, EventArgs.Empty);
        }

        public static Translatable _(string format, params object[] args)
        {
            // Both strings are formatted on every read, so a later language change also applies to
            // texts built earlier.
            return new Translatable(() => Format(format, args), () => Format(_catalog.GetString(format), args));
        }

        public static ITranslatable _i(string msgId)
        {
            return _i(msgId, null);
        }

        public static ITranslatable _i(string msgId, Func<LArgsInfo> args)
        {
            return new Translatable(() => Format(msgId, args), () => Format(_catalog.GetString(msgId), args));
        }

        public static ITranslatable _i(Func<dynamic, string> msgId)
        {
            return _i(msgId, null);
        }

        public static ITranslatable _i(Func<dynamic, string> msgId, Func<LArgsInfo> args)
        {
            // MessageKeys returns the member name, so k => k.Hello yields the id "Hello".
            return _i(msgId(MessageKeys.Instance), args);
        }

        public static ITranslatable _ip(string singular, string plural, Func<long> count, Func<LArgsInfo> args)
        {
            // English uses the singular only for a count of exactly 1. The translation leaves the
            // choice of plural to the catalog.
            return new Translatable(
                () => Format(count() == 1 ? singular : plural, args),
                () => Format(_catalog.GetPluralString(singular, plural, count()), args));
        }

        public static ITranslatable _ip(Func<dynamic, string> singular, Func<dynamic, string> plural, Func<long> count, Func<LArgsInfo> args)
        {
            return _ip(singular(MessageKeys.Instance), plural(MessageKeys.Instance), count, args);
        }

        public static string _m(string msgId)
        {
            return msgId;
        }

        public static string[] _m(string singular, string plural)
        {
            return new[] { singular, plural };
        }

        public static LArgsInfo args(params object[] values)
        {
            return new LArgsInfo(values);
        }

        private static string Format(string text, Func<LArgsInfo> args)
        {
            return Format(text, args?.Invoke()?.Args);
        }

        private static string Format(string text, object[] values)
        {
            // With no values the text is returned as is, so a literal { or % needs no escaping.
            if (text == null || values == null || values.Length == 0)
                return text;

            // Text without printf placeholders is treated as a .NET composite format string.
            if (!PRINTF_PLACEHOLDER.IsMatch(text))
                return string.Format(text, values);

            int next = 0;
            return PRINTF_PLACEHOLDER.Replace(text, match =>
            {
                // Unnumbered placeholders take values in order and numbered ones do not advance
                // it. With values ("a", "b"), "%2$s %s" gives "b a".
                int index = match.Groups[1].Success ? int.Parse(match.Groups[1].Value) - 1 : next++;
                // A placeholder with no matching value, including %0$s, is left in the text.
                return index >= 0 && index < values.Length
                    ? Convert.ToString(values[index], CultureInfo.CurrentCulture)
                    : match.Value;
            });
        }

        private sealed class MessageKeys : DynamicObject
        {
            public static readonly MessageKeys Instance = new MessageKeys();

            public override bool TryGetMember(GetMemberBinder binder, out object result)
            {
                result = binder.Name;
                return true;
            }
        }
    }
}
