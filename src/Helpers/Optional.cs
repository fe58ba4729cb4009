/*
 * Holds either a value or nothing. default(Optional<T>) is empty, while the constructor and the
 * implicit conversion from T make a filled one, even for a null T. Reading Value when empty throws
 * InvalidOperationException.
 */
using System;

namespace WelsaZa.Helpers
{
    public struct Optional<T>
    {
        private readonly bool _hasValue;
        private readonly T _value;

        public readonly bool HasValue => _hasValue;
        public T Value
        {
            get
            {
                if (HasValue)
                {
                    return _value;
                }

                throw new InvalidOperationException();
            }
        }


        public Optional(T value)
        {
            _value = value;
            _hasValue = true;
        }

        public static explicit operator T(Optional<T> optional)
        {
            return optional.Value;
        }

        public static implicit operator Optional<T>(T value)
        {
            return new Optional<T>(value);
        }

        /// <summary>
        /// Gives a fallback instead of throwing when empty.
        /// </summary>
        public T GetValueOrDefault(T defaultValue)
        {
            if (!HasValue)
            {
                return defaultValue;
            }

            return Value;
        }

        public Optional<TR> Select<TR>(Func<T, TR> convert)
        {
            if (!HasValue)
            {
                return default;
            }

            // The convert result becomes a filled Optional<TR> through the implicit operator.
            return convert(_value);
        }

        /// <summary>
        /// opt | fallback works like null-coalescing: an empty opt gives fallback.
        /// </summary>
        public static T operator |(Optional<T> left, T right)
        {
            if (!left.HasValue)
            {
                return right;
            }

            return left.Value;
        }

    }
}
