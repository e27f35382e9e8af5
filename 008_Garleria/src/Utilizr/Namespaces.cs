// Namespaces that files import but that hold nothing this build needs yet.

namespace Utilizr.Reporting
{
}

namespace Utilizr.Diagnostics.Performance
{
}

namespace Utilizr.Loader
{
}

namespace Utilizr.Serialisation
{
}
