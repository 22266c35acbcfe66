// Stand-in for SQLiteNetExtensions (not served here): writes and reads the [OneToMany] children
// over sqlite-net, through reflection on the attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using SQLite;

namespace SQLiteNetExtensions.Attributes
{
    /// <summary>
    /// Unlike SQLiteNetExtensions, whose ForeignKeyAttribute derives from sqlite-net's
    /// IndexedAttribute, this one derives from Attribute, so the foreign key column gets no index.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ForeignKeyAttribute : Attribute
    {
        public ForeignKeyAttribute(Type foreignType) { ForeignType = foreignType; }
        public Type ForeignType { get; }
    }

    /// <summary>An IgnoreAttribute, so that sqlite-net does not map the list as a column.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class OneToManyAttribute : IgnoreAttribute
    {
    }
}

namespace SQLiteNetExtensions.Extensions
{
    using SQLiteNetExtensions.Attributes;

    static class Relations
    {
        /// <summary>Each [OneToMany] List&lt;T&gt; property of the type, with T's foreign key to the type.</summary>
        internal static IEnumerable<(PropertyInfo list, Type child, PropertyInfo fk)> OneToMany(Type type)
        {
            // Only [OneToMany] lists are read and written here, while SQLiteNetExtensions also
            // handles other relation kinds such as ManyToOne, OneToOne and ManyToMany.
            foreach (var p in type.GetProperties().Where(p => p.IsDefined(typeof(OneToManyAttribute), true)))
            {
                var child = p.PropertyType.GetGenericArguments()[0];
                var fk = child.GetProperties().First(c =>
                    c.GetCustomAttribute<ForeignKeyAttribute>()?.ForeignType.IsAssignableFrom(type) == true);
                yield return (p, child, fk);
            }
        }

        internal static object Convert(object value, Type to)
        {
            to = Nullable.GetUnderlyingType(to) ?? to;
            return value == null || to.IsInstanceOfType(value) ? value : System.Convert.ChangeType(value, to);
        }

        internal static void Fill(SQLiteConnection conn, object parent)
        {
            var pk = conn.GetMapping(parent.GetType()).PK.GetValue(parent);
            foreach (var (list, child, fk) in OneToMany(parent.GetType()))
            {
                var map = conn.GetMapping(child);
                var column = map.FindColumnWithPropertyName(fk.Name).Name;
                var items = (IList)Activator.CreateInstance(list.PropertyType);
                foreach (var row in conn.Query(map, $"select * from \"{map.TableName}\" where \"{column}\" = ?", pk))
                    items.Add(row);
                list.SetValue(parent, items);
            }
        }
    }

    public static class WriteOperations
    {
        /// <summary>Saves the element, then its [OneToMany] children pointing at its primary key.</summary>
        public static void InsertOrReplaceWithChildren(this SQLiteConnection conn, object element)
        {
            Save(conn, element);
            var key = conn.GetMapping(element.GetType()).PK.GetValue(element);
            foreach (var (list, _, fk) in Relations.OneToMany(element.GetType()))
            {
                foreach (var item in (IEnumerable)list.GetValue(element) ?? Array.Empty<object>())
                {
                    fk.SetValue(item, Relations.Convert(key, fk.PropertyType));
                    Save(conn, item);
                }
            }
        }

        /// <summary>Insert when the AutoIncrement key is still 0 (so it gets an id), else InsertOrReplace.</summary>
        static void Save(SQLiteConnection conn, object item)
        {
            var pk = conn.GetMapping(item.GetType()).PK;
            if (pk != null && pk.IsAutoInc && System.Convert.ToInt64(pk.GetValue(item)) == 0)
                conn.Insert(item);
            else
                conn.InsertOrReplace(item);
        }
    }

    public static class ReadOperations
    {
        public static List<T> GetAllWithChildren<T>(this SQLiteConnection conn, Expression<Func<T, bool>> filter = null)
            where T : new()
        {
            var query = conn.Table<T>();
            var rows = (filter == null ? query : query.Where(filter)).ToList();
            foreach (var row in rows)
                Relations.Fill(conn, row);
            return rows;
        }
    }
}
