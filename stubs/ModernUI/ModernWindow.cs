// Stand-in for FirstFloor ModernUI's ModernWindow, ModernDialog and ModernButton.
// Only the members this program uses are here.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using FirstFloor.ModernUI.Presentation;

namespace FirstFloor.ModernUI.Windows.Controls
{
    public class ModernWindow : Window
    {
        public static readonly DependencyProperty ContentLoaderProperty =
            ModernFrame.ContentLoaderProperty.AddOwner(typeof(ModernWindow));

        public ModernWindow()
        {
            MenuLinkGroups = new ObservableCollection<LinkGroup>();
        }

        public ObservableCollection<LinkGroup> MenuLinkGroups { get; }

        public IContentLoader ContentLoader
        {
            get { return (IContentLoader)GetValue(ContentLoaderProperty); }
            set { SetValue(ContentLoaderProperty, value); }
        }

        /// <summary>
        /// A window with MenuLinkGroups and no Content shows a menu (one item per group, one
        /// sub-item per link) above a ModernFrame that opens the first link.
        /// </summary>
        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            if (Content != null || MenuLinkGroups.Count == 0)
            {
                return;
            }

            var frame = new ModernFrame();
            var menu = new Menu();
            foreach (var group in MenuLinkGroups)
            {
                var groupItem = new MenuItem { Header = group.DisplayName };
                foreach (var link in group.Links)
                {
                    var linkItem = new MenuItem { Header = link.DisplayName };
                    linkItem.Click += (sender, args) => frame.Source = link.Source;
                    groupItem.Items.Add(linkItem);
                    if (frame.Source == null)
                    {
                        frame.Source = link.Source;
                    }
                }

                menu.Items.Add(groupItem);
            }

            var panel = new DockPanel();
            DockPanel.SetDock(menu, Dock.Top);
            panel.Children.Add(menu);
            panel.Children.Add(frame);
            Content = panel;
        }
    }

    public class ModernDialog : ModernWindow
    {
        /// <summary>
        /// Shows a message box over owner (or the active window when null) and returns the answer.
        /// </summary>
        public static MessageBoxResult ShowMessage(string text, string title, MessageBoxButton button, Window owner = null)
        {
            return owner == null
                ? MessageBox.Show(text, title, button)
                : MessageBox.Show(owner, text, title, button);
        }
    }

    public class ModernButton : Button
    {
    }
}
