// Stand-in for the maker's ErenLib (not to be had): an object store over one SQLite file
// (Microsoft.Data.Sqlite). One table per entity type, named after the type; rows are keyed by
// EntityId; the columns are the type's public read/write properties. Strings, numbers, bools,
// enums and dates are stored as they are, other values as JSON. [NotNull] makes a NOT NULL column.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;

namespace ErenLib.Db.Sqlite
{
    public class SQLiteHelper
    {
        private const string KeyColumn = "EntityId";
        private readonly SqliteConnection _conn;
        private readonly object _lock = new object();

        public SQLiteHelper(string file, List<Type> types)
        {
            _conn = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = file }.ToString());
            _conn.Open();
            foreach (var t in types)
            {
                CreateOrExtendTable(t);
            }
        }

        public void SaveOneRecord(object rec)
        {
            SaveRecordsInTransaction(new List<object> { rec });
        }

        public void SaveRecordsInTransaction(List<object> recs)
        {
            lock (_lock)
            {
                using (var tr = _conn.BeginTransaction())
                {
                    foreach (var rec in recs)
                    {
                        var props = Columns(rec.GetType());
                        using (var cmd = _conn.CreateCommand())
                        {
                            cmd.Transaction = tr;
                            cmd.CommandText = $"INSERT OR REPLACE INTO [{rec.GetType().Name}] ({string.Join(",", props.Select(p => "[" + p.Name + "]"))}) "
                                + $"VALUES ({string.Join(",", props.Select((p, i) => "@p" + i))})";
                            for (int i = 0; i < props.Count; i++)
                            {
                                cmd.Parameters.AddWithValue("@p" + i, ToDb(props[i].GetValue(rec)));
                            }
                            cmd.ExecuteNonQuery();
                        }
                    }
                    tr.Commit();
                }
            }
        }

        public object ReadTable(Type t)
        {
            var list = new List<object>();
            var props = Columns(t).ToDictionary(p => p.Name);
            lock (_lock)
            {
                using (var cmd = _conn.CreateCommand())
                {
                    cmd.CommandText = $"SELECT * FROM [{t.Name}]";
                    using (var rd = cmd.ExecuteReader())
                    {
                        while (rd.Read())
                        {
                            var obj = Activator.CreateInstance(t);
                            for (int i = 0; i < rd.FieldCount; i++)
                            {
                                if (!rd.IsDBNull(i) && props.TryGetValue(rd.GetName(i), out var p))
                                {
                                    p.SetValue(obj, FromDb(rd.GetValue(i), p.PropertyType));
                                }
                            }
                            list.Add(obj);
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>Deletes the rows of the given records by EntityId; returns how many went.</summary>
        public int DeleteInTransaction(List<object> recs)
        {
            int n = 0;
            if (recs == null || recs.Count == 0) return n;
            lock (_lock)
            {
                using (var tr = _conn.BeginTransaction())
                {
                    foreach (var rec in recs)
                    {
                        using (var cmd = _conn.CreateCommand())
                        {
                            cmd.Transaction = tr;
                            cmd.CommandText = $"DELETE FROM [{rec.GetType().Name}] WHERE [{KeyColumn}] = @id";
                            cmd.Parameters.AddWithValue("@id", rec.GetType().GetProperty(KeyColumn).GetValue(rec));
                            n += cmd.ExecuteNonQuery();
                        }
                    }
                    tr.Commit();
                }
            }
            return n;
        }

        private void CreateOrExtendTable(Type t)
        {
            var props = Columns(t);
            var defs = props.Select(p => $"[{p.Name}] {SqlType(p.PropertyType)}"
                + (p.Name == KeyColumn ? " PRIMARY KEY" : p.IsDefined(typeof(NotNullAttribute), true) ? " NOT NULL" : "")).ToList();
            Execute($"CREATE TABLE IF NOT EXISTS [{t.Name}] ({string.Join(", ", defs)})");

            var existing = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            using (var cmd = _conn.CreateCommand())
            {
                cmd.CommandText = $"PRAGMA table_info([{t.Name}])";
                using (var rd = cmd.ExecuteReader())
                {
                    while (rd.Read()) existing.Add(rd.GetString(1));
                }
            }
            // Columns of properties added since the table was made (added without NOT NULL, which would
            // need a default for the old rows).
            foreach (var p in props.Where(p => !existing.Contains(p.Name)))
            {
                Execute($"ALTER TABLE [{t.Name}] ADD COLUMN [{p.Name}] {SqlType(p.PropertyType)}");
            }
        }

        private void Execute(string sql)
        {
            using (var cmd = _conn.CreateCommand())
            {
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
            }
        }

        private static List<PropertyInfo> Columns(Type t)
        {
            return t.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetSetMethod() != null && p.GetGetMethod() != null && p.GetIndexParameters().Length == 0)
                .OrderBy(p => p.Name == KeyColumn ? 0 : 1).ToList();
        }

        private static bool IsPlain(Type t)
        {
            t = Nullable.GetUnderlyingType(t) ?? t;
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime);
        }

        private static string SqlType(Type t)
        {
            t = Nullable.GetUnderlyingType(t) ?? t;
            if (t == typeof(float) || t == typeof(double) || t == typeof(decimal)) return "REAL";
            if (t.IsPrimitive || t.IsEnum || t == typeof(DateTime)) return "INTEGER";
            return "TEXT";
        }

        private static object ToDb(object v)
        {
            if (v == null) return DBNull.Value;
            var t = v.GetType();
            if (t.IsEnum) return Convert.ToInt64(v);
            if (t == typeof(DateTime)) return ((DateTime)v).Ticks;
            return IsPlain(t) ? v : JsonConvert.SerializeObject(v);
        }

        private static object FromDb(object v, Type t)
        {
            var u = Nullable.GetUnderlyingType(t) ?? t;
            if (u.IsEnum) return Enum.ToObject(u, Convert.ToInt64(v));
            if (u == typeof(DateTime)) return new DateTime(Convert.ToInt64(v));
            return IsPlain(u) ? Convert.ChangeType(v, u) : JsonConvert.DeserializeObject((string)v, t);
        }
    }
}
