/*
 * Defers building a value until Value is first read and then caches it; the constructor only
 * stores the factory.
 */
namespace System.Linq
{
    public sealed class LazyObject<T>
    {
        private readonly Func<T> _valueCtor;

        private T _value;

        public T Value
        {
            get
            {
                if (!IsValueCreated)
                {
                    _value = _valueCtor();
                    // The flag is set only after the factory returns, so a factory that throws
                    // runs again on the next read.
                    IsValueCreated = true;
                }
                return _value;
            }
        }

        public bool IsValueCreated
        {
            get;
            private set;
        }

        public LazyObject(Func<T> valueCtor)
        {
            _valueCtor = valueCtor;
        }
    }
}
