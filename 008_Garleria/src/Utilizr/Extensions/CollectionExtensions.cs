using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Utilizr.Extensions
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// Raises one CollectionChanged per item, not a single batch event.
        /// </summary>
        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
                collection.Add(item);
        }

        /// <summary>
        /// The index advances with each insert, so order is kept: inserting a and b at 2 puts a at
        /// 2 and b at 3.
        /// </summary>
        public static void InsertRange<T>(this ObservableCollection<T> collection, int index, IEnumerable<T> items)
        {
            foreach (var item in items)
                collection.Insert(index++, item);
        }

        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }

        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> items)
        {
            return new ObservableCollection<T>(items);
        }
    }
}
