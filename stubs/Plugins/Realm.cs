// Stand-in for the Realm mobile database (NuGet "Realm"), which is not served here: an object
// store with the members the app calls. Every instance opened with the same configuration shares
// one store for the life of the process; writes happen inside transactions that roll back their
// adds, removes and value changes when they are not committed. With the phone's app data folder
// set (MIBETEC_DATA), the store is the file default.realm there, read when the configuration is
// first opened and written at each committed transaction; unset, it stays in memory.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Realms
{
    public class RealmConfiguration
    {
        public ulong SchemaVersion { get; set; }

        public string DatabasePath { get; } = string.IsNullOrEmpty(Environment.GetEnvironmentVariable("MIBETEC_DATA")) ? null
            : Path.Combine(Environment.GetEnvironmentVariable("MIBETEC_DATA"), "default.realm");
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class PrimaryKeyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers;
    }

    public class RealmObject : INotifyPropertyChanged
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public bool IsManaged { get; internal set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected string GetStringValue(string propertyName) => (string)Get(propertyName);
        protected void SetStringValue(string propertyName, string value) => Set(propertyName, value);
        protected DateTimeOffset GetDateTimeOffsetValue(string propertyName) => (DateTimeOffset)Get(propertyName);
        protected void SetDateTimeOffsetValue(string propertyName, DateTimeOffset value) => Set(propertyName, value);
        protected bool GetBooleanValue(string propertyName) => (bool)Get(propertyName);
        protected void SetBooleanValue(string propertyName, bool value) => Set(propertyName, value);

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private object Get(string propertyName) => Values[propertyName];

        /// <summary>
        /// Setters store the value whether or not the object is managed or a write transaction is
        /// open. Realm instead throws when a managed object is changed outside a write transaction.
        /// </summary>
        private void Set(string propertyName, object value)
        {
            Values[propertyName] = value;
            RaisePropertyChanged(propertyName);
        }

        internal void Manage()
        {
            foreach (var prop in Persisted(GetType()))
                Values[prop.Name] = prop.GetValue(this);
            IsManaged = true;
        }

        internal static IEnumerable<PropertyInfo> Persisted(Type type) =>
            type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && p.DeclaringType != typeof(RealmObject));
    }

    public class Transaction : IDisposable
    {
        private readonly Realm.Store store;
        private readonly Dictionary<Type, List<RealmObject>> tables;
        private readonly Dictionary<RealmObject, object[]> values;
        private bool done;

        internal Transaction(Realm.Store store)
        {
            this.store = store;
            tables = store.Tables.ToDictionary(t => t.Key, t => t.Value.ToList());
            values = store.Tables.Values.SelectMany(t => t).ToDictionary(o => o, o => Realm.Store.Read(o));
        }

        public void Commit()
        {
            done = true;
            store.Save();
            store.Current = null;
        }

        public void Dispose()
        {
            if (done)
                return;
            done = true;
            foreach (var obj in store.Tables.Values.SelectMany(t => t).Where(o => !values.ContainsKey(o)))
                obj.IsManaged = false;
            store.Tables.Clear();
            foreach (var table in tables)
                store.Tables[table.Key] = table.Value;
            foreach (var saved in values)
            {
                saved.Key.IsManaged = true;
                var props = RealmObject.Persisted(saved.Key.GetType()).ToArray();
                for (int i = 0; i < props.Length; i++)
                    props[i].SetValue(saved.Key, saved.Value[i]);
            }
            store.Current = null;
        }
    }

    public class Realm
    {
        internal class Store
        {
            public readonly Dictionary<Type, List<RealmObject>> Tables = new Dictionary<Type, List<RealmObject>>();
            public Transaction Current;
            private readonly string path;

            public Store(string path)
            {
                this.path = path;
                if (path == null || !File.Exists(path))
                    return;
                var saved = JsonConvert.DeserializeObject<Dictionary<string, List<Dictionary<string, JToken>>>>(File.ReadAllText(path),
                    new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
                foreach (var table in saved)
                {
                    var type = Type.GetType(table.Key, true);
                    Tables[type] = table.Value.Select(row =>
                    {
                        var obj = (RealmObject)Activator.CreateInstance(type);
                        foreach (var prop in RealmObject.Persisted(type).Where(p => row.ContainsKey(p.Name)))
                            prop.SetValue(obj, row[prop.Name].ToObject(prop.PropertyType));
                        obj.Manage();
                        return obj;
                    }).ToList();
                }
            }

            public void Save()
            {
                // The file holds JSON keyed by each type's assembly-qualified name, not Realm's
                // own file format.
                if (path != null)
                    File.WriteAllText(path, JsonConvert.SerializeObject(Tables.ToDictionary(t => t.Key.AssemblyQualifiedName,
                        t => t.Value.Select(o => RealmObject.Persisted(t.Key).ToDictionary(p => p.Name, p => p.GetValue(o))))));
            }

            public List<RealmObject> Table(Type type)
            {
                if (!Tables.TryGetValue(type, out var table))
                    Tables[type] = table = new List<RealmObject>();
                return table;
            }

            public static object[] Read(RealmObject obj) =>
                RealmObject.Persisted(obj.GetType()).Select(p => p.GetValue(obj)).ToArray();
        }

        /// <summary>
        /// Stores are found by configuration object, since RealmConfiguration does not override
        /// Equals. Two configurations with the same DatabasePath therefore get separate stores,
        /// whereas Realm instances opened on the same file share its data.
        /// </summary>
        private static readonly Dictionary<RealmConfiguration, Store> stores = new Dictionary<RealmConfiguration, Store>();
        private readonly Store store;

        private Realm(Store store)
        {
            this.store = store;
        }

        public static Realm GetInstance(RealmConfiguration config)
        {
            lock (stores)
            {
                if (!stores.TryGetValue(config, out var store))
                    stores[config] = store = new Store(config.DatabasePath);
                return new Realm(store);
            }
        }

        public static Task<Realm> GetInstanceAsync(RealmConfiguration config) => Task.FromResult(GetInstance(config));

        /// <summary>
        /// Returns a copy of the table as it is now, so later adds and removes do not show in it.
        /// Realm's results, by contrast, are live and follow later changes.
        /// </summary>
        public IQueryable<T> All<T>() where T : RealmObject => store.Table(typeof(T)).Cast<T>().ToList().AsQueryable();

        public Transaction BeginWrite()
        {
            if (store.Current != null)
                throw new InvalidOperationException("The Realm is already in a write transaction.");
            return store.Current = new Transaction(store);
        }

        public void Write(Action action)
        {
            using (var trans = BeginWrite())
            {
                action();
                trans.Commit();
            }
        }

        public T Add<T>(T obj, bool update = false) where T : RealmObject
        {
            InWrite();
            var table = store.Table(obj.GetType());
            if (table.Contains(obj))
                return obj;
            var key = obj.GetType().GetProperties().FirstOrDefault(p => p.GetCustomAttribute<PrimaryKeyAttribute>() != null);
            var same = key == null ? null : table.FirstOrDefault(o => Equals(key.GetValue(o), key.GetValue(obj)));
            if (same != null && !update)
                throw new InvalidOperationException($"A {obj.GetType().Name} with primary key {key.GetValue(obj)} already exists.");
            obj.Manage();
            if (same != null)
            {
                table[table.IndexOf(same)] = obj;
                same.IsManaged = false;
            }
            else
                table.Add(obj);
            return obj;
        }

        public void Remove(RealmObject obj)
        {
            InWrite();
            if (!store.Table(obj.GetType()).Remove(obj))
                throw new InvalidOperationException("The object is not managed by this Realm.");
            obj.IsManaged = false;
        }

        public void RemoveAll<T>() where T : RealmObject
        {
            InWrite();
            foreach (var obj in store.Table(typeof(T)))
                obj.IsManaged = false;
            store.Table(typeof(T)).Clear();
        }

        private void InWrite()
        {
            if (store.Current == null)
                throw new InvalidOperationException("Cannot modify managed objects outside of a write transaction.");
        }
    }
}
