using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Versioning;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

namespace CyleRia {
    /// <summary>
    /// NONE is 0, the default of an unset value, meaning no action.
    /// The name is written into links, so None has a value of its own and is written as spelled.
    /// </summary>
    public enum SS_URL_ACTION {
        NONE            = 0,
        renewal            = 1,
        None            = 2,
        VIEW            = 3,
        CHECKOUT            = 4,
    }
}
