/*
 * Report whose items are split into named categories; Type always reads Categorized, and Badge
 * totals the items across all categories.
 */
using System.Collections.Generic;
using System.Linq;

namespace Lanletec.Core.Interchange.Reports
{
    public class AdObjectsCategorizedReport : AdObjectsReport
    {
        public AdObjectsCategorizedReport()
        {
            Reset();
        }

        public IEnumerable<Category<AD.AdObjectBase>> Categories { get; set; }

        public override Type Type
        {
            get 
            {
                return Type.Categorized;
            }
        }

        public override int Badge
        {
            get
            {
                // Two categories of 3 and 4 items give 7.
                return Categories.Sum(x => x.Items.Count());
            }
        }

        /// <summary>
        /// Sealed, so the constructor's call runs this body. After the base reset, the report
        /// starts with no categories.
        /// </summary>
        public sealed override void Reset()
        {
            base.Reset();

            Categories = new List<Category<AD.AdObjectBase>>();
        }
    }
}
