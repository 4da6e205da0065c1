/*
 * Wraps a Dictionary with null-tolerant operations. Put overwrites an existing key instead of
 * throwing, and ignores null keys. Get and Remove return the default value instead of throwing for
 * a missing or null key.
 */
using System.Collections.Generic;

namespace com.rallarex.working.tool
{
    public class YwDict<TKey, TValue>
    {
        private Dictionary<TKey, TValue> di;
        public YwDict()
        {
            di = new Dictionary<TKey, TValue>();
        }
        public void Put(TKey key, TValue val)
        {
            if (key == null)
            {
                return;
            }

            // Remove then Add lets a repeated key replace its value; for example, Put("a","1")
            // then Put("a","2") leaves "2".
            if (key != null && di.ContainsKey(key))
            {
                di.Remove(key);
            }
            di.Add(key, val);
        }

        public TValue Get(TKey key)
        {
            if (key == null)
            {
                return default(TValue);
            }
            if (key != null && di.ContainsKey(key))
            {
                return di[key];
            }
            return default(TValue);
        }

        public void Clean()
        {
            if (di.Keys != null)
            {
                // The keys are copied to a list first, because removing entries while enumerating
                // the dictionary's own Keys would throw.
                foreach (TKey key in new List<TKey>(di.Keys))
                {
                    if (key != null && di.ContainsKey(key))
                    {
                        di.Remove(key);
                    }
                }
            }
        }

        public TValue Remove(TKey key)
        {
            if (key == null)
            {
                return default(TValue);
            }
            TValue val = default(TValue);
            if (key != null && di.ContainsKey(key))
            {
                val = di[key];
                di.Remove(key);
            }
            return val;
        }

        /// <summary>
        /// Exposing GetEnumerator lets callers foreach over KeyValuePair items directly.
        /// </summary>
        public Dictionary<TKey, TValue>.Enumerator GetEnumerator()
        {
            return this.di.GetEnumerator();
        }
    }
}
