// Replaces the outside utility library SysafenExtensions: a typed dictionary that keeps the order
// of insertion and enumerates as DictionaryEntry, as the Visualizer's statistics use it.
using System.Collections;
using System.Collections.Specialized;

namespace SysafenExtensions
{
    public class OrderDictionary<TKey, TValue> : IEnumerable
    {
        private readonly OrderedDictionary dictionary_ = new OrderedDictionary();

        public int Count => dictionary_.Count;

        public TValue this[TKey key]
        {
            get { return (TValue)dictionary_[key]; }
            set { dictionary_[key] = value; }
        }

        public void Add(TKey key, TValue value) => dictionary_.Add(key, value);
        public void Remove(TKey key) => dictionary_.Remove(key);
        public bool Contains(TKey key) => dictionary_.Contains(key);
        public void Clear() => dictionary_.Clear();
        public IEnumerator GetEnumerator() => dictionary_.GetEnumerator();
    }
}
