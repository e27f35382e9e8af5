// Namespaces that files import and that hold nothing.

namespace SharedDesktop.Account
{
}

namespace SharedDesktop.Loaders
{
}

namespace SharedDesktop.Translation.Web
{
}
