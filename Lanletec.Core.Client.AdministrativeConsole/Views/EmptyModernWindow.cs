/*
 * A fixed-size, centred ModernWindow that keeps its own and its content's bindings registered with
 * CaliburnContentLoader. It rebinds whenever the content changes and unbinds both content and
 * window when closing. After closing, it raises OnClose.
 */
using System;
using System.ComponentModel;
using System.Windows;
using FirstFloor.ModernUI.Windows;
using FirstFloor.ModernUI.Windows.Controls;
using Lanletec.Core.Client.AdministrativeConsole.Services;

namespace Lanletec.Core.Client.AdministrativeConsole.Views {
    public class EmptyModernWindow : ModernWindow {
        private object _content;
        public event EventHandler OnClose;

        public EmptyModernWindow() {
            Style = (Style)Application.Current.Resources["EmptyWindow"];
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            CaliburnContentLoader.BindContent(this);
        }

        /// <summary>
        /// The old content is unbound before the new one is bound, and the new content is
        /// remembered so OnClosing can unbind whatever is shown last.
        /// </summary>
        protected override void OnContentChanged(object oldContent, object newContent) {
            base.OnContentChanged(oldContent, newContent);
            CaliburnContentLoader.UnbindContent(oldContent);
            CaliburnContentLoader.BindContent(newContent);
            _content = newContent;
        }

        protected override void OnClosed(EventArgs e) {
            base.OnClosed(e);
            // Raised with a null sender and null arguments, so handlers must not rely on either.
            if (OnClose != null)
                OnClose(null, null);

        }
        protected override void OnClosing(CancelEventArgs e) {
            base.OnClosing(e);
            if (_content != null)
                CaliburnContentLoader.UnbindContent(_content);
            CaliburnContentLoader.UnbindContent(this);
        }
    }
}
