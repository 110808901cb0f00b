// Part of the Realm stand-in: what the store needs to know about a RealmObject class, found by
// reflection and cached per type. Stored properties follow what Realm's weaver stored: automatic
// properties (any accessibility) with a setter or of list type, and [WovenProperty] properties;
// [Ignored] ones are left out.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Realms.Weaving;

namespace Realms
{
    internal enum StoredKind
    {
        Value,
        Reference,
        ReferenceList,
        ValueList
    }

    internal sealed class StoredProperty
    {
        public StoredProperty(PropertyInfo property, bool woven, FieldInfo backingField)
        {
            Property = property;
            Woven = woven;
            BackingField = backingField;
            Name = property.Name;
            var listElement = ListElementType(property.PropertyType);
            if (listElement != null)
            {
                ElementType = listElement;
                Kind = typeof(RealmObject).IsAssignableFrom(listElement) ? StoredKind.ReferenceList : StoredKind.ValueList;
            }
            else
            {
                Kind = typeof(RealmObject).IsAssignableFrom(property.PropertyType) ? StoredKind.Reference : StoredKind.Value;
            }
        }

        public string Name { get; }
        public PropertyInfo Property { get; }
        public FieldInfo BackingField { get; }
        public bool Woven { get; }
        public StoredKind Kind { get; }
        public Type ElementType { get; }
        public bool CanSet => Property.SetMethod != null;
        public bool IsList => Kind == StoredKind.ReferenceList || Kind == StoredKind.ValueList;

        public object Get(object target) => Property.GetValue(target);

        public void Set(object target, object value) => Property.SetValue(target, value);

        /// <summary>The property's list; a settable list property that is null gets a new list.</summary>
        public IList GetList(object target, bool create)
        {
            var list = (IList)Get(target);
            if (list == null && create && CanSet)
            {
                list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(ElementType));
                Set(target, list);
            }
            return list;
        }

        /// <summary>Gives the object a list of its own holding the same items, as Realm copies an
        /// unmanaged object's lists into the realm when it becomes managed.</summary>
        public void CopyList(object target)
        {
            var list = (IList)Get(target);
            if (list == null)
                return;
            var own = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(ElementType), list);
            if (CanSet)
                Set(target, own);
            else
                BackingField?.SetValue(target, own);
        }

        internal static Type ListElementType(Type type)
        {
            if (!type.IsGenericType)
                return null;
            var definition = type.GetGenericTypeDefinition();
            if (definition == typeof(IList<>) || definition == typeof(List<>))
                return type.GetGenericArguments()[0];
            return null;
        }
    }

    internal sealed class RealmTypeInfo
    {
        private static readonly ConcurrentDictionary<Type, RealmTypeInfo> _cache = new ConcurrentDictionary<Type, RealmTypeInfo>();
        private static readonly ConcurrentDictionary<string, Type> _seen = new ConcurrentDictionary<string, Type>();

        private readonly List<KeyValuePair<FieldInfo, Type>> _getOnlyLists = new List<KeyValuePair<FieldInfo, Type>>();

        private RealmTypeInfo(Type type)
        {
            Type = type;
            var woven = type.GetCustomAttribute<WovenAttribute>(false);
            if (woven?.HelperType != null)
                Helper = (IRealmObjectHelper)Activator.CreateInstance(woven.HelperType, true);

            var properties = new List<StoredProperty>();
            var names = new HashSet<string>();
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var level = type; level != null && level != typeof(RealmObject) && level != typeof(object); level = level.BaseType)
            {
                foreach (var property in level.GetProperties(flags))
                {
                    if (property.GetIndexParameters().Length > 0 || property.GetMethod == null || !names.Add(property.Name))
                        continue;
                    var backingField = level.GetField("<" + property.Name + ">k__BackingField", flags);
                    var isList = StoredProperty.ListElementType(property.PropertyType) != null;
                    if (backingField != null && property.SetMethod == null && isList
                        && property.PropertyType.GetGenericTypeDefinition() == typeof(IList<>))
                    {
                        _getOnlyLists.Add(new KeyValuePair<FieldInfo, Type>(backingField,
                            typeof(List<>).MakeGenericType(property.PropertyType.GetGenericArguments())));
                    }
                    if (property.IsDefined(typeof(IgnoredAttribute), true))
                        continue;
                    var isWoven = property.IsDefined(typeof(WovenPropertyAttribute), true);
                    if (!isWoven && backingField == null)
                        continue;
                    if (property.SetMethod == null && !isList)
                        continue;
                    var stored = new StoredProperty(property, isWoven, backingField);
                    properties.Add(stored);
                    // With several [PrimaryKey] properties this keeps the last one met, while
                    // Realm rejects such a class when it builds the schema.
                    if (property.IsDefined(typeof(PrimaryKeyAttribute), true))
                        PrimaryKey = stored;
                }
            }
            Properties = properties;
            WovenValues = properties.Where(p => p.Woven && !p.IsList && p.CanSet).ToList();
            References = properties.Where(p => p.Kind == StoredKind.Reference || p.Kind == StoredKind.ReferenceList).ToList();
        }

        public Type Type { get; }

        /// <summary>The helper named by [Woven], or null.</summary>
        public IRealmObjectHelper Helper { get; }

        public StoredProperty PrimaryKey { get; }

        public IReadOnlyList<StoredProperty> Properties { get; }

        /// <summary>Woven single-value properties: copied into the stored values when the object
        /// becomes managed, so the managed accessors return what the fields held.</summary>
        public IReadOnlyList<StoredProperty> WovenValues { get; }

        /// <summary>Properties that link other RealmObjects.</summary>
        public IReadOnlyList<StoredProperty> References { get; }

        public static RealmTypeInfo Get(Type type)
        {
            return _cache.GetOrAdd(type, t =>
            {
                _seen[t.FullName] = t;
                return new RealmTypeInfo(t);
            });
        }

        /// <summary>A RealmObject class seen in this process, by full name.</summary>
        public static Type FindSeenType(string fullName)
        {
            return _seen.TryGetValue(fullName, out var type) ? type : null;
        }

        public void InitializeLists(RealmObject instance)
        {
            foreach (var pair in _getOnlyLists)
            {
                if (pair.Key.GetValue(instance) == null)
                    pair.Key.SetValue(instance, Activator.CreateInstance(pair.Value));
            }
        }

        /// <summary>The primary key the object holds; false when the class has none.</summary>
        public bool TryGetPrimaryKey(RealmObject instance, out object key)
        {
            key = null;
            if (PrimaryKey == null)
                return false;
            if (Helper != null && !instance.IsManaged)
                return Helper.TryGetPrimaryKeyValue(instance, out key);
            key = PrimaryKey.Get(instance);
            return true;
        }
    }
}
