/*
 * Declares an empty public class with no members or behavior.
 */
namespace Utilizr.WPF.NetCore3_1
{
    public class NetCore31Placeholder
    {
    }
}
