using System;

namespace GetText
{
    /// <summary>
    /// The ITranslatable that L hands out. It can also be used where a string is expected, and
    /// then gives its translation as it stands at that moment.
    /// </summary>
    public class Translatable : ITranslatable
    {
        private readonly Func<string> _english;
        private readonly Func<string> _translation;

        internal Translatable(Func<string> english, Func<string> translation)
        {
            _english = english;
            _translation = translation;
        }

        public string English => _english();

        public string Translation => _translation();

        public override string ToString()
        {
            return Translation;
        }

        public static implicit operator string(Translatable text)
        {
            return text?.Translation;
        }
    }

    public static class TranslatableExtensions
    {
        /// <summary>
        /// Wraps a text that needs no translation: its English and its Translation are the text
        /// itself.
        /// </summary>
        public static ITranslatable WrapAsTranslatable(this string text)
        {
            return new Translatable(() => text, () => text);
        }
    }
}
