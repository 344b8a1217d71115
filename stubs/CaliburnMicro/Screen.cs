// Stand-in for Caliburn.Micro's Screen (a view model with a name and an activation lifecycle).
// Only the members this program calls are here.
namespace Caliburn.Micro
{
    public class Screen : PropertyChangedBase
    {
        private string _displayName;
        private bool _isActive;

        public Screen()
        {
            _displayName = GetType().FullName;
        }

        public virtual string DisplayName
        {
            get { return _displayName; }
            set
            {
                _displayName = value;
                NotifyOfPropertyChange("DisplayName");
            }
        }

        public bool IsActive
        {
            get { return _isActive; }
            private set
            {
                _isActive = value;
                NotifyOfPropertyChange("IsActive");
            }
        }

        /// <summary>
        /// Makes the screen active and runs OnActivate; does nothing when it is already active.
        /// </summary>
        public void Activate()
        {
            if (IsActive)
            {
                return;
            }

            IsActive = true;
            OnActivate();
        }

        /// <summary>
        /// Makes the screen inactive and runs OnDeactivate(close); does nothing when it is not active.
        /// </summary>
        public void Deactivate(bool close)
        {
            if (!IsActive)
            {
                return;
            }

            IsActive = false;
            OnDeactivate(close);
        }

        /// <summary>
        /// Closes the screen: deactivates it with close = true. Closing the hosting window is
        /// left to the view.
        /// </summary>
        public virtual void TryClose(bool? dialogResult = null)
        {
            Deactivate(true);
        }

        protected virtual void OnActivate()
        {
        }

        protected virtual void OnDeactivate(bool close)
        {
        }

        /// <summary>
        /// Called by ViewModelBinder.Bind once the view's DataContext is this screen.
        /// </summary>
        protected internal virtual void OnViewAttached(object view, object context)
        {
        }
    }
}
