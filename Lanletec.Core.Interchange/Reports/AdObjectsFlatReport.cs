/*
 * Report holding one list of directory objects; Type always reads Flat, and Badge is the item
 * count.
 */
using System.Collections.Generic;
using System.Linq;
using Lanletec.Core.Interchange.AD;

namespace Lanletec.Core.Interchange.Reports
{
    public class AdObjectsFlatReport : AdObjectsReport, IItems<AdObjectBase>
    {
        public AdObjectsFlatReport()
        {
            Reset();
        }

        public ICollection<AdObjectBase> Items { get; set; }

        public override Type Type
        {
            get
            {
                return Type.Flat;
            }
        }

        public override int Badge
        {
            get
            {
                return Items.Count();
            }
        }

        /// <summary>
        /// Sealed, so the constructor's call cannot reach a subclass override. It clears State,
        /// ErrorMessage and GenerateTime through the base chain, then replaces Items with an empty
        /// list.
        /// </summary>
        public sealed override void Reset()
        {
            base.Reset();

            Items = new List<AdObjectBase>();
        }
    }
}
