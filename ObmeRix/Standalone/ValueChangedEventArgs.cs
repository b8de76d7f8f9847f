/*
 * Immutable event data holding a value from before and after a change; both are set at
 * construction and only readable afterwards.
 */
using System;
using System.Linq.Expressions;

namespace BelraVex.ObmeRix.Standalone {
    public class ValueChangedEventArgs<T> : EventArgs 
    {
        private readonly T _oldValue;
        private readonly T _newValue;

        public ValueChangedEventArgs(T oldValue, T newValue)
        {
            this._oldValue = oldValue;
            this._newValue = newValue;
        }

        public T OldValue
        {
            get { return _oldValue; }
        }

        public T NewValue
        {
            get { return _newValue; }
        }
    }
}
