/*
 * Debouncer that holds a value and runs its action only when that value really changes. The action
 * takes no argument, so it reads Value.
 */
using System;
using System.Collections.Generic;

namespace Eltador
{
    public sealed class DebouncerValue<T> : Debouncer
    {
        private T _value;

        public DebouncerValue(Action action, int delayMilliseconds, T initialValue = default) : base(action, delayMilliseconds)
        {
            _value = initialValue;
        }

        public T Value
        {
            get => _value;
            set => SetValue(value);
        }

        /// <summary>
        /// Ignores values equal to the current one. A silent set stores the value without running
        /// the action. When debounce is false, the action runs at once on the caller's thread.
        /// </summary>
        public void SetValue(T value, bool debounce = true, bool silent = false)
        {
            if (!EqualityComparer<T>.Default.Equals(_value, value))
            {
                _value = value;
                if (!silent)
                {
                    if (debounce)
                    {
                        Debounce();
                    }
                    else
                    {
                        FireEvent();
                    }
                }
            }
        }
    }
}
