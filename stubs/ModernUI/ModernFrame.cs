// Stand-in for FirstFloor ModernUI's ModernFrame: shows the content its Source names.
// Only the members this program uses are here.
using System;
using System.Windows;
using System.Windows.Controls;

namespace FirstFloor.ModernUI.Windows.Controls
{
    public class ModernFrame : ContentControl
    {
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register(
            "Source", typeof(Uri), typeof(ModernFrame), new PropertyMetadata(null, (d, e) => ((ModernFrame)d).Navigate()));

        /// <summary>
        /// The loader used for Source; inherited down the tree, so a ModernWindow's loader
        /// reaches every frame inside it.
        /// </summary>
        public static readonly DependencyProperty ContentLoaderProperty = DependencyProperty.RegisterAttached(
            "ContentLoader", typeof(IContentLoader), typeof(ModernFrame),
            new FrameworkPropertyMetadata(new DefaultContentLoader(), FrameworkPropertyMetadataOptions.Inherits));

        private Uri _shownSource;

        public ModernFrame()
        {
            Loaded += (sender, e) => Navigate();
        }

        public Uri Source
        {
            get { return (Uri)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public IContentLoader ContentLoader
        {
            get { return (IContentLoader)GetValue(ContentLoaderProperty); }
            set { SetValue(ContentLoaderProperty, value); }
        }

        /// <summary>
        /// Loads Source once the frame is in the tree (so it has its inherited loader).
        /// </summary>
        private void Navigate()
        {
            if (!IsLoaded || Source == _shownSource)
            {
                return;
            }

            _shownSource = Source;
            Content = Source == null ? null : ContentLoader.LoadContent(Source);
        }
    }
}
