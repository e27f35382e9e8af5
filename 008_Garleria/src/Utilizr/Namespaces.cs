// Namespaces that files import but that hold nothing this build needs yet.

namespace Utilizr.Reporting
{
}
