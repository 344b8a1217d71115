// Stand-in for DataGridFilterLibrary's DataGridColumnFilter: the filter box in a column header.
// Only the members this program uses are here.
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using DataGridFilterLibrary.Support;

namespace DataGridFilterLibrary
{
    /// <summary>
    /// A text box for the column's filter text, plus a second one for the upper bound when the
    /// column's values are dates. Shown while the DataGrid has IsFilterVisible.
    /// </summary>
    public class DataGridColumnFilter : ContentControl
    {
        private readonly TextBox _to = new TextBox { Visibility = Visibility.Collapsed };
        private FilterData _data;
        private DataGrid _grid;

        public DataGridColumnFilter()
        {
            Loaded += (sender, e) => Create();
        }

        /// <summary>
        /// The filter of the column this control heads; null when the column has no binding path.
        /// </summary>
        public FilterData FilterCurrentData
        {
            get
            {
                Create();
                return _data;
            }
        }

        private void Create()
        {
            if (_data != null)
            {
                return;
            }

            var header = FindAncestor<DataGridColumnHeader>(this);
            _grid = FindAncestor<DataGrid>(header);
            if (header == null || header.Column == null || _grid == null)
            {
                return;
            }

            var bound = header.Column as DataGridBoundColumn;
            var binding = bound == null ? null : bound.Binding as Binding;
            var path = binding != null && binding.Path != null ? binding.Path.Path : header.Column.SortMemberPath;
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            _data = new FilterData(path);
            var from = new TextBox();
            from.SetBinding(TextBox.TextProperty, new Binding("QueryString") { Source = _data });
            _to.SetBinding(TextBox.TextProperty, new Binding("QueryStringTo") { Source = _data });
            var panel = new StackPanel();
            panel.Children.Add(from);
            panel.Children.Add(_to);
            Content = panel;
            SetBinding(VisibilityProperty, new Binding { Source = _grid, Path = new PropertyPath(DataGridExtensions.IsFilterVisibleProperty), Converter = new BooleanToVisibilityConverter() });

            ((INotifyCollectionChanged)_grid.Items).CollectionChanged += (sender, e) => ShowRangeForDates();
            ShowRangeForDates();
        }

        /// <summary>
        /// Shows the upper-bound box when the first row's value at the binding path is a date.
        /// </summary>
        private void ShowRangeForDates()
        {
            if (_grid.Items.Count == 0)
            {
                return;
            }

            var type = _grid.Items[0].GetType();
            foreach (var name in _data.ValuePropertyBindingPath.Split('.'))
            {
                var property = type == null ? null : type.GetProperty(name);
                type = property == null ? null : property.PropertyType;
            }

            var isDate = type == typeof(DateTime) || type == typeof(DateTime?);
            _to.Visibility = isDate ? Visibility.Visible : Visibility.Collapsed;
        }

        private static T FindAncestor<T>(DependencyObject element) where T : DependencyObject
        {
            while (element != null && !(element is T))
            {
                element = VisualTreeHelper.GetParent(element);
            }

            return (T)element;
        }
    }
}
