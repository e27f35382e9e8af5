using System;
using System.Dynamic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using NGettext;
using Utilizr.Info;

namespace GetText
{
    /// <summary>
    /// Gettext-style translation. A message id is its English text. SetLanguage loads the
    /// catalogue locale/&lt;language&gt;/LC_MESSAGES/messages.mo from the program's folder when there
    /// is one; without a catalogue every message id translates to itself.
    /// </summary>
    public static class L
    {
        private const string DOMAIN = "messages";
        private const string LOCALE_FOLDER = "locale";

        /// <summary>
        /// Matches a printf-style placeholder: %s or %d, with an optional 1-based position (%2$s).
        /// </summary>
        private static readonly Regex PRINTF_PLACEHOLDER = new Regex(@"%(?:(\d+)\$)?[sd]");

        private static volatile ICatalog _catalog = new Catalog();

        public static event EventHandler LocaleChanged;

        /// <summary>
        /// The locale last given to SetLanguage; "en" until then, the language of the message ids.
        /// </summary>
        public static string CurrentLanguage { get; private set; } = "en";

        /// <summary>
        /// Switches to the catalogue of the given locale ("de", "pt-BR" or "pt_BR") and raises
        /// LocaleChanged. With no catalogue for it, texts stay in English.
        /// </summary>
        public static void SetLanguage(string locale)
        {
            var culture = new CultureInfo(locale.Replace('_', '-'));
            _catalog = new Catalog(DOMAIN, Path.Combine(AppInfo.AppDirectory, LOCALE_FOLDER), culture);
            CurrentLanguage = locale;
            LocaleChanged?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>
        /// Translates and formats at once. The result converts to a string where one is expected,
        /// and to an ITranslatable that follows later language changes.
        /// </summary>
        public static Translatable _(string format, params object[] args)
        {
            return new Translatable(() => Format(format, args), () => Format(_catalog.GetString(format), args));
        }

        public static ITranslatable _i(string msgId)
        {
            return _i(msgId, null);
        }

        /// <summary>
        /// A translatable message whose arguments are read again each time the text is read.
        /// </summary>
        public static ITranslatable _i(string msgId, Func<LArgsInfo> args)
        {
            return new Translatable(() => Format(msgId, args), () => Format(_catalog.GetString(msgId), args));
        }

        /// <summary>
        /// The selector form: the message id is what the selector returns. Its parameter is a
        /// key object on which every member read gives the member's own name.
        /// </summary>
        public static ITranslatable _i(Func<dynamic, string> msgId)
        {
            return _i(msgId, null);
        }

        public static ITranslatable _i(Func<dynamic, string> msgId, Func<LArgsInfo> args)
        {
            return _i(msgId(MessageKeys.Instance), args);
        }

        /// <summary>
        /// A plural message: count picks the form, following the catalogue's plural rule (English:
        /// the singular for 1, otherwise the plural).
        /// </summary>
        public static ITranslatable _ip(string singular, string plural, Func<long> count, Func<LArgsInfo> args)
        {
            return new Translatable(
                () => Format(count() == 1 ? singular : plural, args),
                () => Format(_catalog.GetPluralString(singular, plural, count()), args));
        }

        public static ITranslatable _ip(Func<dynamic, string> singular, Func<dynamic, string> plural, Func<long> count, Func<LArgsInfo> args)
        {
            return _ip(singular(MessageKeys.Instance), plural(MessageKeys.Instance), count, args);
        }

        /// <summary>
        /// Marks a message id for extraction and returns it untranslated.
        /// </summary>
        public static string _m(string msgId)
        {
            return msgId;
        }

        /// <summary>
        /// Marks a plural pair for extraction and returns it untranslated: singular first, then
        /// plural, ready for _ip.
        /// </summary>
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

        /// <summary>
        /// Fills in the arguments: printf-style placeholders (%s, %d, %1$s) when the text has any,
        /// otherwise string.Format placeholders ({0}). A position with no argument is left as it
        /// stands. A text given no arguments is returned unchanged.
        /// </summary>
        private static string Format(string text, object[] values)
        {
            if (text == null || values == null || values.Length == 0)
                return text;

            if (!PRINTF_PLACEHOLDER.IsMatch(text))
                return string.Format(text, values);

            int next = 0;
            return PRINTF_PLACEHOLDER.Replace(text, match =>
            {
                int index = match.Groups[1].Success ? int.Parse(match.Groups[1].Value) - 1 : next++;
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
