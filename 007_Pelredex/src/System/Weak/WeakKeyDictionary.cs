namespace System.Weak
{
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;

    /// <summary>
    /// Implements a dictionary (map) that weakly refs it's keys. Unlike WeakReference
    /// WeakReference can be used as a map key because it implements proper IComparable etc.
    /// This class does not track changes in keys, so once target is dead, key is dead.
    /// </summary>
    /// <typeparam name="TKey">The type of the keys.</typeparam>
    /// <typeparam name="TValue">The type of the values.</typeparam>
    public sealed class WeakKeyDictionary<
        [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1303:ConstFieldNamesMustBeginWithUpperCaseLetter", Justification = "Follows the framework naming rules of generic types.")]
        TKey,
        [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1303:ConstFieldNamesMustBeginWithUpperCaseLetter", Justification = "Follows the framework naming rules of generic types.")]
        TValue>
    {
        // The internal dictionary.
        private readonly Dictionary<WeakKey, TValue> _map = new Dictionary<WeakKey, TValue>();

        /// <summary>
        /// Converts the specified key to a weak reference.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>The weak reference to the key.</returns>
        private static WeakKey AsWeakKey(TKey key)
        {
            // Every call wraps the key in a fresh WeakKey, so lookups depend on WeakKey equality
            // and the cached hash, never on reference identity of the wrapper.
            return new WeakKey(key);
        }

        /// <summary>
        /// Returns a value indicating whether this dictionary constains a key associated with the specified valid.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>True if the key exists, false otherwise.</returns>
        public bool ContainsKey(TKey key)
        {
            // A key whose target has been collected can never match here, because Equals returns
            // false once either side is dead.
            return _map.ContainsKey(AsWeakKey(key));
        }

        /// <summary>
        /// Removes the specified key from this instance.
        /// </summary>
        /// <param name="key">The key.</param>
        public void Remove(TKey key)
        {
            // Entries whose targets are dead cannot be removed through this method, since no live
            // key compares equal to them; only Clear drops them.
            _map.Remove(AsWeakKey(key));
        }

        /// <summary>
        /// Gets or sets the <typeparamref name="TValue"/> with the specified key.
        /// </summary>
        /// <value>
        /// The <typeparamref name="TValue"/>.
        /// </value>
        /// <param name="key">The key.</param>
        /// <returns>
        /// The value.
        /// </returns>
        /// <exception cref="System.Collections.Generic.KeyNotFoundException">
        /// When the key is not found in this dictionary.
        /// </exception>
        public TValue this[TKey key]
        {
            get { return _map[AsWeakKey(key)]; }
            // Assigning with an equal live key replaces the value in the existing entry.
            set { _map[AsWeakKey(key)] = value; }
        }

        /// <summary>
        /// Returns the number of keys, including keys whose targets are dead.
        /// </summary>
        /// <value>
        /// The number of keys.
        /// </value>
        public int Count
        {
            get
            {
                // Dead entries stay in the map until Clear, so this count only grows as targets
                // are collected.
                return _map.Count;
            }
        }

        /// <summary>
        /// Returns whether given key resolves with weak dictionary. If returns true, sets the
        /// value into value parameter for key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        /// <returns>
        /// True if mapping found and value recovered. False otherwise.
        /// </returns>
        public bool TryGetValue(TKey key, out TValue value)
        {
            // Returns false for a dead key even if its entry still exists, because the lookup key
            // cannot equal a dead WeakKey.
            return _map.TryGetValue(AsWeakKey(key), out value);
        }

        /// <summary>
        /// Returns an enumerable to iterate over all keys.
        /// </summary>
        public IEnumerable<TKey> Keys
        {
            // A key whose target has been collected is yielded as the default of TKey (null for
            // reference types), so callers must expect such entries.
            get { return _map.Keys.Select(key => key.Target); }
        }

        /// <summary>
        /// Returns an enumerable to iterate over all values.
        /// </summary>
        public IEnumerable<TValue> Values { get { return _map.Values; } }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public void Clear()
        {
            _map.Clear();
        }

        /// <summary>
        /// Determines whether the dictionary contains the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>True if contained, false otherwise.</returns>
        public bool ContainsValue(TValue value)
        {
            // Values are held strongly, so a value that refers to its own key keeps that key alive
            // and the entry is never dropped.
            return _map.ContainsValue(value);
        }

        /// <summary>
        /// Implements a weak key.
        /// </summary>
        private sealed class WeakKey
        {
            // The cached hash-code.
            private readonly int _hashCode;

            // The underling weak reference.
            private readonly WeakReference _wr;

            /// <summary>
            /// Gets the target object for this reference.
            /// </summary>
            /// <value>
            /// The target.
            /// </value>
            public TKey Target { get { return (TKey)_wr.Target; } }

            /// <summary>
            /// Only reports the state at the moment of the call; the target may be collected right
            /// afterwards.
            /// </summary>
            public bool IsAlive
            {
                get
                {
                    return _wr.IsAlive;
                }
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="WeakKey"/> class.
            /// </summary>
            /// <param name="t">The target.</param>
            public WeakKey(TKey t)
            {
                // The hash is taken once while the target is alive, so an entry keeps its bucket
                // after the target dies; a null key throws here.
                _hashCode = t.GetHashCode();
                // The hash must be cached before the reference is weakened, since the target may
                // be unreachable later.
                _wr = new WeakReference(t);
            }

            /// <summary>
            /// Determines if these instances are equal.
            /// </summary>
            /// <param name="w1">The w1.</param>
            /// <param name="w2">The w2.</param>
            /// <returns>True if equals, false otherwise.</returns>
            public static bool operator ==(WeakKey w1, WeakKey w2)
            {
                // Handles a null left side without dereferencing it; two nulls compare equal.
                if (ReferenceEquals(w1, null))
                {
                    return ReferenceEquals(w2, null);
                }
                else
                {
                    return w1.Equals(w2);
                }
            }

            /// <summary>
            /// Determines if these instances are not equal.
            /// </summary>
            /// <param name="w1">The w1.</param>
            /// <param name="w2">The w2.</param>
            /// <returns>True if not equals, false otherwise.</returns>
            public static bool operator !=(WeakKey w1, WeakKey w2)
            {
                return !(w1 == w2);
            }

            /// <summary>
            /// Returns the hash code for this object.
            /// </summary>
            /// <returns>
            /// The hash code.
            /// </returns>
            public override int GetHashCode()
            {
                return _hashCode;
            }

            /// <summary>
            /// Returns a value indicating whether the specified <paramref name="other">object</paramref>
            /// is equal to this object.
            /// </summary>
            /// <param name="other">The other object.</param>
            /// <returns>
            /// True if equal, false otherwise.
            /// </returns>
            public override bool Equals(object other)
            {
                // Non-WeakKey objects become null and therefore compare unequal.
                return Equals(other as WeakKey);
            }

            /// <summary>
            /// Determines whether the specified <see cref="WeakKeyDictionary{TKey,TValue}.WeakKey"/> is equal to this instance.
            /// </summary>
            /// <param name="other">The other instance.</param>
            /// <returns>True if other instance is equal to this instance, false otherwise.</returns>
            private bool Equals(WeakKey other)
            {
                // This uses the overloaded operator, which checks for null by reference, so it
                // cannot recurse.
                if (other == null)
                {
                    return false;
                }

                // Identity wins even for a dead target, which is what lets the dictionary find an
                // entry through its own stored key object.
                if (ReferenceEquals(this, other))
                {
                    return true;
                }
                else
                {
                    // If either is gone, and they are not the same object, they cannot be equal.
                    if (!IsAlive || !other.IsAlive)
                    {
                        return false;
                    }

                    // Target may read as null between the liveness check and this call, so a
                    // collection at that moment can still throw from Equals.
                    try
                    {
                        // object on other side may have gone at any moment, it's now a race
                        return Target.Equals(other.Target);
                    }
                    catch (InvalidOperationException)
                    {
                        // Any failure while comparing is treated as "not equal" rather than being
                        // passed to the caller.
                        return false;
                    }
                }
            }
        }
    }
}
