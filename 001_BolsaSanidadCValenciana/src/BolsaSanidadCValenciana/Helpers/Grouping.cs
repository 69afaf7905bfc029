/*
 * Pairs an observable collection with a Key, filled from the given items when constructed.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace BolsaSanidadCValenciana.Helpers
{
    public class Grouping<K, T> : ObservableCollection<T>
    {
        public K Key { get; private set; }

        public Grouping(K key, IEnumerable<T> items)
        {
            Key = key;
            foreach (var item in items)
            {
                // Adding to the protected Items list skips the CollectionChanged notifications
                // that Add would raise.
                this.Items.Add(item);
            }
        }
    }
}
