// Namespaces that files import but that hold nothing this build needs yet.

namespace SharedDesktop.Account
{
}

namespace SharedDesktop.Loaders
{
}

namespace SharedDesktop.Translation.Web
{
}
