using System.Collections;
using System.Collections.ObjectModel;
using System.Windows.Data;

namespace Lanletec.Core.Client.AdministrativeConsole.Controls.Misc
{
    /// <summary>
    /// The rows of a groups report, grouped by their category.
    /// </summary>
    public class FlatGroupListCollectionView : ListCollectionView
    {
        public FlatGroupListCollectionView(IList list)
            : base(list)
        {
        }

        /// <summary>
        /// The top-level groups, one per category (a single unnamed one for a flat report).
        /// </summary>
        public ReadOnlyObservableCollection<object> BaseGroups
        {
            get { return Groups; }
        }
    }
}
