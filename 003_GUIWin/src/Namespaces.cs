// Namespaces that files import and that hold nothing. Another assembly's
// empty namespace is not seen here, so these are declared in this one.

namespace CyleRia.Products
{
}

namespace GUI.Win.View.Util
{
}

namespace PasswordExtension.UserEnvironment
{
}

namespace SharedDesktop.Translation.Web
{
}

namespace Utilizr.Cryptography
{
}

namespace Utilizr.Image
{
}

namespace Utilizr.Net.Http
{
}
