// Stand-in for the ServiceStack.Interfaces package (not served here): the two OrmLite
// mapping attributes that the shared entities carry. They only mark columns; nothing reads them.
using System;

namespace ServiceStack.DataAnnotations
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Class)]
    public class AliasAttribute : Attribute
    {
        public string Name { get; }
        public AliasAttribute(string name) { Name = name; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class CustomFieldAttribute : Attribute
    {
        public string Sql { get; }
        public CustomFieldAttribute(string sql) { Sql = sql; }
    }
}
