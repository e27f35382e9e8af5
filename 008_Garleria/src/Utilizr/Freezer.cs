using System.Windows;
using System.Windows.Media;

namespace Utilizr
{
    /// <summary>
    /// Registers an inherited attached Freeze flag whose setter freezes the brush it is set on.
    /// </summary>
    public class Freezer
    {
        // Using a DependencyProperty as the backing store for Freeze.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty FreezeProperty =
            DependencyProperty.RegisterAttached("Freeze", typeof(bool), typeof(Brush), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits));

        // Sets the Freeze property.
        public static void SetFreeze(Brush brush, bool value)
        {
            // Only brushes that can freeze are frozen, and setting false never unfreezes, so the
            // property only works in one direction.
            if (value && brush.CanFreeze)
                brush.Freeze();
        }
    }
}
