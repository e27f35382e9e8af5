// Namespaces that files import and that hold nothing.

namespace Engine.Win.wsc.Products
{
}
