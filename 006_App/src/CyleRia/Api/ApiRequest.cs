using Utilizr.Rest;

namespace CyleRia.Api
{
    /// <summary>
    /// Base for API calls whose payload comes in the "result" envelope. Subclasses override
    /// OnResult to act on the payload; the default does nothing.
    /// </summary>
    public abstract class ApiRequest<T> : AbstractRequest<ApiResponse<T>>
    {
        protected internal virtual void OnResult(T result)
        {
        }
    }
}
