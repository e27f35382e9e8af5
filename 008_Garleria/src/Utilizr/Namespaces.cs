// Namespaces that files import and that hold nothing.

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
