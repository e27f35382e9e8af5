/*
 * Lets a ColorAnimation's target color be read or set as a SolidColorBrush; setting null clears
 * To.
 */
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Garleria.WPF.Animation
{
    public class SolidColorBrushAnimation : ColorAnimation
    {
        public SolidColorBrush Brush
        {
            get
            {
                if (!To.HasValue)
                    return null;
                // Each read builds a new brush, so changing it never changes To.
                return new SolidColorBrush(To.Value).Clone();
            }
            set { To = value?.Color; }
        }
    }
}
