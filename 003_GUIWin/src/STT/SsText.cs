using GetText;

namespace STT
{
    public class SsText : ITranslatable
    {
        private readonly string _msgId;

        public SsText(string msgId)
        {
            _msgId = msgId;
        }

        /// <summary>
        /// Looked up on every read, so the current locale always applies.
        /// </summary>
        public string English => L._i(_msgId).English;

        public string Translation => L._i(_msgId).Translation;

        public ITranslatable args(params object[] values)
        {
            // Values fill the placeholders of the same message id.
            return L._i(_msgId, () => L.args(values));
        }
    }
}
