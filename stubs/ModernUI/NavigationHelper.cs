// Stand-in for FirstFloor ModernUI's NavigationHelper. Only the members this program calls are here.
using System.Windows;
using System.Windows.Media;
using FirstFloor.ModernUI.Windows.Controls;

namespace FirstFloor.ModernUI.Windows.Navigation
{
    public static class NavigationHelper
    {
        /// <summary>
        /// The nearest ModernFrame above context (with that Name, when name is given), or null.
        /// </summary>
        public static ModernFrame FindFrame(string name, DependencyObject context)
        {
            for (var current = context; current != null; current = VisualTreeHelper.GetParent(current))
            {
                var frame = current as ModernFrame;
                if (frame != null && (name == null || frame.Name == name))
                {
                    return frame;
                }
            }

            return null;
        }
    }
}
