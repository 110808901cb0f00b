// Stand-in for Realms.RealmObject and Realms.RealmInteger<T> (Realm .NET SDK). A RealmObject is
// managed once a Realm has stored it. Plain auto-property models keep their values in their own
// fields; models written in woven form read and write the stored values through the protected
// accessors below, which keep them in a dictionary per object.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;

namespace Realms
{
    public abstract class RealmObject : INotifyPropertyChanged
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        internal RealmStore Store;
        internal long StoreId;
        internal bool Removed;
        internal Realm OwnerRealm;

        protected RealmObject()
        {
            // What the weaver did: a get-only list property starts as an empty list.
            RealmTypeInfo.Get(GetType()).InitializeLists(this);
        }

        /// <summary>True once the object has been added to a realm (also after it was removed).</summary>
        [JsonIgnore]
        public bool IsManaged => Store != null;

        /// <summary>False once the object has been removed from its realm.</summary>
        [JsonIgnore]
        public bool IsValid => !Removed;

        /// <summary>The realm that manages the object; null while unmanaged.</summary>
        [JsonIgnore]
        public Realm Realm => OwnerRealm;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected string GetStringValue(string propertyName) => GetValue<string>(propertyName);

        protected void SetStringValue(string propertyName, string value) => SetValue(propertyName, value);

        /// <summary>Setter of a primary key: the value must not be held by another object of the type.</summary>
        protected void SetStringValueUnique(string propertyName, string value)
        {
            if (Store != null && !Removed)
                Store.ChangeKey(this, value);
            SetValue(propertyName, value);
        }

        protected bool GetBooleanValue(string propertyName) => GetValue<bool>(propertyName);

        protected void SetBooleanValue(string propertyName, bool value) => SetValue(propertyName, value);

        protected DateTimeOffset GetDateTimeOffsetValue(string propertyName) => GetValue<DateTimeOffset>(propertyName);

        protected void SetDateTimeOffsetValue(string propertyName, DateTimeOffset value) => SetValue(propertyName, value);

        protected DateTimeOffset? GetNullableDateTimeOffsetValue(string propertyName) => GetValue<DateTimeOffset?>(propertyName);

        protected void SetNullableDateTimeOffsetValue(string propertyName, DateTimeOffset? value) => SetValue(propertyName, value);

        protected RealmInteger<T> GetRealmIntegerValue<T>(string propertyName)
            where T : struct, IComparable<T>, IFormattable
        {
            return GetValue<T>(propertyName);
        }

        protected void SetRealmIntegerValue<T>(string propertyName, RealmInteger<T> value)
            where T : struct, IComparable<T>, IFormattable
        {
            SetValue(propertyName, (T)value);
        }

        /// <summary>The stored list of the property; the same list on every call.</summary>
        protected IList<T> GetListValue<T>(string propertyName)
        {
            lock (_values)
            {
                if (!_values.TryGetValue(propertyName, out var list) || list == null)
                {
                    list = new List<T>();
                    _values[propertyName] = list;
                }
                return (IList<T>)list;
            }
        }

        private T GetValue<T>(string propertyName)
        {
            lock (_values)
            {
                if (_values.TryGetValue(propertyName, out var value) && value != null)
                    return (T)value;
                return default(T);
            }
        }

        private void SetValue(string propertyName, object value)
        {
            lock (_values)
                _values[propertyName] = value;
        }

        /// <summary>Puts a value straight into the stored values (used when the object becomes managed).</summary>
        internal void SetStoredValue(string propertyName, object value)
        {
            SetValue(propertyName, value);
        }

        internal void ClearStoredValues()
        {
            lock (_values)
                _values.Clear();
        }
    }

    /// <summary>An integer stored by a realm; converts to and from T.</summary>
    public struct RealmInteger<T>
        where T : struct, IComparable<T>, IFormattable
    {
        private readonly T _value;

        internal RealmInteger(T value)
        {
            _value = value;
        }

        public static implicit operator T(RealmInteger<T> integer) => integer._value;

        public static implicit operator RealmInteger<T>(T value) => new RealmInteger<T>(value);

        public override bool Equals(object obj) => obj is RealmInteger<T> other ? _value.Equals(other._value) : obj is T value && _value.Equals(value);

        public override int GetHashCode() => _value.GetHashCode();

        public override string ToString() => _value.ToString();
    }
}
