/*
 * Dictionary whose entries vanish when their keys are garbage-collected. Values live in a
 * ConditionalWeakTable, which keeps each value alive only while its key lives and matches keys by
 * reference. A set of weak references records the keys so they can be enumerated and counted.
 * Every lookup scans the live keys for one that Equals the given key, then reads the table with
 * that stored key, so lookups take time linear in the number of keys. References to collected keys
 * stay in the set until Cleanup removes them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Usuals
{
    public class WeakDictionary<TKey, TValue> : IDictionary<TKey, TValue> where TKey : class where TValue : class
    {
        private bool mIsReadOnly;

        /// <summary>
        /// The getter throws NotSupportedException for a missing key, and the setter goes through
        /// Add, which throws when the key exists, so the indexer cannot overwrite an entry.
        /// </summary>
        public TValue this[TKey key]
        {
            get
            {
                var key_value_pair = GetKeyValuePair(key);
                if (key_value_pair.HasValue)
                {
                    return key_value_pair.Value.Value;
                }

                throw new NotSupportedException();
            }
            set
            {
                Add(key, value);
            }
        }

        /// <summary>
        /// Keys and Values return snapshots of the keys alive at the moment of the call.
        /// </summary>
        public ICollection<TKey> Keys
        {
            get { return GetKeys().OfType<TKey>().ToList(); }
        }

        public ICollection<TValue> Values
        {
            get
            {
                ICollection<TValue> values = new List<TValue>();
                foreach (TKey key in GetKeys())
                {
                    TValue value;
                    if (mWeakTable.TryGetValue(key, out value))
                    {
                        values.Add(value);
                    }
                }

                return values;
            }
        }

        public int Count
        {
            get { return GetKeys().Count(); }
        }

        public bool IsReadOnly
        {
            get { return mIsReadOnly; }
        }

        public void Add(TKey key, TValue value)
        {
            // Duplicates are found by Equals, not only by reference, so a distinct key equal to a
            // stored one is refused.
            if (ContainsKey(key))
            {
                throw new NotSupportedException();
            }

            mWeakTable.Add(key, value);
            mWeakKeys.Add(new WeakReference(key));
        }

        public void Add(KeyValuePair<TKey, TValue> item)
        {
            Add(item.Key, item.Value);
        }

        public void Clear()
        {
            // Only live keys can be looked up in the table; entries of collected keys are already
            // released by it.
            foreach (var weak_key in mWeakKeys)
            {
                var key = weak_key.Target as TKey;
                if (key != null)
                {
                    mWeakTable.Remove(key);
                }
            }

            mWeakKeys.Clear();
        }

        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            var key_value_pair = GetKeyValuePair(item.Key);
            if (key_value_pair.HasValue)
            {
                // The value must be the same instance, not merely equal.
                return ReferenceEquals(key_value_pair.Value.Value, item.Value);
            }

            return false;
        }

        public bool ContainsKey(TKey key)
        {
            return GetKeyValuePair(key).HasValue;
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            // The array must have room for every live entry from arrayIndex on; writing past its
            // end throws.
            foreach (var key_value_pair in this)
            {
                array[arrayIndex++] = key_value_pair;
            }
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            foreach (TKey key in GetKeys())
            {
                TValue value;
                if (mWeakTable.TryGetValue(key, out value))
                {
                    yield return new KeyValuePair<TKey, TValue>(key, value);
                }
            }
        }

        public bool Remove(TKey key)
        {
            var key_value_pair = GetKeyValuePair(key);
            if (!key_value_pair.HasValue)
            {
                return false;
            }

            // The lookup above matches keys by Equals, so the weak references and the table are
            // matched by the stored key it found.
            key = key_value_pair.Value.Key;
            // == on the object targets compares references, so only the weak reference to that
            // stored key is removed.
            mWeakKeys.RemoveWhere(weak_key => weak_key.Target == key);
            return mWeakTable.Remove(key);
        }

        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            if (!Contains(item))
            {
                return false;
            }

            return Remove(item.Key);
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            var key_value_pair = GetKeyValuePair(key);
            if (key_value_pair.HasValue)
            {
                value = key_value_pair.Value.Value;
                return true;
            }

            value = default(TValue);
            return false;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Removes references to keys which have already been collected
        /// </summary>
        public void Cleanup()
        {
            // The table drops entries itself when keys are collected; this only trims dead weak
            // references, which GetKeys already skips.
            mWeakKeys.RemoveWhere(weak_key => !weak_key.IsAlive);
        }

        private IEnumerable<object> GetKeys()
        {
            // Target is read once, as a key may be collected after an IsAlive check.
            return mWeakKeys.Select(key => key.Target).Where(key => key != null);
        }

        private KeyValuePair<TKey, TValue>? GetKeyValuePair(TKey key)
        {
            if (key == null)
            {
                // Because of this check, Add, Remove, TryGetValue, ContainsKey and the indexer all
                // throw NullReferenceException for a null key.
                throw new NullReferenceException();
            }

            // The stored key's Equals decides the match; since Add refuses equal keys, at most one
            // live key matches.
            var found_key = GetKeys().Where(item => item.Equals(key)).FirstOrDefault() as TKey;
            if (found_key == null)
            {
                return null;
            }

            TValue value;
            if (mWeakTable.TryGetValue(found_key, out value))
            {
                return new KeyValuePair<TKey, TValue>(found_key, value);
            }

            return null;
        }

        private ConditionalWeakTable<TKey, TValue> mWeakTable = new ConditionalWeakTable<TKey, TValue>();
        private HashSet<WeakReference> mWeakKeys = new HashSet<WeakReference>();
    }
}
