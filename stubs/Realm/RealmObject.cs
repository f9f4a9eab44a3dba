// Stand-in for the Realm package's RealmObject base class and its schema attributes.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Realms
{
    public class RealmObject
    {
        protected RealmObject()
        {
            // The weaver backs getter-only IList<T> properties with a managed list; here each gets a List<T>.
            foreach (var field in Schema.Of(GetType()).Fields)
                if (Schema.IsList(field) && field.GetValue(this) == null)
                    field.SetValue(this, Activator.CreateInstance(typeof(List<>).MakeGenericType(field.FieldType.GetGenericArguments())));
        }
    }

    /// <summary>The stored members of a RealmObject type: the backing fields of its auto-properties that are not [Ignored].</summary>
    internal sealed class Schema
    {
        static readonly Dictionary<Type, Schema> cache = new Dictionary<Type, Schema>();
        public readonly List<FieldInfo> Fields = new List<FieldInfo>();
        public readonly Dictionary<FieldInfo, string> Names = new Dictionary<FieldInfo, string>();
        public readonly PropertyInfo Key;

        Schema(Type type)
        {
            for (var t = type; t != typeof(RealmObject) && t != null; t = t.BaseType)
                foreach (var p in t.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    // When several properties carry [PrimaryKey], this stub keeps whichever one
                    // reflection reaches last, and a base class's property comes after the derived
                    // class's; Realm instead rejects a class with more than one primary key.
                    if (p.IsDefined(typeof(PrimaryKeyAttribute))) Key = p;
                    var f = t.GetField($"<{p.Name}>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance);
                    if (f == null || p.IsDefined(typeof(IgnoredAttribute)) || (p.SetMethod == null && !IsList(f))) continue;
                    Fields.Add(f);
                    Names[f] = p.GetCustomAttribute<MapToAttribute>()?.Mapping ?? p.Name;
                }
        }

        public static Schema Of(Type type)
        {
            lock (cache)
            {
                if (!cache.TryGetValue(type, out var schema)) cache[type] = schema = new Schema(type);
                return schema;
            }
        }

        public static bool IsList(FieldInfo f) => f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(IList<>);
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class PrimaryKeyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Property)]
    public class IgnoredAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Property)]
    public class WovenPropertyAttribute : Attribute { }

    /// <summary>The name a property is stored under in the realm file.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Class)]
    public class MapToAttribute : Attribute
    {
        public MapToAttribute(string mapping) => Mapping = mapping;
        public string Mapping { get; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers { get; set; }
    }
}
