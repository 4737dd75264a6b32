// Replacement for FreeSql (not served): entity metadata from the FreeSql attributes, handed to linq2db as its mapping.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using FreeSql.DataAnnotations;
using ColumnAttribute = FreeSql.DataAnnotations.ColumnAttribute;
using TableAttribute = FreeSql.DataAnnotations.TableAttribute;
using FreeSql.Internal.Model;
using LinqToDB.Mapping;
using LinqToDB.Metadata;

namespace FreeSql
{
    internal class ColMeta
    {
        public PropertyInfo Prop;
        public string Name;
        public ColumnAttribute Attr;
        public ColumnInfo Info;
        public bool IsPrimary => Attr.IsPrimary;
        public bool IsIdentity => Attr.IsIdentity;
        public bool ServerTime => Attr.ServerTime != DateTimeKind.Unspecified;
    }

    internal class NavMeta
    {
        public PropertyInfo Prop;
        public NavigateAttribute Attr;
        public bool IsMany;
        public Type Target;
        private PropertyInfo _thisKey, _otherKey;

        public PropertyInfo ThisKey { get { Resolve(); return _thisKey; } }
        public PropertyInfo OtherKey { get { Resolve(); return _otherKey; } }

        private void Resolve()
        {
            if (_thisKey != null) return;
            var declaring = TableMeta.Get(Prop.DeclaringType);
            var target = TableMeta.Get(Target);
            PropertyInfo thisKey, otherKey;
            if (IsMany)
            {
                thisKey = Attr.TempPrimary != null ? declaring.Type.GetProperty(Attr.TempPrimary) : declaring.Primary.FirstOrDefault()?.Prop;
                otherKey = target.Type.GetProperty(Attr.Bind);
            }
            else if (declaring.Type.GetProperty(Attr.Bind) != null)
            {
                thisKey = declaring.Type.GetProperty(Attr.Bind);
                otherKey = Attr.TempPrimary != null ? target.Type.GetProperty(Attr.TempPrimary) : target.Primary.FirstOrDefault()?.Prop;
            }
            else
            {
                thisKey = Attr.TempPrimary != null ? declaring.Type.GetProperty(Attr.TempPrimary) : declaring.Primary.FirstOrDefault()?.Prop;
                otherKey = target.Type.GetProperty(Attr.Bind);
            }
            if (thisKey == null || otherKey == null)
                throw new Exception($"Navigation {declaring.Type.Name}.{Prop.Name}: bind \"{Attr.Bind}\" not found");
            _otherKey = otherKey;
            _thisKey = thisKey;
        }
    }

    internal class TableMeta
    {
        private static readonly ConcurrentDictionary<Type, TableMeta> Cache = new ConcurrentDictionary<Type, TableMeta>();

        public Type Type;
        public string Name;
        public List<ColMeta> Columns = new List<ColMeta>();
        public Dictionary<string, ColMeta> ByProp = new Dictionary<string, ColMeta>();
        public Dictionary<string, NavMeta> Navs = new Dictionary<string, NavMeta>();
        public List<ColMeta> Primary;
        public ColMeta Identity;

        public static TableMeta Get(Type type) => Cache.GetOrAdd(type, t => new TableMeta(t));

        private TableMeta(Type type)
        {
            Type = type;
            var table = type.GetCustomAttribute<TableAttribute>();
            Name = string.IsNullOrEmpty(table?.Name) ? type.Name : table.Name;
            foreach (var p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (p.GetIndexParameters().Length > 0 || ByProp.ContainsKey(p.Name) || Navs.ContainsKey(p.Name)) continue;
                var nav = p.GetCustomAttribute<NavigateAttribute>();
                if (nav != null)
                {
                    var elem = ElementType(p.PropertyType);
                    Navs[p.Name] = new NavMeta { Prop = p, Attr = nav, IsMany = elem != null, Target = elem ?? p.PropertyType };
                    continue;
                }
                var col = p.GetCustomAttribute<ColumnAttribute>() ?? new ColumnAttribute();
                if (col.IsIgnore || !p.CanRead || !p.CanWrite || !IsScalar(p.PropertyType)) continue;
                var m = new ColMeta
                {
                    Prop = p,
                    Name = string.IsNullOrEmpty(col.Name) ? p.Name : col.Name,
                    Attr = col,
                    Info = new ColumnInfo { CsName = p.Name, Attribute = col }
                };
                Columns.Add(m);
                ByProp[p.Name] = m;
            }
            Primary = Columns.Where(c => c.IsPrimary).ToList();
            Identity = Columns.FirstOrDefault(c => c.IsIdentity);
        }

        public static Type ElementType(Type t)
        {
            if (t == typeof(string) || !typeof(System.Collections.IEnumerable).IsAssignableFrom(t)) return null;
            if (t.IsArray) return t.GetElementType();
            var ie = t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IEnumerable<>) ? t
                : t.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            return ie?.GetGenericArguments()[0];
        }

        public static bool IsScalar(Type t)
        {
            t = Nullable.GetUnderlyingType(t) ?? t;
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime)
                || t == typeof(DateTimeOffset) || t == typeof(TimeSpan) || t == typeof(Guid) || t == typeof(byte[]);
        }
    }

    internal class FreeSqlMetadataReader : IMetadataReader
    {
        public MappingAttribute[] GetAttributes(Type type)
        {
            // Classes without [Table] get no mapping from this reader, so linq2db uses its own
            // defaults and their [Column] names, keys and ignores are lost; FreeSql honours
            // [Column] whether or not [Table] is present.
            if (!type.IsClass || type.GetCustomAttribute<TableAttribute>() == null) return Array.Empty<MappingAttribute>();
            var meta = TableMeta.Get(type);
            return new MappingAttribute[] { new LinqToDB.Mapping.TableAttribute(meta.Name) };
        }

        public MappingAttribute[] GetAttributes(Type type, MemberInfo memberInfo)
        {
            if (!type.IsClass || memberInfo is not PropertyInfo p || type.GetCustomAttribute<TableAttribute>() == null) return Array.Empty<MappingAttribute>();
            var meta = TableMeta.Get(type);
            if (meta.ByProp.TryGetValue(p.Name, out var col) && col.Prop.DeclaringType == p.DeclaringType)
            {
                var list = new List<MappingAttribute>
                {
                    new LinqToDB.Mapping.ColumnAttribute(col.Name)
                    {
                        SkipOnInsert = !col.Attr.CanInsert,
                        SkipOnUpdate = !col.Attr.CanUpdate || col.IsPrimary || col.IsIdentity,
                        CanBeNull = !p.PropertyType.IsValueType || Nullable.GetUnderlyingType(p.PropertyType) != null
                    }
                };
                if (col.IsPrimary) list.Add(new PrimaryKeyAttribute(meta.Primary.IndexOf(col)));
                if (col.IsIdentity) list.Add(new IdentityAttribute());
                return list.ToArray();
            }
            if (meta.Navs.TryGetValue(p.Name, out var nav))
            {
                try
                {
                    return new MappingAttribute[] { new AssociationAttribute { ThisKey = nav.ThisKey.Name, OtherKey = nav.OtherKey.Name, CanBeNull = true } };
                }
                catch
                {
                    return new MappingAttribute[] { new NotColumnAttribute() };
                }
            }
            return new MappingAttribute[] { new NotColumnAttribute() };
        }

        public MemberInfo[] GetDynamicColumns(Type type) => Array.Empty<MemberInfo>();

        public string GetObjectID() => "FreeSqlMetadataReader";
    }
}
