// Stand-in for the Realm package's Realm and RealmConfiguration: objects kept in memory and saved as JSON to one file per configuration.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Realms
{
    public class RealmConfiguration
    {
        public ulong SchemaVersion { get; set; }

        internal string DatabasePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create), "default.realm");
    }

    /// <summary>
    /// The file is JSON: {"SchemaVersion": n, "Objects": [every stored object with "$type", "$id"/"$ref" for shared ones]};
    /// an object holds its stored members by property name (or [MapTo] name). It is read on GetInstance and written after each Write.
    /// </summary>
    public class Realm
    {
        static readonly Dictionary<string, Realm> instances = new Dictionary<string, Realm>();
        static readonly JsonSerializerSettings json = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            PreserveReferencesHandling = PreserveReferencesHandling.Objects,
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            ContractResolver = new StoredMembers(),
        };

        readonly RealmConfiguration _config;
        readonly string _path;
        readonly object _gate = new object();
        readonly Dictionary<Type, IList> _tables = new Dictionary<Type, IList>();
        readonly HashSet<object> _managed = new HashSet<object>(Identity.Instance);

        Realm(RealmConfiguration config, string path)
        {
            _config = config;
            _path = path;
            // The file's stored SchemaVersion is read but never compared with
            // _config.SchemaVersion, so no version check or migration happens on opening. Realm
            // instead refuses or migrates a file whose schema version differs from the
            // configuration's.
            if (File.Exists(path))
                foreach (var obj in JsonConvert.DeserializeObject<StoreFile>(File.ReadAllText(path), json).Objects)
                    Attach(obj);
        }

        public static Realm GetInstance(RealmConfiguration config)
        {
            lock (instances)
            {
                var path = config.DatabasePath;
                if (!instances.TryGetValue(path, out var realm)) instances[path] = realm = new Realm(config, path);
                return realm;
            }
        }

        public IQueryable<T> All<T>() where T : RealmObject => ((List<T>)Table(typeof(T))).AsQueryable();

        public T Find<T>(string primaryKey) where T : RealmObject => (T)FindByKey(typeof(T), primaryKey);

        public T Find<T>(long? primaryKey) where T : RealmObject => (T)FindByKey(typeof(T), primaryKey);

        /// <summary>
        /// Adds obj with the objects it links to. An object whose primary key is stored already makes this throw, unless update
        /// is set: then obj's members are copied onto the stored object, which is returned. Objects without a key always add a row.
        /// </summary>
        public T Add<T>(T obj, bool update = false) where T : RealmObject => (T)Add(obj, update, new Dictionary<object, RealmObject>(Identity.Instance));

        public void Remove(RealmObject obj) => RemoveMany(new[] { obj });

        public void RemoveRange<T>(IQueryable<T> range) where T : RealmObject => RemoveMany(range.ToList());

        public void RemoveAll<T>() where T : RealmObject => RemoveMany(All<T>().ToList());

        public void RemoveAll()
        {
            _tables.Clear();
            _managed.Clear();
        }

        public void Write(Action action)
        {
            lock (_gate)
            {
                try
                {
                    action();
                }
                finally
                {
                    // Save runs in finally, so if action throws, whatever it changed before the
                    // throw stays in memory and is written to the file. Realm's Write instead
                    // rolls the transaction back and keeps none of it.
                    Save();
                }
            }
        }

        /// <summary>
        /// Nothing here checks that a Write is under way, so Add and the removals change the data
        /// whenever they are called, and the change reaches the file only at the next Write's save.
        /// Realm throws when these run outside a write transaction.
        /// </summary>
        RealmObject Add(RealmObject obj, bool update, Dictionary<object, RealmObject> added)
        {
            if (obj == null || _managed.Contains(obj)) return obj;
            if (added.TryGetValue(obj, out var done)) return done;
            var schema = Schema.Of(obj.GetType());
            var target = schema.Key == null ? null : FindByKey(obj.GetType(), schema.Key.GetValue(obj));
            // A duplicate key throws InvalidOperationException here, where Realm throws its own
            // RealmDuplicatePrimaryKeyValueException.
            if (target != null && !update)
                throw new InvalidOperationException($"A {obj.GetType().Name} with primary key '{schema.Key.GetValue(obj)}' already exists.");
            if (target == null) Attach(target = obj);
            added[obj] = target;
            foreach (var field in schema.Fields)
            {
                var value = field.GetValue(obj);
                if (Schema.IsList(field))
                {
                    var items = ((IEnumerable)value)?.Cast<object>().Select(i => i is RealmObject r ? Add(r, update, added) : i).ToList();
                    var list = (IList)field.GetValue(target);
                    list.Clear();
                    items?.ForEach(i => list.Add(i));
                }
                else
                    field.SetValue(target, value is RealmObject related ? Add(related, update, added) : value);
            }
            return target;
        }

        RealmObject FindByKey(Type type, object key)
        {
            var property = Schema.Of(type).Key ?? throw new InvalidOperationException($"{type.Name} has no primary key.");
            var text = Convert.ToString(key, CultureInfo.InvariantCulture);
            foreach (RealmObject obj in Table(type))
            {
                var value = property.GetValue(obj);
                if (value == null ? key == null : key != null && Convert.ToString(value, CultureInfo.InvariantCulture) == text) return obj;
            }
            return null;
        }

        /// <summary>Removes the objects and, as Realm does, drops the links and list entries that pointed at them.</summary>
        void RemoveMany(IEnumerable<RealmObject> objects)
        {
            var gone = new HashSet<object>(objects.Where(o => o != null && _managed.Remove(o)), Identity.Instance);
            if (gone.Count == 0) return;
            foreach (var table in _tables.Values)
                for (var i = table.Count - 1; i >= 0; i--)
                    if (gone.Contains(table[i])) table.RemoveAt(i);
            foreach (var obj in _managed)
                foreach (var field in Schema.Of(obj.GetType()).Fields)
                {
                    var value = field.GetValue(obj);
                    if (value is RealmObject && gone.Contains(value)) field.SetValue(obj, null);
                    else if (Schema.IsList(field) && value is IList list)
                        for (var i = list.Count - 1; i >= 0; i--)
                            if (list[i] != null && gone.Contains(list[i])) list.RemoveAt(i);
                }
        }

        void Attach(RealmObject obj)
        {
            Table(obj.GetType()).Add(obj);
            _managed.Add(obj);
        }

        IList Table(Type type)
        {
            if (!_tables.TryGetValue(type, out var table))
                _tables[type] = table = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(type));
            return table;
        }

        void Save()
        {
            var file = new StoreFile { SchemaVersion = _config.SchemaVersion, Objects = _tables.Values.SelectMany(t => t.Cast<RealmObject>()).ToList() };
            File.WriteAllText(_path, JsonConvert.SerializeObject(file, json));
        }

        class StoreFile
        {
            public ulong SchemaVersion { get; set; }
            public List<RealmObject> Objects { get; set; } = new List<RealmObject>();
        }

        /// <summary>Serializes a RealmObject by its stored members only, read and written through their backing fields.</summary>
        class StoredMembers : DefaultContractResolver
        {
            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                if (!typeof(RealmObject).IsAssignableFrom(type)) return base.CreateProperties(type, memberSerialization);
                var schema = Schema.Of(type);
                return schema.Fields.Select(f => new JsonProperty
                {
                    PropertyName = schema.Names[f],
                    UnderlyingName = f.Name,
                    PropertyType = f.FieldType,
                    DeclaringType = f.DeclaringType,
                    ValueProvider = new FieldValue(f),
                    Readable = true,
                    Writable = true,
                }).ToList();
            }
        }

        class FieldValue : IValueProvider
        {
            readonly FieldInfo _field;
            public FieldValue(FieldInfo field) => _field = field;
            public object GetValue(object target) => _field.GetValue(target);
            public void SetValue(object target, object value) => _field.SetValue(target, value);
        }

        class Identity : IEqualityComparer<object>
        {
            public static readonly Identity Instance = new Identity();
            public new bool Equals(object x, object y) => ReferenceEquals(x, y);
            public int GetHashCode(object obj) => RuntimeHelpers.GetHashCode(obj);
        }
    }
}
