/*
 * Helpers for the estimate code. SerializableDictionary is a Serializable list of key/value pairs
 * that converts to a Dictionary on demand, and RemoveZeroWidthCharacters strips zero-width spaces
 * from text.
 */
using FendaTo.Framework;
using Bubbles_ME;
using System.Collections.Generic;
using System;

namespace Estimates
{
    public class EstimationsHelper
    {
        #region Internal Types
        [Serializable]
        public class SerializableDictionary<TKey, TValue> where TKey: IComparable where TValue: IComparable
        {
            [Serializable]
            public class SerializableKeyValuePair
            {
                public TKey Key;
                public TValue Value;

                public SerializableKeyValuePair(TKey key, TValue value)
                {
                    Key = key;
                    Value = value;
                }
            }

            /// <summary>
            /// Pairs keep insertion order and may repeat a key. GetDictionary then throws on the
            /// repeated key, while Get returns the first match.
            /// </summary>
            public System.Collections.Generic.List<SerializableKeyValuePair> _data = new System.Collections.Generic.List<SerializableKeyValuePair>();

            public void Add(TKey key, TValue value)
            {
                _data.Add(new SerializableKeyValuePair(key, value));
            }

            public System.Collections.Generic.Dictionary<TKey, TValue> GetDictionary()
            {
                System.Collections.Generic.Dictionary<TKey, TValue> dict = new System.Collections.Generic.Dictionary<TKey, TValue>();
                foreach (SerializableKeyValuePair pair in _data)
                {
                    dict.Add(pair.Key, pair.Value);
                }

                return dict;
            }

            public TValue Get(TKey key)
            {
                foreach (SerializableKeyValuePair pair in _data)
                {
                    if (pair.Key.CompareTo(key) == 0)
                        return pair.Value;
                }

                throw new Exception(string.Format("Item with key \"{0}\" does not exist", key));
            }
        }
        #endregion

        public static string RemoveZeroWidthCharacters(string text)
        {
            // A null text throws. Otherwise the ends are trimmed and every U+200B is removed.
            return text.Trim().Replace("\u200B", "");
        }
    }
}
