// Stand-in for FirstFloor ModernUI's Link and LinkGroup (menu entries of a ModernWindow or
// ModernTab). Only the members this program's views use are here.
using System;
using System.Collections.ObjectModel;

namespace FirstFloor.ModernUI.Presentation
{
    public class Link
    {
        public string DisplayName { get; set; }

        /// <summary>
        /// The page to load, e.g. /Views/SourcesView.xaml?Type=Computers.
        /// </summary>
        public Uri Source { get; set; }
    }

    public class LinkGroup
    {
        public LinkGroup()
        {
            Links = new ObservableCollection<Link>();
        }

        public string DisplayName { get; set; }

        public ObservableCollection<Link> Links { get; }
    }
}
