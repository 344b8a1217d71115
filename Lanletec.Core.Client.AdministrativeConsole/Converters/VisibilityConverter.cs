/*
 * Converters that map bound values to a WPF Visibility; each returns Collapsed for null or
 * unexpected input and Visible only when there is something to show.
 * CollectionViewVisibilityConverter hands the first group of a FlatGroupListCollectionView to
 * CollectionGroupVisibilityConverter, so the two decide together whether a grouped view is shown.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Lanletec.Core.Client.AdministrativeConsole.Controls.Misc;
using Lanletec.Core.Interchange.Events;
using Lanletec.Core.Interchange.Reports;
using Type = Lanletec.Core.Interchange.Reports.Type;

namespace Lanletec.Core.Client.AdministrativeConsole.Converters
{
    public class EventDetailsVisibilityConverter : BaseValueConverter
    {
        public override object Convert(object value)
        {
            var accessEvent = value as ObjectAccessEvent;
            if (accessEvent == null)
            {
                return Visibility.Collapsed;
            }
            // Details are shown when either OldSd or NewSd holds text; both empty or null
            // collapse.
            if (!String.IsNullOrEmpty(accessEvent.OldSd) || !String.IsNullOrEmpty(accessEvent.NewSd))
            {
                return Visibility.Visible;
            }
            return Visibility.Collapsed;
        }
    }

    public class CollectionViewVisibilityConverter : BaseValueConverter
    {
        public override object Convert(object value)
        {
            var view = value as FlatGroupListCollectionView;
            if (view == null || view.BaseGroups == null || view.BaseGroups.Count == 0)
            {
                // nothing to show
                return Visibility.Collapsed;
            }
            // Only the first group is checked, so a view whose first group is unnamed stays
            // collapsed even if later groups have names.
            return new CollectionGroupVisibilityConverter().Convert(view.BaseGroups.First());
        }
    }

    public class GroupsVisibilityConverter : BaseValueConverter
    {
        public override object Convert(object value)
        {
            var report = value as AdObjectsReport;
            if (report == null)
            {
                // nothing to show
                return Visibility.Collapsed;
            }
            // Any type other than Flat, such as Categorized, is Visible.
            return report.Type == Type.Flat ? Visibility.Collapsed : Visibility.Visible;
        }
    }

    public class CollectionGroupVisibilityConverter : BaseValueConverter
    {
        public override object Convert(object value)
        {
            var group = value as CollectionViewGroup;
            if (group == null)
            {
                return Visibility.Collapsed;
            }
            // A null Name and a Name whose ToString is empty both collapse.
            return group.Name == null || String.IsNullOrEmpty(group.Name.ToString()) ? Visibility.Collapsed : Visibility.Visible;
        }
    }

    public class EmptyStringVisibilityConverter : BaseValueConverter
    {
        public override object Convert(object value)
        {
            if (value == null)
            {
                return Visibility.Collapsed;
            }
            // Any type is accepted through ToString, so a non-string value whose text is empty
            // also collapses.
            return String.IsNullOrEmpty(value.ToString()) ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
