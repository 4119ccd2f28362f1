// Replacement for SQLite4Unity3d (SQLiteException, SQLite3): written from the program's calls; carries sqlite-net-pcl's result codes.
using System;

namespace SQLite4Unity3d
{
    public class SQLiteException : Exception
    {
        public SQLite3.Result Result { get; private set; }

        public SQLiteException(SQLite3.Result r, string message) : base(message) { Result = r; }

        internal static SQLiteException From(SQLite.SQLiteException e) { return new SQLiteException((SQLite3.Result)(int)e.Result, e.Message); }
    }

    public static class SQLite3
    {
        /// <summary>SQLite's primary result codes.</summary>
        public enum Result
        {
            OK = 0, Error = 1, Internal = 2, Perm = 3, Abort = 4, Busy = 5, Locked = 6, NoMem = 7, ReadOnly = 8,
            Interrupt = 9, IOError = 10, Corrupt = 11, NotFound = 12, Full = 13, CannotOpen = 14, LockErr = 15,
            Empty = 16, SchemaChngd = 17, TooBig = 18, Constraint = 19, Mismatch = 20, Misuse = 21, NotImplementedLFS = 22,
            AccessDenied = 23, Format = 24, Range = 25, NonDBFile = 26, Notice = 27, Warning = 28, Row = 100, Done = 101
        }
    }
}
