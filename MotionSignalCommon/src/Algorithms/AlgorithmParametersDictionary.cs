/*
 * Keeps algorithm parameters in a ConcurrentDictionary behind the IAlgorithmDictionary interface
 * and announces changes through ParameterChanged. Only the indexer setter raises that event, and
 * it does so after the value is stored, so handlers read the new value. Add, Remove and Clear
 * change contents silently. Reading a key through the indexer never fails: a missing key is
 * inserted with its default value.
 */
using System.Collections.Concurrent;

namespace Motion.Signal.Common.Algorithms;

public class AlgorithmParameterChangedEventArgs<TKey, TValue> : EventArgs
{
    public TKey Key;
    public TValue Value;

    public AlgorithmParameterChangedEventArgs(TKey key, TValue value)
    {
        this.Key = key;
        this.Value = value;
    }
}

public class AlgorithmParametersDictionary<TKey, TValue> : IAlgorithmDictionary<TKey, TValue>
{
    /// <summary>
    /// Handlers run on whichever thread calls the indexer setter.
    /// </summary>
    public event EventHandler<AlgorithmParameterChangedEventArgs<TKey, TValue>> ParameterChanged;

    private readonly ConcurrentDictionary<TKey, TValue> _dictionary;

    public AlgorithmParametersDictionary()
    {
        _dictionary = new ConcurrentDictionary<TKey, TValue>();
    }

    public TValue this[TKey key]
    {
        // Reading a missing key inserts default(TValue) (0 for double) and returns it, so a plain
        // read can raise Count.
        get => _dictionary.GetOrAdd(key, default(TValue));
        set
        {
            // Stores the value whether or not the key exists. The event is raised even when the
            // new value equals the old one.
            _dictionary.AddOrUpdate(key, value, (k, v) => value);
            ParameterChanged?.Invoke(this, new AlgorithmParameterChangedEventArgs<TKey, TValue>(key, value));
        }
    }

    public ICollection<TKey> Keys => _dictionary.Keys;
    public ICollection<TValue> Values => _dictionary.Values;
    public int Count => _dictionary.Count;
    public bool IsReadOnly => false;

    public void Add(TKey key, TValue value)
    {
        // Overwrites an existing key instead of throwing, so a collection initializer with a
        // repeated key keeps the last value.
        _dictionary.AddOrUpdate(key, value, (k, v) => value);
    }

    public void Add(KeyValuePair<TKey, TValue> item)
    {
        _dictionary.AddOrUpdate(item.Key, item.Value, (k, v) => item.Value);
    }

    public void Clear()
    {
        _dictionary.Clear();
    }

    public bool Contains(KeyValuePair<TKey, TValue> item)
    {
        return _dictionary.Contains(item);
    }

    public bool ContainsKey(TKey key)
    {
        return _dictionary.ContainsKey(key);
    }

    public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
    {
        ((ICollection<KeyValuePair<TKey, TValue>>)_dictionary).CopyTo(array, arrayIndex);
    }

    public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
    {
        return _dictionary.GetEnumerator();
    }

    public bool Remove(TKey key)
    {
        return _dictionary.TryRemove(key, out _);
    }

    public bool Remove(KeyValuePair<TKey, TValue> item)
    {
        // Matches on the key alone; item.Value is not compared before removal.
        return _dictionary.TryRemove(item.Key, out _);
    }

    public bool TryGetValue(TKey key, out TValue value)
    {
        bool result = _dictionary.TryGetValue(key, out var dictionaryValue);
        value = dictionaryValue;

        return result;
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return _dictionary.GetEnumerator();
    }
}
