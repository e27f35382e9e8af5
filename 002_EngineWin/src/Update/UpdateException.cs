/*
 * Carries an update failure's translatable message, handing its English text to the base Exception
 * so Message stays readable while callers can still show a localized version.
 */
using System;
using Utilizr;
using GetText;

namespace Engine.Win.Update
{
    public class UpdateException : Exception
    {
        public ITranslatable TranslatableMessage { get; set; }

        public UpdateException(ITranslatable message) : base(message.English)
        {
            TranslatableMessage = message;
        }

        public UpdateException(ITranslatable message, Exception innerException) : base(message.English, innerException)
        {
            TranslatableMessage = message;
        }
    }
}
