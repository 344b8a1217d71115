/*
 * Holds the path entered in a wizard step and reports a required-value error while that path is
 * empty.
 */
using System.IO;
using Caliburn.Micro;

namespace Lanletec.Core.Client.AdministrativeConsole.ViewModels.AddFsTrackObject {
    public class AddFsTrackObjectPathViewModel : Screen {
        private string _path;
        public string Error {
            // A stored error is shown only when Path has a value; an empty or null path always
            // reports the required-value message.
            get { return !string.IsNullOrEmpty(Path) ? _error : "Value required"; }
            set {
                _error = value;
                NotifyOfPropertyChange(() => Error);
            }
        }

        public string Path {
            get { return _path; }
            set {
                _path = value;
                // Trailing separators are stripped, so C:\data\ becomes C:\data. Error is
                // re-raised because its result depends on Path.
                if (!string.IsNullOrEmpty(_path))
                    _path = _path.TrimEnd(System.IO.Path.DirectorySeparatorChar);
                NotifyOfPropertyChange(() => Path);
                NotifyOfPropertyChange(() => Error);
            }
        }
        private string _error;
    }
}
