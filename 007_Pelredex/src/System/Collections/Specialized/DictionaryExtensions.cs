/*
 * Wraps a dictionary in a read-only view backed by the same dictionary, so later changes to the
 * dictionary show through the view.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Collections.ObjectModel;

namespace System.Collections.Specialized
{
    public static class DictionaryExtensions
    {
        public static ReadOnlyDictionary<TKey, TValue> AsReadOnly<TKey, TValue>(this Dictionary<TKey, TValue> dict)
        { return new ReadOnlyDictionary<TKey, TValue>(dict); }
    }
}
