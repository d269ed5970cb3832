/*
 * Wraps a ConcurrentDictionary so that additions raise CollectionChanged, carrying the added pair,
 * and PropertyChanged for Keys. Lookups and enumeration go straight to the inner dictionary. Only
 * Add changes the contents here, so only additions are announced; a failed Add throws and raises
 * no events.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Modbus.Utility
{
    /// <summary>
    /// Потокобезопасный словарь (поверх ConcurrentDictionary), сообщающий о добавлении
    /// элементов через CollectionChanged и PropertyChanged.
    /// </summary>
    public class ObservableConcurrentDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        private readonly ConcurrentDictionary<TKey, TValue> _dictionary = new ConcurrentDictionary<TKey, TValue>();

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Снимок ключей на момент вызова.
        /// </summary>
        public ICollection<TKey> Keys => _dictionary.Keys;

        public bool ContainsKey(TKey key)
        {
            return _dictionary.ContainsKey(key);
        }

        /// <summary>
        /// Добавить элемент; если ключ уже есть - ArgumentException, как у Dictionary.
        /// </summary>
        public void Add(TKey key, TValue value)
        {
            // TryAdd checks and inserts in one atomic step, so two threads adding the same key
            // cannot both succeed; the one that loses gets the exception below.
            if (!_dictionary.TryAdd(key, value))
            {
                throw new ArgumentException($"Элемент с ключом {key} уже добавлен", nameof(key));
            }
            // Both events fire after the insert, on the adding thread, so a handler already sees
            // the new key in Keys.
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new KeyValuePair<TKey, TValue>(key, value)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Keys)));
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            // The ConcurrentDictionary enumerator does not throw when other threads change the
            // dictionary during iteration. It may or may not show those changes.
            return _dictionary.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
