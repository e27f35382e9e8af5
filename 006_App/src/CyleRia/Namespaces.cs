// Namespaces that files import and that hold nothing.

namespace CyleRia.Events
{
}

namespace CyleRia.Ipc
{
}

namespace CyleRia.ServiceTools
{
}

namespace CyleRia.Updating
{
}

namespace CyleRia.Windows
{
}
