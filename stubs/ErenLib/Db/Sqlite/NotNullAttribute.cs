// Stand-in for the maker's ErenLib (not to be had): marks a column that SQLiteHelper refuses to store as null.
using System;

namespace ErenLib.Db.Sqlite
{
    [AttributeUsage(AttributeTargets.Property)]
    public class NotNullAttribute : Attribute
    {
    }
}
