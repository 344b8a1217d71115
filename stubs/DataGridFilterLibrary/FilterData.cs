// Stand-in for DataGridFilterLibrary's FilterData: what one column filter holds.
// Only the members this program calls are here.
using System;
using System.ComponentModel;

namespace DataGridFilterLibrary.Support
{
    public class FilterData : INotifyPropertyChanged
    {
        private string _queryString;
        private string _queryStringTo;

        public FilterData(string valuePropertyBindingPath)
        {
            ValuePropertyBindingPath = valuePropertyBindingPath;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised with this FilterData as sender when QueryString or QueryStringTo changes.
        /// </summary>
        public event EventHandler FilterChangedEvent;

        /// <summary>
        /// The binding path of the filtered column, e.g. "UserName".
        /// </summary>
        public string ValuePropertyBindingPath { get; private set; }

        /// <summary>
        /// The filter text (the lower bound for a range).
        /// </summary>
        public string QueryString
        {
            get { return _queryString; }
            set { Change(ref _queryString, value, "QueryString"); }
        }

        /// <summary>
        /// The upper bound for a range (dates).
        /// </summary>
        public string QueryStringTo
        {
            get { return _queryStringTo; }
            set { Change(ref _queryStringTo, value, "QueryStringTo"); }
        }

        /// <summary>
        /// Empties both texts without raising FilterChangedEvent (the caller resets its own filter).
        /// </summary>
        public void ClearData()
        {
            _queryString = null;
            _queryStringTo = null;
            OnPropertyChanged("QueryString");
            OnPropertyChanged("QueryStringTo");
        }

        /// <summary>
        /// Removes every FilterChangedEvent handler.
        /// </summary>
        public void ResetSubscriptions()
        {
            FilterChangedEvent = null;
        }

        private void Change(ref string field, string value, string name)
        {
            if (field == value)
            {
                return;
            }

            field = value;
            OnPropertyChanged(name);
            var handler = FilterChangedEvent;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void OnPropertyChanged(string name)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
