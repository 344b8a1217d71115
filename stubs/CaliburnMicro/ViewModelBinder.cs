// Stand-in for Caliburn.Micro's ViewModelBinder (pairs a view with its view model).
// Only the members this program calls are here. Binding by naming convention (x:Name ->
// property or method) is not done: views bind with explicit {Binding} and event handlers.
using System.Windows;

namespace Caliburn.Micro
{
    public static class ViewModelBinder
    {
        /// <summary>
        /// Sets the view's DataContext to the view model and tells a Screen its view is attached.
        /// </summary>
        public static void Bind(object viewModel, DependencyObject view, object context)
        {
            var element = view as FrameworkElement;
            if (element != null)
            {
                element.DataContext = viewModel;
            }

            var screen = viewModel as Screen;
            if (screen != null)
            {
                screen.OnViewAttached(view, context);
            }
        }
    }
}
