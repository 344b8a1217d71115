// Stand-in for FirstFloor ModernUI's ModernTab: a list of links beside the page of the selected
// one. Only the members this program's views use are here.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using FirstFloor.ModernUI.Presentation;

namespace FirstFloor.ModernUI.Windows.Controls
{
    public class ModernTab : ContentControl
    {
        public static readonly DependencyProperty SelectedSourceProperty = DependencyProperty.Register(
            "SelectedSource", typeof(Uri), typeof(ModernTab), new PropertyMetadata(null, OnSelectedSourceChanged));

        private readonly ListBox _list = new ListBox { DisplayMemberPath = "DisplayName" };

        public ModernTab()
        {
            Links = new ObservableCollection<Link>();
            _list.ItemsSource = Links;
            _list.SelectionChanged += (sender, e) =>
            {
                var link = _list.SelectedItem as Link;
                if (link != null)
                {
                    SelectedSource = link.Source;
                }
            };

            var frame = new ModernFrame();
            frame.SetBinding(ModernFrame.SourceProperty, new Binding("SelectedSource") { Source = this });
            var panel = new DockPanel();
            DockPanel.SetDock(_list, Dock.Left);
            panel.Children.Add(_list);
            panel.Children.Add(frame);
            Content = panel;

            // With no SelectedSource given, the first link opens.
            Loaded += (sender, e) =>
            {
                if (SelectedSource == null && Links.Count > 0)
                {
                    SelectedSource = Links[0].Source;
                }
            };
        }

        public ObservableCollection<Link> Links { get; }

        public Uri SelectedSource
        {
            get { return (Uri)GetValue(SelectedSourceProperty); }
            set { SetValue(SelectedSourceProperty, value); }
        }

        private static void OnSelectedSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var tab = (ModernTab)d;
            tab._list.SelectedItem = tab.Links.FirstOrDefault(link => link.Source == (Uri)e.NewValue);
        }
    }
}
