using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace galbevan.mobile3.shared
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// Copies the items, in order, into a new observable collection.
        /// </summary>
        public static ObservableCollection<T> ToObservable<T>(this IEnumerable<T> source)
        {
            return new ObservableCollection<T>(source);
        }
    }
}
