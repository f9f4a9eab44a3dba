/*
 * Wraps a private Dictionary and forwards every IDictionary member to it; the members that change
 * its contents also raise ElementChanged with the affected key and value, after the change is
 * made. Reads, Keys, Values and enumeration go straight to the inner dictionary and raise nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Common.CoreStandard.Tools
{
    /// <summary>
    /// A dictionary that raises ElementChanged whenever an entry is set, added or removed (and once on Clear, with default key and value).
    /// </summary>
    public class ObservableDictionary<TKey, TValue> : IDictionary<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> _dictionary;

        public ObservableDictionary()
        {
            _dictionary = new Dictionary<TKey, TValue>();
        }

        public ObservableDictionary(IDictionary<TKey, TValue> dictionary)
        {
            // Copies the entries, so later changes to the passed dictionary are not seen here.
            _dictionary = new Dictionary<TKey, TValue>(dictionary);
        }

        public event EventHandler<DictionaryElementChangedEventArgs<TKey, TValue>> ElementChanged;

        public TValue this[TKey key]
        {
            get => _dictionary[key];
            set
            {
                // The indexer both adds and overwrites and raises the event either way, even when
                // the new value equals the old one.
                _dictionary[key] = value;
                onElementChanged(key, value);
            }
        }

        public ICollection<TKey> Keys => _dictionary.Keys;

        public ICollection<TValue> Values => _dictionary.Values;

        public int Count => _dictionary.Count;

        public bool IsReadOnly => false;

        public void Add(TKey key, TValue value)
        {
            // A duplicate key throws here, before the event, so a failed add raises nothing.
            _dictionary.Add(key, value);
            onElementChanged(key, value);
        }

        public void Add(KeyValuePair<TKey, TValue> item)
        {
            Add(item.Key, item.Value);
        }

        public bool Remove(TKey key)
        {
            // TryGetValue captures the removed value first so the event can report it; a missing
            // key returns false with no event.
            if (!_dictionary.TryGetValue(key, out var value) || !_dictionary.Remove(key))
            {
                return false;
            }

            onElementChanged(key, value);
            return true;
        }

        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            // Removes only when both key and value match under the default comparers; a key
            // holding another value stays.
            return ((ICollection<KeyValuePair<TKey, TValue>>)_dictionary).Contains(item) && Remove(item.Key);
        }

        public void Clear()
        {
            _dictionary.Clear();
            // Fires even when the dictionary was already empty.
            onElementChanged(default, default);
        }

        public bool ContainsKey(TKey key) => _dictionary.ContainsKey(key);

        public bool Contains(KeyValuePair<TKey, TValue> item) => ((ICollection<KeyValuePair<TKey, TValue>>)_dictionary).Contains(item);

        public bool TryGetValue(TKey key, out TValue value) => _dictionary.TryGetValue(key, out value);

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) => ((ICollection<KeyValuePair<TKey, TValue>>)_dictionary).CopyTo(array, arrayIndex);

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => _dictionary.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => _dictionary.GetEnumerator();

        private void onElementChanged(TKey key, TValue value)
        {
            ElementChanged?.Invoke(this, new DictionaryElementChangedEventArgs<TKey, TValue>(key, value));
        }
    }
}
