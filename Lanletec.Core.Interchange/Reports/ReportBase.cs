/*
 * Root report type with id, name and generation time.
 */
using System;

namespace Lanletec.Core.Interchange.Reports
{
    public abstract class ReportBase
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public DateTime GenerateTime { get; set; }

        public virtual void Reset()
        {
            // default(DateTime) is DateTime.MinValue; Id and Name are left unchanged.
            GenerateTime = default(DateTime);
        }
    }
}
