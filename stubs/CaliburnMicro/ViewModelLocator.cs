// Stand-in for Caliburn.Micro's ViewModelLocator (view -> view model by naming convention).
// Only the members this program calls are here.
using System;
using System.Windows;

namespace Caliburn.Micro
{
    public static class ViewModelLocator
    {
        /// <summary>
        /// Returns the view's DataContext when it has one; otherwise the view model named after
        /// the view (X.Views.FooView -> X.ViewModels.FooViewModel, same assembly) resolved through
        /// IoC.GetInstance, or null when there is no such type.
        /// </summary>
        public static object LocateForView(object view)
        {
            if (view == null)
            {
                return null;
            }

            var element = view as FrameworkElement;
            if (element != null && element.DataContext != null)
            {
                return element.DataContext;
            }

            var viewType = view.GetType();
            if (!viewType.FullName.EndsWith("View", StringComparison.Ordinal))
            {
                return null;
            }

            var modelType = viewType.Assembly.GetType(viewType.FullName.Replace(".Views.", ".ViewModels.") + "Model");
            return modelType == null ? null : IoC.GetInstance(modelType, null);
        }
    }
}
