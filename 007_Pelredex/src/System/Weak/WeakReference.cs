namespace System.Weak
{
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// An improved wrapper around the system-provided weak reference. Unlike weak reference,
    /// this class does support retrieving a target as the explicit type.
    /// </summary>
    /// <typeparam name="T">The type of the target type.</typeparam>
    public sealed class WeakReference<
        [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1303:ConstFieldNamesMustBeginWithUpperCaseLetter", Justification = "Framework naming rules.")]T>
    {
        // The underlying weak reference.
        private readonly WeakReference _wr;

        /// <summary>
        /// Gets or sets the target object for this reference or, if the target is gone, null.
        /// </summary>
        /// <value>
        /// The target.
        /// </value>
        public T Target
        {
            // Returns the default of T when the target has been collected; for a value-type T the
            // cast of null throws.
            get
            {
                return (T)_wr.Target;
            }

            set
            {
                // Replaces the target without recreating the underlying reference.
                _wr.Target = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WeakReference{T}"/> class.
        /// </summary>
        /// <param name="t">The target.</param>
        public WeakReference(T t)
        {
            // The target is held weakly from here on; the caller must keep a strong reference to
            // stop it being collected.
            _wr = new WeakReference(t);
        }
    }
}
