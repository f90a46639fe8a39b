/*
 * Passes the latest value to an async update function, one call at a time. Changes that arrive
 * while an update is running are folded into a single follow-up call. A lock guards the pending
 * count and the value.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Eltador
{
    public sealed class DebouncerValueAsync<T>
    {
        private readonly Func<T, Task> _updateFunc;

        private readonly int _delayMilliseconds;
        /// <summary>
        /// Number of changes since the running update started. Zero means idle.
        /// </summary>
        private int _pending;
        private T _currentValue;

        private readonly Lock _lock = new();


        public DebouncerValueAsync(Func<T, Task> updateFunc, int delayMilliseconds, T initialValue = default)
        {
            _updateFunc = updateFunc;
            _delayMilliseconds = delayMilliseconds;
            _currentValue = initialValue;
        }

        public T Value
        {
            get => _currentValue;
            set => SetValue(value);
        }

        /// <summary>
        /// Sets a starting value without calling the update function. It is dropped if an update is
        /// already pending.
        /// </summary>
        public void Initialize(T value)
        {
            SetValue(value, initialize: true);
        }

        private void SetValue(T value, bool initialize = false)
        {
            using (_lock.EnterScope())
            {
                if (EqualityComparer<T>.Default.Equals(_currentValue, value))
                {
                    return;
                }

                if (initialize)
                {
                    if (_pending == 0)
                    {
                        _currentValue = value;
                    }
                    return;
                }

                _currentValue = value;
                // Only the change from idle to busy starts a run. Later changes just raise the
                // count and are handled in the finally block.
                if (++_pending == 1)
                {
                    _ = TriggerUpdateAsync();
                }
            }
        }

        /// <summary>
        /// The delay comes before every run, including chained ones. The function gets the value
        /// current after the delay, so changes made during the delay go into that same call.
        /// </summary>
        public async Task TriggerUpdateAsync()
        {
            if (_delayMilliseconds > 0)
            {
                await Task.Delay(_delayMilliseconds);
            }

            try
            {
                await _updateFunc(_currentValue);
            }
            finally
            {
                using (_lock.EnterScope())
                {
                    // Example: three changes during one update leave _pending at 3; it drops to 2, is
                    // reset to 1 and one more update runs. This also runs when the update function
                    // throws, so later changes still start updates. A direct call while idle leaves it at 0.
                    if (_pending > 0 && --_pending > 0)
                    {
                        _pending = 1;
                        _ = TriggerUpdateAsync();
                    }
                }
            }
        }
    }
}
