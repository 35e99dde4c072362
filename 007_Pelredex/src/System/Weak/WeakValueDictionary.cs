namespace System.Weak
{
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Implements a dictionary that weakly references it's values.
    /// </summary>
    /// <typeparam name="TKey">
    /// The type of the key. The key is strongly referenced.
    /// </typeparam>
    /// <typeparam name="TValue">
    /// The type of the value. The value is weakly referenced
    /// and is removed when it has no other references.
    /// </typeparam>
    public class WeakValueDictionary<
        [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1303:ConstFieldNamesMustBeginWithUpperCaseLetter", Justification = "Follows the framework naming rules of generic types.")]
        TKey,
        [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1303:ConstFieldNamesMustBeginWithUpperCaseLetter", Justification = "Follows the framework naming rules of generic types.")]
        TValue>
        where TValue : class
    {
        // The underlying dictionary.
        private readonly Dictionary<TKey, WeakReference<TValue>> _map = new Dictionary<TKey, WeakReference<TValue>>();

        /// <summary>
        /// Returns a value indicating whether this dictionary constains a key associated with the specified valid.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>True if the key exists, false otherwise.</returns>
        public bool ContainsKey(TKey key)
        {
            // if we do not have the map, return false.
            if (!_map.ContainsKey(key))
            {
                // A key that was never added and a key whose value has died both report false.
                return false;
            }

            // get the reference
            TValue target = _map[key].Target;

            // The value is read once into a local, so it stays alive for the rest of this check.
            if (target == null)
            {
                // we know that we have the map, but map is dead
                // remove from map, return false
                { Remove(key); }
                // Checking a dead key has the side effect of removing its entry.
                return false;
            }
            else
            {
                // we have the reference and it is live
                return true;
            }
        }

        /// <summary>
        /// Removes the specified key from this instance.
        /// </summary>
        /// <param name="key">The key.</param>
        public void Remove(TKey key)
        {
            // Removing a missing key is a no-op, as with Dictionary.
            _map.Remove(key);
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
        /// When the key is not found in this dictionary, or if the value represented by the key
        /// is dead.
        /// </exception>
        public TValue this[TKey key]
        {
            // Throws KeyNotFoundException both for an absent key and for a key whose value has
            // been collected.
            get
            {
                // get the reference
                TValue target = _map[key].Target;

                // Reading the target pins the value in this local, so the later read in the else
                // branch still sees it alive.
                if (target == null)
                {
                    // oops, we were dead, remove from the map.
                    { Remove(key); }

                    // and throw key not found.
                    throw new KeyNotFoundException();
                }
                else
                {
                    // we are alive, return the target.
                    return _map[key].Target;
                }
            }

            // Storing null is allowed and makes the key read as dead on the next access.
            set
            {
                // generate a new weak reference and store it to the map.
                _map[key] = new WeakReference<TValue>(value);
            }
        }
    }
}
