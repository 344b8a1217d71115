// Stand-in for FirstFloor ModernUI's content loading (what a ModernFrame shows for a Uri).
// Only the members this program calls or overrides are here.
using System;
using System.Windows;

namespace FirstFloor.ModernUI.Windows
{
    public interface IContentLoader
    {
        object LoadContent(Uri uri);
    }

    public class DefaultContentLoader : IContentLoader
    {
        object IContentLoader.LoadContent(Uri uri)
        {
            return LoadContent(uri);
        }

        /// <summary>
        /// Loads the XAML component the Uri names (query and fragment dropped), e.g.
        /// /Views/SourcesView.xaml?Type=Computers loads /Views/SourcesView.xaml.
        /// </summary>
        protected virtual object LoadContent(Uri uri)
        {
            var path = uri.OriginalString.Split('?', '#')[0];
            return Application.LoadComponent(new Uri(path, UriKind.Relative));
        }
    }
}
