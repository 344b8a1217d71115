// Stand-in for Caliburn.Micro's ViewModelBinder (pairs a view with its view model).
// Only the members this program calls are here. Of Caliburn's naming conventions only the action
// one is done (a button named like a method of the view model calls it); properties bind through
// explicit {Binding}s in the views.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Caliburn.Micro
{
    public static class ViewModelBinder
    {
        /// <summary>
        /// Set on a view once its buttons are bound, so binding it again adds no second handler.
        /// </summary>
        private static readonly DependencyProperty ActionsBoundProperty = DependencyProperty.RegisterAttached(
            "ActionsBound", typeof(bool), typeof(ViewModelBinder), new PropertyMetadata(false));

        /// <summary>
        /// Sets the view's DataContext to the view model, makes each named button of the view whose
        /// name is a public parameterless method of the view model call that method on Click, and
        /// tells a Screen its view is attached. Buttons are bound once per view.
        /// </summary>
        public static void Bind(object viewModel, DependencyObject view, object context)
        {
            var element = view as FrameworkElement;
            if (element != null)
            {
                element.DataContext = viewModel;
            }

            if (!(bool)view.GetValue(ActionsBoundProperty))
            {
                view.SetValue(ActionsBoundProperty, true);
                BindActions(viewModel, view);
            }

            var screen = viewModel as Screen;
            if (screen != null)
            {
                screen.OnViewAttached(view, context);
            }
        }

        /// <summary>
        /// Walks the logical tree below parent, leaving out nested views (user controls and
        /// windows), which have view models of their own.
        /// </summary>
        private static void BindActions(object viewModel, DependencyObject parent)
        {
            foreach (var child in LogicalTreeHelper.GetChildren(parent).OfType<DependencyObject>())
            {
                if (child is UserControl || child is Window)
                {
                    continue;
                }

                var button = child as ButtonBase;
                var method = button == null || string.IsNullOrEmpty(button.Name) ? null : viewModel.GetType().GetMethod(button.Name, Type.EmptyTypes);
                if (method != null)
                {
                    button.Click += (sender, e) => method.Invoke(viewModel, null);
                }

                BindActions(viewModel, child);
            }
        }
    }
}
