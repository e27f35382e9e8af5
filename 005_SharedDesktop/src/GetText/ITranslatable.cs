namespace GetText
{
    /// <summary>
    /// A text that can be shown in the current language. Both values are worked out when read, so
    /// they follow L.SetLanguage.
    /// </summary>
    public interface ITranslatable
    {
        /// <summary>
        /// The untranslated text: the message id with its arguments filled in.
        /// </summary>
        string English { get; }

        /// <summary>
        /// The text in the current language, with its arguments filled in.
        /// </summary>
        string Translation { get; }
    }
}
