// Replacement for SQLite4Unity3d (SQLiteConnection, SQLiteOpenFlags, CreateFlags): written from the program's calls; hands on to sqlite-net-pcl (namespace SQLite).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace SQLite4Unity3d
{
    [Flags]
    public enum SQLiteOpenFlags
    {
        ReadOnly = 1, ReadWrite = 2, Create = 4,
        NoMutex = 0x8000, FullMutex = 0x10000,
        SharedCache = 0x20000, PrivateCache = 0x40000,
        ProtectionComplete = 0x00100000, ProtectionCompleteUnlessOpen = 0x00200000,
        ProtectionCompleteUntilFirstUserAuthentication = 0x00300000, ProtectionNone = 0x00400000
    }

    [Flags]
    public enum CreateFlags
    {
        None = 0, ImplicitPK = 1, ImplicitIndex = 2, AllImplicit = 3, AutoIncPK = 4, FullTextSearch3 = 0x100, FullTextSearch4 = 0x200
    }

    /// <summary>A connection to a database file. Maps public fields as well as properties (this project's models
    /// carry [PrimaryKey] and [Ignore] on fields); errors come as SQLite4Unity3d.SQLiteException.</summary>
    public class SQLiteConnection : SQLite.SQLiteConnection
    {

        public SQLiteConnection(string databasePath, SQLiteOpenFlags openFlags, bool storeDateTimeAsTicks = false)
            : base(CheckOpen(databasePath, openFlags), (SQLite.SQLiteOpenFlags)openFlags, storeDateTimeAsTicks) { }

        // SQLite cannot open a missing file without Create: say so with this library's exception.
        static string CheckOpen(string path, SQLiteOpenFlags flags)
        {
            if ((flags & SQLiteOpenFlags.Create) == 0 && path != ":memory:" && !File.Exists(path))
                throw new SQLiteException(SQLite3.Result.CannotOpen, "Could not open database file: " + path + " (CannotOpen)");
            return path;
        }

        static T Run<T>(Func<T> f)
        {
            try { return f(); }
            catch (SQLite.SQLiteException e) { throw SQLiteException.From(e); }
        }

        static readonly ConcurrentDictionary<Type, SQLite.TableMapping> mappings = new ConcurrentDictionary<Type, SQLite.TableMapping>();
        static readonly FieldInfo baseMappings = typeof(SQLite.SQLiteConnection).GetField("_mappings", BindingFlags.NonPublic | BindingFlags.Static);

        /// <summary>The mapping of a type with its public fields; placed in sqlite-net's own cache so that its
        /// queries and commands use it too.</summary>
        public new SQLite.TableMapping GetMapping(Type type, SQLite.CreateFlags createFlags = SQLite.CreateFlags.None)
        {
            var map = mappings.GetOrAdd(type, t => MapFields(new SQLite.TableMapping(t, SQLite.CreateFlags.None)));
            base.GetMapping(type);
            var cache = (Dictionary<string, SQLite.TableMapping>)baseMappings.GetValue(null);
            lock (cache) cache[type.FullName] = map;
            return map;
        }

        static readonly FieldInfo columnMember = typeof(SQLite.TableMapping.Column).GetField("_member", BindingFlags.NonPublic | BindingFlags.Instance);

        static void SetPrivate(object o, string property, object value)
        {
            o.GetType().GetProperty(property, BindingFlags.Public | BindingFlags.Instance).SetValue(o, value);
        }

        // Adds the public fields to sqlite-net's mapping (which reads properties only), and takes this library's
        // [PrimaryKey] and [Table] into account.
        static SQLite.TableMapping MapFields(SQLite.TableMapping map)
        {
            var type = map.MappedType;
            var table = type.GetCustomAttribute<TableAttribute>(true);
            if (table != null && !string.IsNullOrEmpty(table.Name)) SetPrivate(map, "TableName", table.Name);
            var cols = map.Columns.Where(c => Storable(c.ColumnType)).ToList();
            foreach (var f in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (f.IsDefined(typeof(SQLite.IgnoreAttribute), true) || f.IsInitOnly || !Storable(f.FieldType) || cols.Any(c => c.Name == f.Name)) continue;
                var col = new SQLite.TableMapping.Column(f, map.CreateFlags);
                columnMember.SetValue(col, new FieldProperty(f));
                cols.Add(col);
            }
            var pk = map.PK;
            foreach (var c in cols)
            {
                var fp = c.PropertyInfo as FieldProperty;
                var member = fp != null ? (MemberInfo)fp.Field : c.PropertyInfo;
                if (member != null && member.IsDefined(typeof(PrimaryKeyAttribute), true))
                {
                    SetPrivate(c, "IsPK", true);
                    SetPrivate(c, "IsNullable", false);
                    pk = c;
                }
            }
            SetPrivate(map, "Columns", cols.ToArray());
            typeof(SQLite.TableMapping).GetField("_insertColumns", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(map, cols.Where(c => !c.IsAutoInc).ToArray());
            typeof(SQLite.TableMapping).GetField("_insertOrReplaceColumns", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(map, cols.ToArray());
            if (pk != null)
            {
                SetPrivate(map, "PK", pk);
                SetPrivate(map, "GetByPrimaryKeySql", string.Format("select * from \"{0}\" where \"{1}\" = ?", map.TableName, pk.Name));
            }
            return map;
        }

        // Members of other types (nested models) stay out of the table.
        static bool Storable(Type t)
        {
            t = Nullable.GetUnderlyingType(t) ?? t;
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime) || t == typeof(DateTimeOffset)
                || t == typeof(TimeSpan) || t == typeof(Guid) || t == typeof(byte[]) || t == typeof(Uri) || t == typeof(System.Text.StringBuilder);
        }

        public SQLite.CreateTableResult CreateTable<T>(CreateFlags createFlags = CreateFlags.None) { return CreateTable(typeof(T), createFlags); }

        /// <summary>
        /// createFlags is ignored: the table is always made with no flags, so ImplicitPK,
        /// ImplicitIndex, AutoIncPK and the full-text options have no effect here, unlike the
        /// library, which applies them when it builds the table.
        /// </summary>
        public SQLite.CreateTableResult CreateTable(Type ty, CreateFlags createFlags = CreateFlags.None)
        {
            GetMapping(ty);
            return Run(() => base.CreateTable(ty, SQLite.CreateFlags.None));
        }

        public new void RunInTransaction(Action action) { Run(() => { base.RunInTransaction(action); return 0; }); }
        public new SQLite.TableQuery<T> Table<T>() where T : new() { GetMapping(typeof(T)); return base.Table<T>(); }
        public new T Find<T>(object pk) where T : new() { GetMapping(typeof(T)); return Run(() => base.Find<T>(pk)); }
        public new int Execute(string query, params object[] args) { return Run(() => base.Execute(query, args)); }
        public new int InsertOrReplace(object obj) { Prepare(obj); return Run(() => base.InsertOrReplace(obj)); }
        public new int InsertAll(IEnumerable objects, bool runInTransaction = true)
        {
            foreach (var o in objects) Prepare(o);
            return Run(() => base.InsertAll(objects, runInTransaction));
        }
        public new int Update(object obj) { Prepare(obj); return Run(() => base.Update(obj)); }
        public new int Delete<T>(object primaryKey) { GetMapping(typeof(T)); return Run(() => base.Delete<T>(primaryKey)); }
        public new int DeleteAll<T>() { GetMapping(typeof(T)); return Run(() => base.DeleteAll<T>()); }

        void Prepare(object obj) { if (obj != null) GetMapping(obj.GetType()); }
    }
}
