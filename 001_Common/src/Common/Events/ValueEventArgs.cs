using System;

namespace Common.Events
{
    // basic value event args type
    public class ValueEventArgs<T> : EventArgs
    {
        public ValueEventArgs(string name, T value)
        {
            this.name = name;
            this.value = value;
        }

        public T value { get; private set; }
        public string name { get; private set; }
    }

    // value changed event args, can provide proper before & after state
    public class ValueChangedEventArgs<T> : EventArgs
    {
        public ValueChangedEventArgs(string name, T oldValue, T newValue)
        {
            this.name = name;
            this.oldValue = oldValue;
            this.newValue = newValue;
        }

        public T oldValue { get; private set; }
        public T newValue { get; private set; }
        public string name { get; private set; }
    }

    // some helpers for creating event args so you don't have to
    public static class ValueEventExtensions
    {
        public static ValueEventArgs<T> NewArgs<T>(this EventHandler<ValueEventArgs<T>> a, string name, T value)
        {
            return new ValueEventArgs<T>(name, value);
        }

        public static ValueChangedEventArgs<T> NewArgs<T>(this EventHandler<ValueChangedEventArgs<T>> a, string name, T oldValue, T newValue)
        {
            return new ValueChangedEventArgs<T>(name, oldValue, newValue);
        }
    }
}
