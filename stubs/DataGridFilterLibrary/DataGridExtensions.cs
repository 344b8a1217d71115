// Stand-in for DataGridFilterLibrary's DataGridExtensions and DataGridHeaderFilterControl.
// Only the members this program uses are here.
using System.Windows;
using System.Windows.Controls;

namespace DataGridFilterLibrary
{
    public static class DataGridExtensions
    {
        /// <summary>
        /// Set on a DataGrid: whether its column headers show their filter boxes.
        /// </summary>
        public static readonly DependencyProperty IsFilterVisibleProperty = DependencyProperty.RegisterAttached(
            "IsFilterVisible", typeof(bool), typeof(DataGridExtensions), new PropertyMetadata(false));

        public static bool GetIsFilterVisible(DependencyObject target)
        {
            return (bool)target.GetValue(IsFilterVisibleProperty);
        }

        public static void SetIsFilterVisible(DependencyObject target, bool value)
        {
            target.SetValue(IsFilterVisibleProperty, value);
        }
    }

    /// <summary>
    /// Names this assembly in the key of the header style
    /// {ComponentResourceKey TypeInTargetAssembly=DataGridHeaderFilterControl, ResourceId=DataGridHeaderFilterControlStyle}.
    /// </summary>
    public class DataGridHeaderFilterControl : Control
    {
    }
}
