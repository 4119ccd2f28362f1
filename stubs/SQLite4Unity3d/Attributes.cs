// Replacement for SQLite4Unity3d (PrimaryKey, Ignore, Table attributes): written from the program's calls; read by SQLiteConnection's mapping over sqlite-net-pcl.
using System;

namespace SQLite4Unity3d
{
    /// <summary>Marks the primary key column (on a field or a property).</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class PrimaryKeyAttribute : Attribute { }

    /// <summary>Keeps a field or property out of the table (sqlite-net honours the subclass).</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class IgnoreAttribute : SQLite.IgnoreAttribute { }

    /// <summary>Names the table of a class.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class TableAttribute : Attribute
    {
        public string Name { get; set; }
        public TableAttribute(string name) { Name = name; }
    }
}
