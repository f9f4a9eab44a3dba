using System;

namespace Common.CoreStandard.Tools
{
    /// <summary>
    /// Event arguments describing a changed dictionary element.
    /// </summary>
    /// <typeparam name="TKey">Тип ключа словаря.</typeparam>
    /// <typeparam name="TValue">Тип элемента словаря.</typeparam>
    public class DictionaryElementChangedEventArgs<TKey, TValue> : EventArgs
    {
        /// <summary>
        /// Key of changed element
        /// </summary>
        public TKey Key { get; }

        /// <summary>
        /// Gets the value of changed element.
        /// </summary>
        public TValue Value { get; }

        /// <summary>
        /// Carries the key and value of one changed entry; both are fixed at construction and
        /// exposed read-only.
        /// </summary>
        public DictionaryElementChangedEventArgs(TKey key, TValue value)
        {
            Key = key;
            Value = value;
        }
    }
}
