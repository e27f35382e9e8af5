namespace GetText
{
    /// <summary>
    /// English is the source text. Translation is looked up in the catalog that is current when it
    /// is read.
    /// </summary>
    public interface ITranslatable
    {
        string English { get; }

        string Translation { get; }
    }
}
