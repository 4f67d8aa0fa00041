using System.Collections.Generic;

namespace CYLEZO.DataAccess.Entities
{
    /// <summary>
    /// AddAll/RemoveAll над колекціями сутностей (NHibernate 5 використовує ISet&lt;T&gt; з .NET, що їх не має).
    /// </summary>
    public static class CollectionExtensions
    {
        public static void AddAll<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
                collection.Add(item);
        }

        public static void RemoveAll<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
                collection.Remove(item);
        }
    }
}
