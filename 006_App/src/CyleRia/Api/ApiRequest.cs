using Utilizr.Rest;

namespace CyleRia.Api
{
    /// <summary>
    /// A call of the product API whose answer carries a T in its envelope. A request that
    /// changes local state on success does it in OnResult.
    /// </summary>
    public abstract class ApiRequest<T> : AbstractRequest<ApiResponse<T>>
    {
        protected internal virtual void OnResult(T result)
        {
        }
    }
}
