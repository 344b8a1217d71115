/*
 * Shows the old and new security descriptors of one ObjectAccessEvent as text produced by
 * SddlParser.Parse. Assigning AccessEvent parses both strings at once and raises change
 * notifications for OldSd and NewSd. IsDataLoading is fixed at false, yet Handle re-raises it for
 * every task message. Cancel closes the view and raises OnClose first.
 */
namespace Lanletec.Core.Client.AdministrativeConsole.ViewModels
{
    using System;
    using Caliburn.Micro;
    using Common;
    using Core.Interchange.Events;
    using Core.Internal.EventAggregator;
    using Core.Internal.Messages;
    using NLog;

    public class ObjectAccessEventDetailsViewModel : Screen, IHandler<TaskMessage>
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private ObjectAccessEvent _accessEvent;
        private string _newSd;
        private string _oldSd;

        public ObjectAccessEventDetailsViewModel()
        {
            Logger.Debug("Created ObjectAccessEventDetailsViewModel");
        }

        public ObjectAccessEvent AccessEvent
        {
            get
            {
                return _accessEvent;
            }
            set
            {
                // The event must not be null, since UpdateDetails reads its descriptor strings
                // right away. No notification is raised for AccessEvent itself, only for OldSd and
                // NewSd through their setters.
                _accessEvent = value;
                UpdateDetails();
            }
        }

        public string OldSd
        {
            get
            {
                return _oldSd;
            }
            set
            {
                _oldSd = value;
                NotifyOfPropertyChange(() => OldSd);
            }
        }

        public string NewSd
        {
            get
            {
                return _newSd;
            }
            set
            {
                _newSd = value;
                NotifyOfPropertyChange(() => NewSd);
            }
        }

        public bool IsDataLoading
        {
            get
            {
                return false;
            }
        }

        public void Handle(TaskMessage message)
        {
            NotifyOfPropertyChange(() => IsDataLoading);
        }

        private void UpdateDetails()
        {
            // The raw descriptors are logged before parsing, so they reach the trace log even if
            // SddlParser.Parse throws.
            Logger.Trace("Old Sd {0}", AccessEvent.OldSd);
            Logger.Trace("New Sd {0}", AccessEvent.NewSd);
            OldSd = SddlParser.Parse(AccessEvent.OldSd);
            NewSd = SddlParser.Parse(AccessEvent.NewSd);
        }

        public event EventHandler OnClose;

        private void Close()
        {
            // OnClose is raised with null event args before TryClose asks Caliburn.Micro to close
            // the screen.
            if (OnClose != null)
                OnClose(this, null);
            TryClose();
        }

        public void Cancel()
        {
            Close();
        }
    }
}
