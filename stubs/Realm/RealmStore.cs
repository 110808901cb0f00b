// Part of the Realm stand-in: the object store behind every Realm handle for one file path.
// Objects are kept as the instances the app added (they become managed); a write transaction
// holds the store's write lock; the image taken at each commit is both what is saved to the file
// (JSON: per object its type, an id and its stored properties, links to other objects written as
// their ids) and what a rollback restores.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Realms.Schema;

namespace Realms
{
    internal sealed class RealmStore
    {
        private static readonly Dictionary<string, RealmStore> _stores = new Dictionary<string, RealmStore>(StringComparer.Ordinal);
        private static readonly object _nullKey = new object();

        private readonly string _path;
        private readonly object _data = new object();
        private readonly SemaphoreSlim _writeGate = new SemaphoreSlim(1, 1);
        private readonly JsonSerializer _serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            DateParseHandling = DateParseHandling.None,
            DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind
        });

        private readonly Dictionary<long, RealmObject> _members = new Dictionary<long, RealmObject>();
        private readonly Dictionary<Type, SortedDictionary<long, RealmObject>> _byType = new Dictionary<Type, SortedDictionary<long, RealmObject>>();
        private readonly Dictionary<Type, Dictionary<object, RealmObject>> _byKey = new Dictionary<Type, Dictionary<object, RealmObject>>();
        private readonly List<RealmObject> _registered = new List<RealmObject>();
        private readonly List<JObject> _unresolved = new List<JObject>();

        private int _writeThread = -1;
        private Realm _writeRealm;
        private long _nextId = 1;
        private ulong _schemaVersion;
        private SortedDictionary<long, ObjectImage> _committed = new SortedDictionary<long, ObjectImage>();
        private Dictionary<RealmObject, long> _loadingIds;
        private Realm _ownRealm;

        private RealmStore(string path)
        {
            _path = path;
        }

        private sealed class ObjectImage
        {
            public ObjectImage(RealmObject obj, object[] values)
            {
                Object = obj;
                Values = values;
            }

            public RealmObject Object { get; }
            public object[] Values { get; }
        }

        private sealed class ReferenceComparer : IEqualityComparer<RealmObject>
        {
            public static readonly ReferenceComparer Instance = new ReferenceComparer();

            public bool Equals(RealmObject x, RealmObject y) => ReferenceEquals(x, y);

            public int GetHashCode(RealmObject obj) => RuntimeHelpers.GetHashCode(obj);
        }

        /// <summary>The store of the configuration's file, loaded (and migrated) on first use.</summary>
        public static RealmStore Open(RealmConfigurationBase config)
        {
            lock (_stores)
            {
                if (!_stores.TryGetValue(config.DatabasePath, out var store))
                {
                    store = new RealmStore(config.DatabasePath);
                    store.Load(config);
                    _stores[config.DatabasePath] = store;
                }
                return store;
            }
        }

        public bool InWriteOnCurrentThread => Volatile.Read(ref _writeThread) == Environment.CurrentManagedThreadId;

        #region Transactions

        public void BeginWrite(Realm realm)
        {
            if (InWriteOnCurrentThread)
                throw new InvalidOperationException("The realm is already in a write transaction on this thread.");
            _writeGate.Wait();
            _writeRealm = realm;
            Volatile.Write(ref _writeThread, Environment.CurrentManagedThreadId);
        }

        /// <summary>Stores the objects newly linked from stored ones, saves the file and ends the
        /// transaction. On an exception the transaction stays open for the rollback.</summary>
        public void Commit()
        {
            var image = Capture();
            WriteFile(image);
            _committed = image;
            EndWrite();
        }

        public void Rollback()
        {
            try
            {
                Restore(_committed);
            }
            finally
            {
                EndWrite();
            }
        }

        private void EndWrite()
        {
            _writeRealm = null;
            Volatile.Write(ref _writeThread, -1);
            _writeGate.Release();
        }

        #endregion

        #region Objects

        public IEnumerable<T> All<T>()
            where T : RealmObject
        {
            RealmObject[] items;
            lock (_data)
                items = _byType.TryGetValue(typeof(T), out var objects) ? objects.Values.ToArray() : new RealmObject[0];
            foreach (var item in items)
                yield return (T)item;
        }

        public RealmObject Find(Type type, object key)
        {
            lock (_data)
                return _byKey.TryGetValue(type, out var keys) && keys.TryGetValue(NormalizeKey(key), out var obj) ? obj : null;
        }

        public void Add(RealmObject obj, bool update, Realm realm)
        {
            if (obj.Store == this)
            {
                if (obj.Removed)
                    throw new InvalidOperationException("The object has been removed from the realm and cannot be added again.");
                return;
            }
            // In the Realm .NET SDK, adding an object that another realm manages throws
            // RealmObjectManagedByAnotherRealmException; this stub throws a plain
            // InvalidOperationException instead.
            if (obj.Store != null)
                throw new InvalidOperationException("The object is managed by another realm.");

            var type = obj.GetType();
            var info = RealmTypeInfo.Get(type);
            var hasKey = info.TryGetPrimaryKey(obj, out var key);
            RealmObject existing = null;
            if (hasKey)
            {
                lock (_data)
                    KeysOf(type).TryGetValue(NormalizeKey(key), out existing);
            }
            // In the Realm .NET SDK, adding an object whose primary key is already stored, without
            // update, throws RealmDuplicatePrimaryKeyValueException; this stub throws a plain
            // InvalidOperationException instead.
            if (existing != null && !update)
                throw new InvalidOperationException($"An object of type {type.Name} with primary key '{key}' already exists.");

            // What the unmanaged accessors return now is what the managed ones will return.
            foreach (var property in info.WovenValues)
                obj.SetStoredValue(property.Name, property.Get(obj));
            if (hasKey && info.PrimaryKey.Woven)
                obj.SetStoredValue(info.PrimaryKey.Name, key);
            foreach (var property in info.Properties.Where(p => p.IsList))
                property.CopyList(obj);

            lock (_data)
            {
                long id;
                if (existing != null)
                {
                    id = existing.StoreId;
                    Unregister(existing);
                    existing.Removed = true;
                }
                else if (_loadingIds == null || !_loadingIds.TryGetValue(obj, out id))
                {
                    id = _nextId++;
                }
                obj.Store = this;
                obj.StoreId = id;
                obj.Removed = false;
                obj.OwnerRealm = realm;
                Register(obj, hasKey, key);
            }

            info.Helper?.CopyToRealm(obj, update, existing == null);
            if (existing != null)
                Relink(new[] { existing }, obj);

            foreach (var property in info.References)
            {
                foreach (var linked in Linked(property, obj))
                {
                    if (linked != null && linked.Store == null)
                        Add(linked, update, realm);
                }
            }
        }

        public void Remove(RealmObject obj)
        {
            if (obj.Store != this)
                throw new InvalidOperationException("The object is not managed by this realm.");
            if (!obj.Removed)
                RemoveObjects(new[] { obj });
        }

        public void RemoveAll(Type type)
        {
            RealmObject[] objects;
            lock (_data)
                objects = _byType.TryGetValue(type, out var byId) ? byId.Values.ToArray() : new RealmObject[0];
            RemoveObjects(objects);
        }

        /// <summary>Moves the index entry of a managed object whose primary key changes.</summary>
        public void ChangeKey(RealmObject obj, object newKey)
        {
            var type = obj.GetType();
            // In the Realm .NET SDK, setting a new primary key on a managed object throws, so a
            // managed object keeps its key. This stub instead lets the key change and moves the
            // object's entry in the key index, rejecting only a key already held by another stored
            // object of the same type.
            lock (_data)
            {
                if (!IsMember(obj))
                    return;
                var keys = KeysOf(type);
                if (keys.TryGetValue(NormalizeKey(newKey), out var other) && !ReferenceEquals(other, obj))
                    throw new InvalidOperationException($"An object of type {type.Name} with primary key '{newKey}' already exists.");
                var oldKey = NormalizeKey(RealmTypeInfo.Get(type).PrimaryKey.Get(obj));
                if (keys.TryGetValue(oldKey, out var current) && ReferenceEquals(current, obj))
                    keys.Remove(oldKey);
                keys[NormalizeKey(newKey)] = obj;
            }
        }

        private void RemoveObjects(IList<RealmObject> objects)
        {
            if (objects.Count == 0)
                return;
            lock (_data)
            {
                foreach (var obj in objects)
                {
                    Unregister(obj);
                    obj.Removed = true;
                }
            }
            Relink(objects, null);
        }

        /// <summary>Points every link to one of the old objects at replacement; with no
        /// replacement the link is cleared (or the list entry removed).</summary>
        private void Relink(IList<RealmObject> old, RealmObject replacement)
        {
            var set = new HashSet<RealmObject>(old, ReferenceComparer.Instance);
            var types = old.Select(o => o.GetType()).Distinct().ToList();
            RealmObject[] members;
            lock (_data)
                members = _members.Values.ToArray();
            foreach (var member in members)
            {
                foreach (var property in RealmTypeInfo.Get(member.GetType()).References)
                {
                    var target = property.Kind == StoredKind.Reference ? property.Property.PropertyType : property.ElementType;
                    if (!types.Any(t => target.IsAssignableFrom(t)))
                        continue;
                    if (property.Kind == StoredKind.Reference)
                    {
                        if (property.Get(member) is RealmObject linked && set.Contains(linked) && property.CanSet)
                            property.Set(member, replacement);
                        continue;
                    }
                    var list = property.GetList(member, false);
                    if (list == null)
                        continue;
                    for (var i = list.Count - 1; i >= 0; i--)
                    {
                        if (list[i] is RealmObject item && set.Contains(item))
                        {
                            if (replacement == null)
                                list.RemoveAt(i);
                            else
                                list[i] = replacement;
                        }
                    }
                }
            }
        }

        private static IEnumerable<RealmObject> Linked(StoredProperty property, RealmObject obj)
        {
            if (property.Kind == StoredKind.Reference)
                return new[] { property.Get(obj) as RealmObject };
            var list = property.GetList(obj, false);
            return list == null ? Enumerable.Empty<RealmObject>() : list.Cast<RealmObject>().ToArray();
        }

        private void Register(RealmObject obj, bool hasKey, object key)
        {
            _members[obj.StoreId] = obj;
            var type = obj.GetType();
            if (!_byType.TryGetValue(type, out var byId))
                _byType[type] = byId = new SortedDictionary<long, RealmObject>();
            byId[obj.StoreId] = obj;
            if (hasKey)
                KeysOf(type)[NormalizeKey(key)] = obj;
            _registered.Add(obj);
        }

        private void Unregister(RealmObject obj)
        {
            if (!IsMember(obj))
                return;
            var type = obj.GetType();
            _members.Remove(obj.StoreId);
            _byType[type].Remove(obj.StoreId);
            if (_byKey.TryGetValue(type, out var keys))
            {
                foreach (var entry in keys.Where(e => ReferenceEquals(e.Value, obj)).ToList())
                    keys.Remove(entry.Key);
            }
        }

        private bool IsMember(RealmObject obj)
        {
            return obj.Store == this && _members.TryGetValue(obj.StoreId, out var member) && ReferenceEquals(member, obj);
        }

        private Dictionary<object, RealmObject> KeysOf(Type type)
        {
            if (!_byKey.TryGetValue(type, out var keys))
                _byKey[type] = keys = new Dictionary<object, RealmObject>();
            return keys;
        }

        private static object NormalizeKey(object key)
        {
            switch (key)
            {
                case null:
                    return _nullKey;
                case int i:
                    return (long)i;
                case short s:
                    return (long)s;
                case byte b:
                    return (long)b;
                default:
                    return key;
            }
        }

        #endregion

        #region Image (commit and rollback)

        /// <summary>Reads every stored object's stored properties. A RealmObject linked from a
        /// stored object but not yet managed is stored first (as the real store did when it was
        /// linked).</summary>
        private SortedDictionary<long, ObjectImage> Capture()
        {
            var image = new SortedDictionary<long, ObjectImage>();
            List<RealmObject> queue;
            lock (_data)
            {
                queue = _members.OrderBy(m => m.Key).Select(m => m.Value).ToList();
                _registered.Clear();
            }
            var realm = _writeRealm ?? _ownRealm;
            for (var i = 0; i < queue.Count; i++)
            {
                var obj = queue[i];
                lock (_data)
                {
                    if (!IsMember(obj))
                        continue;
                }
                var properties = RealmTypeInfo.Get(obj.GetType()).Properties;
                var values = new object[properties.Count];
                for (var j = 0; j < properties.Count; j++)
                {
                    var property = properties[j];
                    var value = property.Get(obj);
                    if (property.IsList && value != null)
                        value = ((IList)value).Cast<object>().ToArray();
                    if (property.Kind == StoredKind.Reference || property.Kind == StoredKind.ReferenceList)
                    {
                        var linked = property.Kind == StoredKind.Reference ? new[] { value } : (object[])value ?? new object[0];
                        foreach (var item in linked.OfType<RealmObject>())
                        {
                            if (item.Store == null)
                                Add(item, false, obj.OwnerRealm ?? realm);
                        }
                    }
                    values[j] = value;
                }
                image[obj.StoreId] = new ObjectImage(obj, values);
                lock (_data)
                {
                    queue.AddRange(_registered);
                    _registered.Clear();
                }
            }
            return image;
        }

        /// <summary>Makes the store hold exactly the objects of the image, with the values they had.</summary>
        private void Restore(SortedDictionary<long, ObjectImage> image)
        {
            lock (_data)
            {
                foreach (var obj in _members.Values.ToList())
                {
                    if (!image.TryGetValue(obj.StoreId, out var kept) || !ReferenceEquals(kept.Object, obj))
                    {
                        obj.Store = null;
                        obj.StoreId = 0;
                        obj.OwnerRealm = null;
                        obj.ClearStoredValues();
                    }
                }
                _members.Clear();
                _byType.Clear();
                _byKey.Clear();
                foreach (var entry in image)
                {
                    var obj = entry.Value.Object;
                    obj.Store = this;
                    obj.StoreId = entry.Key;
                    obj.Removed = false;
                    if (obj.OwnerRealm == null)
                        obj.OwnerRealm = _ownRealm;
                }
            }
            foreach (var entry in image.Values)
            {
                var properties = RealmTypeInfo.Get(entry.Object.GetType()).Properties;
                for (var j = 0; j < properties.Count; j++)
                {
                    var property = properties[j];
                    var value = entry.Values[j];
                    if (!property.IsList)
                    {
                        if (property.CanSet)
                            property.Set(entry.Object, value);
                        continue;
                    }
                    var list = property.GetList(entry.Object, value != null);
                    if (list == null)
                        continue;
                    list.Clear();
                    if (value != null)
                    {
                        foreach (var item in (object[])value)
                            list.Add(item);
                    }
                }
            }
            lock (_data)
            {
                foreach (var entry in image.Values)
                {
                    var info = RealmTypeInfo.Get(entry.Object.GetType());
                    Register(entry.Object, info.TryGetPrimaryKey(entry.Object, out var key), key);
                }
                _registered.Clear();
            }
        }

        #endregion

        #region File

        private void Load(RealmConfigurationBase config)
        {
            _ownRealm = new Realm(this);
            var configuration = config as RealmConfiguration;
            BeginWrite(_ownRealm);
            try
            {
                var existed = File.Exists(_path);
                _schemaVersion = config.SchemaVersion;
                if (existed)
                {
                    JObject root;
                    using (var reader = new JsonTextReader(new StreamReader(_path, Encoding.UTF8)) { DateParseHandling = DateParseHandling.None })
                        root = JObject.Load(reader);
                    _schemaVersion = (ulong?)root["schemaVersion"] ?? 0;
                    _nextId = Math.Max(1, (long?)root["nextId"] ?? 1);
                    var migrationNeeded = _schemaVersion < config.SchemaVersion;
                    if (!(migrationNeeded && configuration != null && configuration.ShouldDeleteIfMigrationNeeded))
                        LoadObjects((JArray)root["objects"] ?? new JArray());
                }
                _committed = Capture();
                if (!existed || _schemaVersion < config.SchemaVersion)
                {
                    var oldVersion = _schemaVersion;
                    _schemaVersion = config.SchemaVersion;
                    if (existed && configuration?.MigrationCallback != null && !configuration.ShouldDeleteIfMigrationNeeded)
                        configuration.MigrationCallback(new Migration(_ownRealm), oldVersion);
                    Commit();
                    return;
                }
            }
            catch
            {
                Restore(_committed);
                EndWrite();
                throw;
            }
            EndWrite();
        }

        private void LoadObjects(JArray records)
        {
            var loaded = new List<KeyValuePair<JObject, RealmObject>>();
            var byId = new Dictionary<long, RealmObject>();
            foreach (var record in records.OfType<JObject>())
            {
                var id = (long)record["$id"];
                _nextId = Math.Max(_nextId, id + 1);
                var type = ResolveType((string)record["$type"], (string)record["$assembly"]);
                if (type == null || !typeof(RealmObject).IsAssignableFrom(type) || type.IsAbstract)
                {
                    // Kept as read and written back, so objects of a class this process does not
                    // know are not lost.
                    _unresolved.Add(record);
                    continue;
                }
                var obj = (RealmObject)Activator.CreateInstance(type, true);
                byId[id] = obj;
                loaded.Add(new KeyValuePair<JObject, RealmObject>(record, obj));
            }

            foreach (var pair in loaded)
            {
                var record = pair.Key;
                var obj = pair.Value;
                foreach (var property in RealmTypeInfo.Get(obj.GetType()).Properties)
                {
                    if (!record.TryGetValue(property.Name, out var token))
                        continue;
                    switch (property.Kind)
                    {
                        case StoredKind.Value:
                            if (property.CanSet && TryConvert(token, property.Property.PropertyType, out var value))
                                property.Set(obj, value);
                            break;
                        case StoredKind.Reference:
                            if (property.CanSet)
                                property.Set(obj, token.Type == JTokenType.Integer && byId.TryGetValue((long)token, out var linked) ? linked : null);
                            break;
                        default:
                            var list = property.GetList(obj, token.Type == JTokenType.Array);
                            if (list == null)
                                break;
                            list.Clear();
                            foreach (var item in token as JArray ?? new JArray())
                            {
                                if (property.Kind == StoredKind.ReferenceList)
                                {
                                    if (item.Type == JTokenType.Integer && byId.TryGetValue((long)item, out var element))
                                        list.Add(element);
                                }
                                else if (TryConvert(item, property.ElementType, out var element))
                                {
                                    list.Add(element);
                                }
                            }
                            break;
                    }
                }
            }

            // Managed in file order under their file ids.
            _loadingIds = new Dictionary<RealmObject, long>(ReferenceComparer.Instance);
            foreach (var entry in byId)
                _loadingIds[entry.Value] = entry.Key;
            try
            {
                foreach (var pair in loaded)
                    Add(pair.Value, false, _ownRealm);
            }
            finally
            {
                _loadingIds = null;
            }
        }

        private bool TryConvert(JToken token, Type type, out object value)
        {
            value = null;
            if (token.Type == JTokenType.Null)
                return !type.IsValueType || Nullable.GetUnderlyingType(type) != null;
            var plain = Nullable.GetUnderlyingType(type) ?? type;
            if (token.Type == JTokenType.String && plain == typeof(DateTimeOffset))
                value = DateTimeOffset.Parse((string)token, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            else if (token.Type == JTokenType.String && plain == typeof(DateTime))
                value = DateTime.Parse((string)token, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            else
                value = token.ToObject(type, _serializer);
            return true;
        }

        private static Type ResolveType(string fullName, string assemblyName)
        {
            if (string.IsNullOrEmpty(fullName))
                return null;
            var type = RealmSchema.FindDefaultType(fullName) ?? RealmTypeInfo.FindSeenType(fullName);
            if (type == null && !string.IsNullOrEmpty(assemblyName))
                type = Type.GetType(fullName + ", " + assemblyName, false);
            if (type == null)
            {
                type = AppDomain.CurrentDomain.GetAssemblies()
                                .Select(a => a.GetType(fullName, false))
                                .FirstOrDefault(t => t != null);
            }
            return type;
        }

        private void WriteFile(SortedDictionary<long, ObjectImage> image)
        {
            var directory = Path.GetDirectoryName(_path);
            if (!string.IsNullOrEmpty(directory))
                Directory.CreateDirectory(directory);
            var temporary = _path + ".saving";
            using (var stream = new StreamWriter(temporary, false, new UTF8Encoding(false), 1 << 16))
            using (var writer = new JsonTextWriter(stream))
            {
                writer.WriteStartObject();
                writer.WritePropertyName("schemaVersion");
                writer.WriteValue(_schemaVersion);
                writer.WritePropertyName("nextId");
                writer.WriteValue(_nextId);
                writer.WritePropertyName("objects");
                writer.WriteStartArray();
                foreach (var entry in image)
                {
                    var obj = entry.Value.Object;
                    var type = obj.GetType();
                    var properties = RealmTypeInfo.Get(type).Properties;
                    writer.WriteStartObject();
                    writer.WritePropertyName("$id");
                    writer.WriteValue(entry.Key);
                    writer.WritePropertyName("$type");
                    writer.WriteValue(type.FullName);
                    writer.WritePropertyName("$assembly");
                    writer.WriteValue(type.Assembly.GetName().Name);
                    for (var j = 0; j < properties.Count; j++)
                    {
                        var property = properties[j];
                        var value = entry.Value.Values[j];
                        writer.WritePropertyName(property.Name);
                        switch (property.Kind)
                        {
                            case StoredKind.Value:
                                WriteValue(writer, value);
                                break;
                            case StoredKind.Reference:
                                if (IdInImage(image, value, out var id))
                                    writer.WriteValue(id);
                                else
                                    writer.WriteNull();
                                break;
                            default:
                                if (value == null)
                                {
                                    writer.WriteNull();
                                    break;
                                }
                                writer.WriteStartArray();
                                foreach (var item in (object[])value)
                                {
                                    if (property.Kind == StoredKind.ValueList)
                                        WriteValue(writer, item);
                                    else if (IdInImage(image, item, out var itemId))
                                        writer.WriteValue(itemId);
                                }
                                writer.WriteEndArray();
                                break;
                        }
                    }
                    writer.WriteEndObject();
                }
                foreach (var record in _unresolved)
                    record.WriteTo(writer);
                writer.WriteEndArray();
                writer.WriteEndObject();
            }
            if (File.Exists(_path))
                File.Replace(temporary, _path, null);
            else
                File.Move(temporary, _path);
        }

        private void WriteValue(JsonWriter writer, object value)
        {
            if (value == null || value is string || value is DateTimeOffset || value is DateTime || value is decimal
                || (value.GetType().IsPrimitive && !(value is IntPtr) && !(value is UIntPtr)))
                writer.WriteValue(value);
            else
                _serializer.Serialize(writer, value);
        }

        private bool IdInImage(SortedDictionary<long, ObjectImage> image, object value, out long id)
        {
            id = 0;
            if (!(value is RealmObject obj) || obj.Store != this || !image.TryGetValue(obj.StoreId, out var entry) || !ReferenceEquals(entry.Object, obj))
                return false;
            id = obj.StoreId;
            return true;
        }

        #endregion
    }
}
