/*
 * Lets flat reports and categories expose their items through one interface.
 */
using System.Collections.Generic;

namespace Lanletec.Core.Interchange.Reports
{
    public interface IItems<T>
    {
        ICollection<T> Items { get; set; }
    }
}
