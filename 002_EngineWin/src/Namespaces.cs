// Namespaces that files import but that hold nothing this build needs yet.

namespace Engine.Win.wsc.Products
{
}
