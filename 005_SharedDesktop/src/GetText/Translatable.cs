using System;

namespace GetText
{
    public class Translatable : ITranslatable
    {
        private readonly Func<string> _english;
        private readonly Func<string> _translation;

        internal Translatable(Func<string> english, Func<string> translation)
        {
            _english = english;
            _translation = translation;
        }

        /// <summary>
        /// Both texts are evaluated on each read and never cached.
        /// </summary>
        public string English => _english();

        public string Translation => _translation();

        public override string ToString()
        {
            return Translation;
        }

        public static implicit operator string(Translatable text)
        {
            // A null Translatable converts to null instead of throwing.
            return text?.Translation;
        }
    }

    public static class TranslatableExtensions
    {
        public static ITranslatable WrapAsTranslatable(this string text)
        {
            // Both sides return the same text, so it is never looked up in a catalog.
            return new Translatable(() => text, () => text);
        }
    }
}
