/*
 * Named group of items for categorized reports; Items starts as an empty list.
 */
using System.Collections.Generic;

namespace Lanletec.Core.Interchange.Reports
{
    public class Category<T> : IItems<T>
    {
        public Category()
        {
            Items = new List<T>();
        }

        public string Name { get; set; }
        
        public ICollection<T> Items { get; set; }
    }
}
