// Namespaces that files import but that hold nothing this build needs yet.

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
