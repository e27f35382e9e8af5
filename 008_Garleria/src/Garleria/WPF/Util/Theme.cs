/*
 * Lists the theme names: generic, v1 and v2.
 */
namespace Garleria.WPF.Util
{
    public enum Theme
    {
        generic,
        v1,
        v2
    }
}
