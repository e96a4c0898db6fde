// Stand-in for the Nolics ORMapper library (which can't be had here): the attributes that map the
// entity and query classes of Telerik.DataAccess to tables, columns, links and conditions, with the
// conversions between property values and stored values.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using Nolics.ORMapper.Base.Generator;

namespace Nolics.ORMapper.Base
{
    /// <summary>Receives the findings of an attribute's verification.</summary>
    public interface IVerifyReport
    {
    }

    /// <summary>Maps a class to a table.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class NObjectAttribute : Attribute
    {
        public string TableName { get; set; }
        public string ClassName { get; set; }
    }

    /// <summary>Marks a class as a designer data source; a plain declaration here.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DataSourceAttribute : Attribute
    {
    }

    /// <summary>How the designer shows a property; a plain declaration here.</summary>
    public enum NControlPropertyTypes
    {
        Choice,
        Control,
        PrimaryKey
    }

    /// <summary>Designer hint for a property; a plain declaration here.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class NControlPropertyAttribute : Attribute
    {
        public NControlPropertyAttribute(NControlPropertyTypes type)
        {
        }

        public int Ordinal { get; set; }
    }

    /// <summary>Puts a column into the named index; Order places it within the index.</summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class IndexAttribute : Attribute
    {
        public IndexAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
        public bool Unique { get; set; }
        public int Order { get; set; }
    }

    /// <summary>What a link's rows do to the deletion of the object they link to.</summary>
    public enum ConstraintModes
    {
        /// <summary>Nothing is checked.</summary>
        None,
        /// <summary>The linked object can't be deleted while rows link to it.</summary>
        Restricted,
        /// <summary>The linked object deletes the rows itself.</summary>
        OwnDelete
    }

    /// <summary>
    /// A property stored in a column. The stand-in binds each instance to its property once, so the
    /// same instance stands for the property wherever the metadata is read.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public abstract class FieldValueAttribute : Attribute
    {
        private static readonly Dictionary<Type, List<FieldValueAttribute>> bound = new Dictionary<Type, List<FieldValueAttribute>>();
        private PropertyInfo property;

        /// <summary>The column name, when it differs from the property name.</summary>
        public string FieldName { get; set; }

        /// <summary>The name of the property the attribute is bound to.</summary>
        public string Name
        {
            get { return property == null ? FieldName : property.Name; }
        }

        /// <summary>The type of the property the attribute is bound to.</summary>
        public Type PropertyType
        {
            get { return property.PropertyType; }
        }

        internal string Column
        {
            get { return FieldName ?? property.Name; }
        }

        /// <summary>Converts a value given to a query condition into its stored form.</summary>
        public virtual object GetQueryValue(object value)
        {
            return value;
        }

        public virtual PropertyGenerator PropertyGenerator()
        {
            return new PropertyGen(this, PropertyType);
        }

        public virtual void VerifyAttribute(PropertyInfo boundToProperty, IVerifyReport report)
        {
        }

        public virtual TypeConverter Converter
        {
            get { return TypeDescriptor.GetConverter(PropertyType); }
        }

        /// <summary>The attribute of the named property of a class, or null.</summary>
        public static FieldValueAttribute GetValueType(Type type, string propertyName)
        {
            return FieldsOf(type).Find(delegate(FieldValueAttribute f) { return f.property.Name == propertyName; });
        }

        internal static List<FieldValueAttribute> FieldsOf(Type type)
        {
            lock (bound)
            {
                List<FieldValueAttribute> fields;
                if (!bound.TryGetValue(type, out fields))
                {
                    fields = new List<FieldValueAttribute>();
                    foreach (PropertyInfo p in type.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
                    {
                        FieldValueAttribute a = (FieldValueAttribute)GetCustomAttribute(p, typeof(FieldValueAttribute));
                        if (a != null)
                        {
                            a.property = p;
                            fields.Add(a);
                        }
                    }
                    bound[type] = fields;
                }
                return fields;
            }
        }
    }

    public class StringValueAttribute : FieldValueAttribute
    {
        public int Length { get; set; }
        public bool Mandatory { get; set; }
    }

    public class BinaryValueAttribute : FieldValueAttribute
    {
    }

    /// <summary>The empty Guid is stored as null.</summary>
    public class GuidValueAttribute : FieldValueAttribute
    {
        public static object ValueToDS(Guid value)
        {
            return value == Guid.Empty ? null : (object)value;
        }

        public static Guid ValueFromDS(object value)
        {
            return value == null ? Guid.Empty : (Guid)value;
        }
    }

    public class IntegerValueAttribute : FieldValueAttribute
    {
        public static object ValueToDS(int value)
        {
            return value;
        }

        public static int ValueFromDS(object value)
        {
            return value == null ? 0 : Convert.ToInt32(value);
        }
    }

    public class DoubleValueAttribute : FieldValueAttribute
    {
        public static object ValueToDS(double value)
        {
            return value;
        }

        public static double ValueFromDS(object value)
        {
            return value == null ? 0 : Convert.ToDouble(value);
        }
    }

    /// <summary>DateTime.MinValue stands for an unset date and is stored as null.</summary>
    public class DateValueAttribute : FieldValueAttribute
    {
        public static object ValueToDS(DateTime value)
        {
            return value == DateTime.MinValue ? null : (object)value;
        }

        public static DateTime ValueFromDS(object value)
        {
            return value == null ? DateTime.MinValue : (DateTime)value;
        }
    }

    public class BooleanValueAttribute : FieldValueAttribute
    {
        public static object SaveAsBool(bool value)
        {
            return value;
        }

        public static bool ValueFromDS(object value)
        {
            return value != null && Convert.ToBoolean(value);
        }
    }

    /// <summary>An enumeration stored as its int value.</summary>
    public class EnumValueAttribute : FieldValueAttribute
    {
        public static int ValueFromDS(object value)
        {
            return value == null ? 0 : Convert.ToInt32(value);
        }

        public override object GetQueryValue(object value)
        {
            return Convert.ToInt32(value);
        }
    }

    /// <summary>A property holding the object whose primary key the LinkFields columns hold.</summary>
    public class LinkToAttribute : FieldValueAttribute
    {
        /// <summary>The properties, separated by commas, that hold the linked object's key.</summary>
        public string LinkFields { get; set; }
        public bool Indexed { get; set; }
        public bool NonLazy { get; set; }
        public ConstraintModes Constraint { get; set; }

        /// <summary>The links here name no load groups, so they belong to none.</summary>
        public bool BelongToGroup(string group)
        {
            return false;
        }

        /// <summary>Whether the loader loaded the given group; loaders without a group load none.</summary>
        public static bool LoadedInGroup(GroupLoader loader, string group)
        {
            return loader != null && loader.GroupName != null && (group == null || group == loader.GroupName);
        }

        /// <summary>Reading the link property, as the caller does to pass it, already resolves it.</summary>
        public static void PreloadLink(object linked)
        {
        }

        internal string[] LinkColumns(Type owner)
        {
            string[] names = LinkFields.Split(',');
            for (int i = 0; i < names.Length; i++)
            {
                names[i] = GetValueType(owner, names[i].Trim()).Column;
            }
            return names;
        }
    }

    /// <summary>A property holding the objects whose ChildLinkProperty links to this one.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class RelationToAttribute : Attribute
    {
        public bool Transient { get; set; }
        public string ChildLinkProperty { get; set; }
        public string MemberLink { get; set; }
        public string MemberType { get; set; }
    }

    /// <summary>Names a query class and what it loads.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class QueryProcedureAttribute : Attribute
    {
        public QueryProcedureAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
        public string ProcedureName { get; set; }
        public int MaxRows { get; set; }
        public string OrderBy { get; set; }
    }

    /// <summary>How a query condition compares its column with its value.</summary>
    public enum QueryCondition
    {
        None,
        Equal,
        Like,
        GreaterThan,
        LessOrEqual,
        SubClass
    }

    /// <summary>
    /// A condition on ConditionField, a property of the queried class or a path of link properties
    /// ending in one. Conditions of one ConditionSet are joined with AND, the sets with OR.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class QueryConditionAttribute : Attribute
    {
        public QueryConditionAttribute(QueryCondition condition)
        {
            Condition = condition;
        }

        public QueryCondition Condition { get; private set; }
        public string ConditionField { get; set; }
        public int ConditionSet { get; set; }

        /// <summary>An optional condition whose value is null is left out.</summary>
        public bool Optional { get; set; }

        /// <summary>The links that ConditionField passes through, from the queried class on.</summary>
        public List<LinkToAttribute> ConditionFieldLinks(OdbClassManager.OdbClassInfo from)
        {
            List<LinkToAttribute> links = new List<LinkToAttribute>();
            string[] path = ConditionField.Split('.');
            Type current = from.ActualClass;
            for (int i = 0; i < path.Length - 1; i++)
            {
                LinkToAttribute link = (LinkToAttribute)FieldValueAttribute.GetValueType(current, path[i]);
                links.Add(link);
                current = link.PropertyType;
            }
            return links;
        }

        /// <summary>The class whose column the condition compares.</summary>
        public OdbClassManager.OdbClassInfo TargetClass(OdbClassManager.OdbClassInfo from)
        {
            List<LinkToAttribute> links = ConditionFieldLinks(from);
            return links.Count == 0 ? from : OdbClassManager.GetClassInfo(links[links.Count - 1].PropertyType, true);
        }
    }
}
