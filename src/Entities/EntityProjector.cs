/*
 * Maps properties of T, including paths through nested objects and lists, to query fields or to
 * functions, and folds flat result rows into a graph of T objects. Mappings come from the Add and
 * AddUnique overloads, or from attributes read by CreateFromModel, which walks the model type
 * recursively. Merge first turns all mappings into a PropertyRelation tree with Tree. It then runs
 * MergeRecord on each row, which finds an existing root or list item by its unique-marked values
 * or creates a new one, and sets values, nested objects and list items. Rows sharing unique values
 * collapse into one object, and its lists gain one entry per distinct child.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using QuaraNo.Common;
using QuaraNo.Common.Collections;
using QuaraNo.Orm.Entities;

namespace QuaraNo.Orm.Entities;

public class EntityProjector<T> : EntityProjectorMappingBase<T>, EntityProjectionFields
        where T : class, new()
{
    /// <summary>
    /// When true, MergeRecord declines to create or fill an object at any level unless the row
    /// holds a non-null value for at least one unique relation at that level that refers to an
    /// iEntityField. Levels without such relations are not blocked.
    /// </summary>
    public bool RequiresUniqueKeyForActivation { get; set; }
    #region Public Interface

    #region Property Functions

    /// <summary>
    /// Looks the property up in three places in turn: direct mappings, then path mappings whose
    /// last property matches, then function mappings by last property. The first hit wins, so a
    /// direct mapping hides a path ending in the same property. Returns null when nothing matches.
    /// </summary>
    public virtual object this[PropertyInfo property]
    {
        get
        {
            if (_mapping.ContainsKey(property) == true) return _mapping[property];

            KeyValuePair<List<PropertyInfo>, object>? map = _mappingList.FirstOrNull(m => m.Key.Last() == property);
            if (map != null) return map.Value.Value;

            foreach (KeyValuePair<List<PropertyInfo>, Func<T, Dictionary<iMetaDataField, object>, object>> mf in _mappingFunc)
            {
                if (mf.Key.Last() == property) return mf.Value;
            }

            return null;
        }
    }

    public override List<iMetaDataField> Fields()
    {
        return base.Fields();
    }

    /// <summary>
    /// Removes only direct and single unique entries; path mappings keyed by a list ending in this
    /// property stay in place.
    /// </summary>
    public virtual EntityProjector<T> RemoveProperty(PropertyInfo property)
    {
        if (_mappingUnique.Contains(property) == true) _mappingUnique.Remove(property);
        if (_mapping.ContainsKey(property) == true) _mapping.Remove(property);
        return this;
    }

    public virtual EntityProjector<T> RemoveProperty(List<PropertyInfo> propertyList)
    {
        // An empty path removes nothing, and a one-element path is treated as a direct mapping.
        if (propertyList.IsEmpty() == true) return this;
        if (propertyList.Count == 1) return RemoveProperty(propertyList.Last());

        // Paths are compared by their property names joined with "/", so a separate list instance
        // holding the same names still matches.
        string propertyListHash = GetPropertyListHash(propertyList);

        // Matches are copied with ToList before removal, because removing from the collection
        // while enumerating it would fail.
        foreach (KeyValuePair<List<PropertyInfo>, object> kv in _mappingList.Where(m => GetPropertyListHash(m.Key) == propertyListHash).ToList())
        {
            _mappingList.Remove(kv.Key);
        }

        return this;
    }

    public EntityProjector<T> RemoveProperty<TProperty>(Expression<Func<T, TProperty>> propertyExpression)
    {
        return RemoveProperty(GetPropertyList(propertyExpression));
    }

    /// <summary>
    /// Builds a key from property names only, e.g. [Customer, Address, City] gives
    /// "Customer/Address/City"; two properties with the same name on different types yield equal
    /// keys.
    /// </summary>
    private string GetPropertyListHash(List<PropertyInfo> propertyList)
    {
        StringBuilder builder = new StringBuilder();
        foreach (PropertyInfo property in propertyList)
        {
            if (builder.Length > 0) builder.Append("/");
            builder.Append(property.Name);
        }
        return builder.ToString();
    }

    /// <summary>
    /// Each AddUnique overload records the property or path as unique and then registers the
    /// mapping as Add would. The PropertyInfo and list overloads throw NullReferenceException for a
    /// null argument before changing anything.
    /// </summary>
    public virtual EntityProjector<T> AddUnique(PropertyInfo property)
    {
        if (property == null) throw new NullReferenceException();
        _mappingUnique.Add(property);
        AddProperty(property);
        return this;
    }

    public virtual EntityProjector<T> AddUnique(PropertyInfo property, List<iEntityField> fields)
    {
        if (property == null) throw new NullReferenceException();

        _mappingUnique.Add(property);
        AddProperty(property, fields);
        return this;
    }

    public virtual EntityProjector<T> AddUnique(PropertyInfo property, List<iMetaDataField> fields)
    {
        if (property == null) throw new NullReferenceException();

        _mappingUnique.Add(property);
        AddProperty(property, fields);
        return this;
    }

    public virtual EntityProjector<T> AddUnique(PropertyInfo property, iEntityField field)
    {
        if (property == null) throw new NullReferenceException();

        _mappingUnique.Add(property);
        AddProperty(property, field);
        return this;
    }

    public virtual EntityProjector<T> AddUnique(PropertyInfo property, iMetaDataField field)
    {
        if (property == null) throw new NullReferenceException();

        _mappingUnique.Add(property);
        AddProperty(property, field);
        return this;
    }

    public virtual EntityProjector<T> AddUnique(List<PropertyInfo> propertyList, List<iEntityField> fields)
    {
        if (propertyList == null) throw new NullReferenceException();

        _mappingListUnique.Add(propertyList);
        AddProperty(propertyList, fields);
        return this;
    }

    public virtual EntityProjector<T> AddUnique(List<PropertyInfo> propertyList, iEntityField field)
    {
        if (propertyList == null) throw new NullReferenceException();

        _mappingListUnique.Add(propertyList);
        AddProperty(propertyList, field);
        return this;
    }

    public virtual EntityProjector<T> AddUnique(List<PropertyInfo> propertyList, iMetaDataField field)
    {
        if (propertyList == null) throw new NullReferenceException();

        _mappingListUnique.Add(propertyList);
        AddProperty(propertyList, field);
        return this;
    }

    /// <summary>
    /// The expression overloads turn the lambda into its property path, e.g. o =&gt; o.Customer.Id
    /// gives [Customer, Id], and mark that whole path unique; Tree later flags only its last
    /// property.
    /// </summary>
    public virtual EntityProjector<T> AddUnique<TProperty>(Expression<Func<T, TProperty>> property)
    {
        List<PropertyInfo> ps = GetPropertyList(property);
        _mappingListUnique.Add(ps);
        AddProperty(property);
        return this;
    }

    public virtual EntityProjector<T> AddUnique<TProperty>(Expression<Func<T, TProperty>> property, iEntityField field)
    {
        List<PropertyInfo> properties = GetPropertyList(property);
        _mappingListUnique.Add(properties);
        AddProperty(property, field);
        return this;
    }

    public virtual EntityProjector<T> AddUnique<TProperty>(Expression<Func<T, TProperty>> property, List<iEntityField> fields)
    {
        List<PropertyInfo> properties = GetPropertyList(property);
        _mappingListUnique.Add(properties);
        AddProperty(property, fields);
        return this;
    }

    public virtual EntityProjector<T> AddUnique<TProperty>(Expression<Func<T, TProperty>> property, List<iMetaDataField> fields)
    {
        List<PropertyInfo> properties = GetPropertyList(property);
        _mappingListUnique.Add(properties);
        AddProperty(property, fields);
        return this;
    }

    public virtual EntityProjector<T> AddUnique<TProperty>(Expression<Func<T, TProperty>> property, iMetaDataField field)
    {
        List<PropertyInfo> properties = GetPropertyList(property);
        _mappingListUnique.Add(properties);
        AddProperty(property, field);
        return this;
    }

    public virtual EntityProjector<T> AddUnique<TProperty>(Expression<Func<T, TProperty>> property, Func<T, Dictionary<iMetaDataField, object>, object> function)
    {
        List<PropertyInfo> properties = GetPropertyList(property);
        _mappingListUnique.Add(properties);
        AddProperty(property, function);
        return this;
    }

    /// <summary>
    /// Resolves the name to a property and writes the direct mapping itself instead of going
    /// through AddProperty.
    /// </summary>
    public virtual EntityProjector<T> AddUnique(string Property, iEntityField field)
    {
        PropertyInfo property = GetProperty(Property);
        _mappingUnique.Add(property);
        _mapping.Add(property, field);
        return this;
    }

    public virtual EntityProjector<T> AddUnique(string Property, iMetaDataField field)
    {
        PropertyInfo property = GetProperty(Property);
        _mappingUnique.Add(property);
        _mapping.Add(property, field);
        return this;
    }

    /// <summary>
    /// The Add overloads register a mapping without marking it unique and return this so calls can
    /// be chained.
    /// </summary>
    public virtual EntityProjector<T> Add(PropertyInfo property)
    {
        AddProperty(property);
        return this;
    }

    public virtual EntityProjector<T> Add(PropertyInfo property, List<iEntityField> fields)
    {
        AddProperty(property, fields);
        return this;
    }

    public virtual EntityProjector<T> Add(PropertyInfo property, List<iMetaDataField> fields)
    {
        AddProperty(property, fields);
        return this;
    }

    public virtual EntityProjector<T> Add(PropertyInfo property, iEntityField field)
    {
        AddProperty(property, field);
        return this;
    }

    public virtual EntityProjector<T> Add(PropertyInfo property, iMetaDataField field)
    {
        AddProperty(property, field);
        return this;
    }

    /// <summary>
    /// Protected path entry used by FillFromModel, where the field is an iEntityField or a
    /// priority-ordered List&lt;iEntityField&gt;.
    /// </summary>
    protected virtual EntityProjector<T> Add(List<PropertyInfo> propertyList, object field)
    {
        AddProperty(propertyList, field);
        return this;
    }

    public virtual EntityProjector<T> Add<TProperty>(Expression<Func<T, TProperty>> property)
    {
        AddProperty(property);
        return this;
    }

    public virtual EntityProjector<T> Add<TProperty>(Expression<Func<T, TProperty>> property, iEntityField field)
    {
        AddProperty(property, field);
        return this;
    }

    public virtual EntityProjector<T> Add<TProperty>(Expression<Func<T, TProperty>> property, List<iEntityField> fields)
    {
        AddProperty(property, fields);
        return this;
    }

    public virtual EntityProjector<T> Add<TProperty>(Expression<Func<T, TProperty>> property, List<iMetaDataField> fields)
    {
        AddProperty(property, fields);
        return this;
    }

    public virtual EntityProjector<T> Add<TProperty>(Expression<Func<T, TProperty>> property, iMetaDataField field)
    {
        AddProperty(property, field);
        return this;
    }

    public virtual EntityProjector<T> Add<TProperty>(Expression<Func<T, TProperty>> property, Func<T, Dictionary<iMetaDataField, object>, object> function)
    {
        AddProperty(property, function);
        return this;
    }

    public virtual EntityProjector<T> Add(string property, iEntityField field)
    {
        AddProperty(property, field);
        return this;
    }

    public virtual EntityProjector<T> Add(string property, iMetaDataField field)
    {
        AddProperty(property, field);
        return this;
    }

    public virtual EntityProjector<T> Remove<TProperty>(Expression<Func<T, TProperty>> property)
    {
        RemoveProperty(property);
        return this;
    }

    #endregion Property Functions

    #region Field Functions

    /// <summary>
    /// Fields added here are kept apart from property mappings; the iEntityField overload stores
    /// only its Field.
    /// </summary>
    public virtual EntityProjector<T> AddField(iMetaDataField field)
    {
        _AdditionalFields.Add(field);
        return this;
    }

    public virtual EntityProjector<T> AddField(iEntityField entityField)
    {
        _AdditionalFields.Add(entityField.Field);
        return this;
    }

    #endregion Field Functions

    #region Property functions

    /// <summary>
    /// Classifies a property for MergeRecord. Strings and non-enumerable types are scalars.
    /// Dictionaries, multi-dimensional arrays and other non-generic enumerables are Unsupported.
    /// Generic enumerables and rank-1 arrays are classed by their element type, so List&lt;int&gt;
    /// gives ValueList and Address[] gives ObjectList.
    /// </summary>
    public virtual EntityProjectorProperty GetPropertyType(PropertyInfo propertyInfo)
    {
        Type propertyType = propertyInfo.PropertyType;

        // String is tested first because it implements IEnumerable but must map as a single value.
        if (propertyType == typeof(String) || propertyType.HasInterface(typeof(IEnumerable)) == false)
        {
            Type nt = propertyType.NormalizeFieldType();

            switch (Type.GetTypeCode(nt))
            {
                case TypeCode.Empty: throw new Exception("Typecode returns emtpy");
                case TypeCode.Object:
                    // Guid has type code Object yet is stored as a plain column value, so it is
                    // treated like a primitive.
                    if (nt == typeof(Guid)) return EntityProjectorProperty.Value;
                    return EntityProjectorProperty.Object;

                default:
                    return EntityProjectorProperty.Value;
            }
        }
        else if (propertyType.HasInterface(typeof(IDictionary)) == true)
        {
            // Dictionaries are enumerable but have no single element type to map.
            return EntityProjectorProperty.Unsupported;
        }
        else if (propertyType.IsGenericType == true)
        {
            // Only the first generic argument is looked at, e.g. List<Guid> gives ValueList and
            // List<Order> gives ObjectList.
            switch (Type.GetTypeCode(propertyType.GenericTypeArguments[0].NormalizeFieldType()))
            {
                case TypeCode.Empty: throw new Exception("Typecode returns empty");
                case TypeCode.Object:
                    if (propertyType.GenericTypeArguments[0].NormalizeFieldType() == typeof(Guid)) return EntityProjectorProperty.ValueList;
                    return EntityProjectorProperty.ObjectList;
                default:
                    return EntityProjectorProperty.ValueList;
            }
        }
        else if (propertyType.IsArray == true)
        {
            if (propertyType.GetArrayRank() == 1)
            {
                switch (Type.GetTypeCode(propertyType.GetElementType().NormalizeFieldType()))
                {
                    case TypeCode.Empty: throw new Exception("Typecode returns empty");
                    case TypeCode.Object:
                        if (propertyType.GetElementType().NormalizeFieldType() == typeof(Guid)) return EntityProjectorProperty.ValueList;
                        return EntityProjectorProperty.ObjectList;
                    default:
                        return EntityProjectorProperty.ValueList;
                }
            }
            else
            { // Ignore multidimentional arrays for the moment
                return EntityProjectorProperty.Unsupported;
            }
        }

        // Reached for enumerables that are neither dictionaries, generic types nor arrays.
        return EntityProjectorProperty.Unsupported;
    }

    #endregion Property functions
    #endregion Public Interface

    #region Build Mapping Model
    /// <summary>
    /// Static in a generic class, so each closed EntityProjector&lt;T&gt; keeps its own cache;
    /// entries map a model type to its readable and writable public instance properties.
    /// </summary>
    protected static ConcurrentDictionary<Type, List<PropertyInfo>> _CacheTypeProperties = new ConcurrentDictionary<Type, List<PropertyInfo>>();

    /// <summary>
    /// Builds a projector from the attributes on T and its nested types, starting with no parent
    /// path so top-level properties become direct mappings.
    /// </summary>
    public static EntityProjector<T> CreateFromModel()
    {
        EntityProjector<T> entityProjector = new EntityProjector<T>();
        entityProjector.FillFromModel(typeof(T), null);

        return entityProjector;
    }

    /// <summary>
    /// Unique direct properties and unique paths; Tree reads the last property of each path to flag
    /// relations as unique.
    /// </summary>
    protected virtual List<PropertyInfo> _mappingUnique { get; set; } = new List<PropertyInfo>();
    protected virtual List<List<PropertyInfo>> _mappingListUnique { get; set; } = new List<List<PropertyInfo>>();

    /// <summary>
    /// Grouping by name keeps the first property per name, so a property redeclared with new on a
    /// derived type appears once.
    /// </summary>
    protected virtual List<PropertyInfo> GetProperties(Type modelType)
    {
        return _CacheTypeProperties.GetOrAdd(modelType, (type) =>
        {
            return modelType.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty | BindingFlags.SetProperty)
                        .Where(p => p.CanWrite && p.CanRead)
                        .GroupBy(p => p.Name)
                        .Select(g => g.First())
                        .ToList();
        });
    }

    /// <summary>
    /// Walks each property of modelType, with parentProperties as the path from T down to it.
    /// Properties marked Ignore are skipped, and attributed list properties recurse into their
    /// element type. EntityField or EntityFieldReference attributes create mappings, while other
    /// class-typed, non-list properties recurse as nested objects. A list property with neither the
    /// projector attribute nor a field attribute produces no mapping.
    /// </summary>
    protected virtual void FillFromModel(Type modelType, List<PropertyInfo> parentProperties)
    {
        List<PropertyInfo> properties = GetProperties(modelType);
        foreach (PropertyInfo property in properties)
        {
            EntityProjectorAttribute propertyInfoAttribute = property.GetCustomAttribute<EntityProjectorAttribute>();

            // Unique comes from the attribute and applies to the mapping made for this property,
            // if any.
            bool unique = propertyInfoAttribute?.Unique ?? false;
            if (propertyInfoAttribute != null && propertyInfoAttribute.Ignore == true) continue;

            if (propertyInfoAttribute != null && IsList(property) == true)
            {
                // A fresh list per child keeps sibling paths from sharing and mutating one list.
                List<PropertyInfo> childParentProperties = new List<PropertyInfo>().AddNotNull(parentProperties);
                childParentProperties.Add(property);

                // The element type is taken from the attribute, else from an array's element type
                // or the first generic argument; a non-generic list without the attribute has no
                // element type here.
                Type enumType = propertyInfoAttribute.EnumerableType ?? property.PropertyType.GetElementType() ?? property.PropertyType.GetGenericArguments().First();

                FillFromModel(enumType, childParentProperties);
            }
            else
            if (property.GetCustomAttributes(false).OfType<EntityFieldAttribute>().FirstOrDefault() is EntityFieldAttribute efa)
            {
                FillFromModel(parentProperties, property, efa.Field, unique);
            }
            else
            if (property.EntityFieldReferences() is List<EntityFieldReferenceAttribute> efra && efra.IsEmpty() == false)
            {
                if (efra.Count() == 1)
                {
                    // With several references the fields are ordered by Priority, lowest first,
                    // and GetValueDataRow later takes the first of them that holds a non-null
                    // value in the row.
                    FillFromModel(parentProperties, property, efra.First().Field, unique);
                }
                else
                {
                    FillFromModel(parentProperties, property, efra.OrderBy(f => f.Priority).Select(f => f.Field).ToList(), unique);
                }
                continue;
            }
            else
            if (Type.GetTypeCode(property.PropertyType.NormalizeFieldType()) == TypeCode.Object)
            {
                if (IsList(property) == false)
                {
                    // Stops recursion when a property on the current path already has this type.
                    // For example, Person.Manager of type Person is followed once, but Manager
                    // inside that nested Person is skipped, which keeps self-referencing models
                    // finite.
                    if (parentProperties.IsEmpty() == false && parentProperties.Any((PropertyInfo p) => p.PropertyType == property.PropertyType) == true)
                    {
                        continue;
                    }

                    List<PropertyInfo> childParentProperties = new List<PropertyInfo>().AddNotNull(parentProperties);
                    childParentProperties.Add(property);
                    FillFromModel(property.PropertyType, childParentProperties);
                }
            }
        }
    }

    /// <summary>
    /// Turns one attribute-derived field into a mapping. With a parent path, the property is
    /// appended to a copy of that path and stored as a path mapping; without one, it is stored as a
    /// direct mapping. The flag decides whether the mapping is unique.
    /// </summary>
    protected virtual void FillFromModel(List<PropertyInfo> parentProperties, PropertyInfo property, iEntityField entityField, bool unique)
    {
        if (parentProperties != null)
        {
            if (unique)
                AddUnique(new List<PropertyInfo>(parentProperties).AddNotNull(property), entityField);
            else
                Add(new List<PropertyInfo>(parentProperties).AddNotNull(property), entityField);
        }
        else
        {
            if (unique)
                AddUnique(property, entityField);
            else
                Add(property, entityField);
        }
    }

    /// <summary>
    /// Same as the single-field overload, for a priority-ordered list of fields.
    /// </summary>
    protected virtual void FillFromModel(List<PropertyInfo> parentProperties, PropertyInfo property, List<iEntityField> entityFields, bool unique)
    {
        if (parentProperties != null)
        {
            if (unique)
                AddUnique(new List<PropertyInfo>(parentProperties).AddNotNull(property), entityFields);
            else
                Add(new List<PropertyInfo>(parentProperties).AddNotNull(property), entityFields);
        }
        else
        {
            if (unique)
                AddUnique(property, entityFields);
            else
                Add(property, entityFields);
        }
    }

    /// <summary>
    /// Arrays implement IList, so they count as lists here as well as List&lt;T&gt;.
    /// </summary>
    protected override bool IsList(PropertyInfo propertyInfo)
    {
        return propertyInfo.PropertyType.HasInterface(typeof(IList));
    }

    #endregion Build Mapping Model

    #region Relationtree

    /// <summary>
    /// Merges direct, path and function mappings into one tree; the root has no property and its
    /// children are the top-level properties. Paths sharing a prefix share nodes, e.g. [Customer,
    /// Id] and [Customer, Name] give one Customer node with children Id and Name. The last node of
    /// each path holds its field reference or function.
    /// </summary>
    public virtual PropertyRelation Tree()
    {
        List<PropertyRelation> propertyRelations = new List<PropertyRelation>();
        // Uniqueness is tracked per PropertyInfo, so a property that ends any unique path is
        // flagged unique wherever it appears in the tree.
        IEnumerable<PropertyInfo> uniqProperties = _mappingListUnique.Select(m => m.Last()).Concat(_mappingUnique);

        foreach (KeyValuePair<PropertyInfo, object> kv in _mapping)
        {
            if (propertyRelations.All(p => p.Property != kv.Key))
            {
                propertyRelations.Add(
                    new PropertyRelation()
                    {
                        Property = kv.Key,
                        Unique = uniqProperties.Contains(kv.Key),
                        ValueType = GetPropertyType(kv.Key),
                        FieldReference = kv.Value
                    });
            }
        }

        foreach (KeyValuePair<List<PropertyInfo>, object> kv in _mappingList)
        {
            List<PropertyRelation> currentRelation = propertyRelations;

            PropertyInfo final = kv.Key.Last();

            foreach (PropertyInfo propertyInfo in kv.Key)
            {
                // Reuses an existing node at this level so that common prefixes merge.
                PropertyRelation relation = currentRelation.FirstOrDefault(p => p.Property == propertyInfo);
                if (relation == null)
                {
                    relation = new PropertyRelation()
                    {
                        Property = propertyInfo,
                        Unique = uniqProperties.Contains(propertyInfo),
                        ValueType = GetPropertyType(propertyInfo),
                        Children = new List<PropertyRelation>(),
                    };
                    currentRelation.Add(relation);
                    currentRelation = relation.Children;
                }
                else
                {
                    // A node created from a direct mapping has no child list yet, so one is made
                    // when a path passes through it.
                    if (relation.Children == null) relation.Children = new List<PropertyRelation>();
                    currentRelation = relation.Children;
                }

                // Only the node for the path's last property receives the mapping's field
                // reference.
                if (propertyInfo == final)
                {
                    relation.FieldReference = kv.Value;
                }
            }
        }

        foreach (KeyValuePair<List<PropertyInfo>, Func<T, Dictionary<iMetaDataField, object>, object>> kv in _mappingFunc)
        {
            List<PropertyRelation> currentRelation = propertyRelations;

            PropertyInfo final = kv.Key.Last();

            foreach (PropertyInfo propertyInfo in kv.Key)
            {
                PropertyRelation relation = currentRelation.FirstOrDefault(p => p.Property == propertyInfo);
                if (relation == null)
                {
                    // Function mappings are never flagged unique, so they take no part in finding
                    // existing objects.
                    relation = new PropertyRelation()
                    {
                        Property = propertyInfo,
                        Unique = false,
                        ValueType = GetPropertyType(propertyInfo),
                        Children = new List<PropertyRelation>(),
                    };
                    currentRelation.Add(relation);
                    currentRelation = relation.Children;
                }
                else
                {
                    if (relation.Children == null) relation.Children = new List<PropertyRelation>();
                    currentRelation = relation.Children;
                }

                if (propertyInfo == final)
                {
                    relation.FieldReference = kv.Value;
                }
            }
        }

        PropertyRelation tree = new PropertyRelation() { Children = propertyRelations };
        return tree;
    }

    protected virtual void CreateRelationPropertyList()
    {
    }

    #endregion Relationtree

    #region Data Merge

    /// <summary>
    /// Builds the tree once and merges every fetched row into the same output list. A row whose
    /// unique values match an earlier row updates that object instead of adding a new one.
    /// </summary>
    public virtual List<T> Merge(EntityHelper entityHelper, Query query)
    {
        PropertyRelation tree = Tree();

        List<T> output = new List<T>();

        entityHelper.FetchWithDelegate(query, (nr, values) => MergeRecord<T>(output, null, null, 0, tree.Children, values));

        return output;
    }

    /// <summary>
    /// In-memory counterpart of the query overload; rows are merged in list order.
    /// </summary>
    public virtual List<T> Merge(List<Dictionary<iMetaDataField, object>> data)
    {
        PropertyRelation tree = Tree();

        List<T> output = new List<T>();

        foreach (Dictionary<iMetaDataField, object> row in data)
        {
            MergeRecord(output, null, null, 0, tree.Children, row);
        }

        return output;
    }

    /// <summary>
    /// Handles Object-classified properties whose normalized type is a struct, reading them as one
    /// converted row value. Returns null for classes or when the row gives no value, which lets the
    /// caller recurse instead.
    /// </summary>
    protected virtual object GetValueTypeValue(PropertyRelation relation, T root, object current, Dictionary<iMetaDataField, object> values)
    {
        Type propertyType = relation.Property.PropertyType.NormalizeFieldType();
        if (propertyType?.IsValueType == true)
        {
            object value = GetValueDataRow(root, current, relation.FieldReference, values, relation.Property.PropertyType);
            if (value != null) return value;
        }

        return null;
    }

    /// <summary>
    /// Considers only unique relations that refer to an iEntityField. Returns true when there are
    /// none, or when at least one of them has a non-null value in the row; a left-joined child
    /// whose key value is null yields false.
    /// </summary>
    protected virtual bool ContainsAnyUniquePropertyRelation(List<PropertyRelation> propertyRelations, Dictionary<iMetaDataField, object> values)
    {
        IEnumerable<PropertyRelation> uniqProperties = propertyRelations.Where(p => p.Unique == true && p.FieldReference is iEntityField);
        return (uniqProperties.Any() == false || uniqProperties.Any(p => values.GetValue((p.FieldReference as iEntityField).Field) != null));
    }

    /// <summary>
    /// Fills current from one row using the relations of one tree level, and returns true only if
    /// it set at least one value, nested object or list item. Callers use this to attach newly
    /// created children only when the row supplied data for them. At depth 0, current starts as
    /// null and is replaced by the root found or created here.
    /// </summary>
    protected virtual bool MergeRecord<Vt>(IEnumerable<Vt> output, T root, object current, int depth, List<PropertyRelation> propertyRelations, Dictionary<iMetaDataField, object> values)
            where Vt : class, T, new()
    {
        int count = 0;
        // Declining here leaves output untouched for this level and reports nothing set.
        if (RequiresUniqueKeyForActivation == true && ContainsAnyUniquePropertyRelation(propertyRelations, values) == false) return false;

        if (root == null && depth == 0)
        {
            // At the top level the root is looked up among earlier outputs by its unique values.
            // When there are no relations, no earlier outputs or no match, a new T is created and
            // appended, and root and current both point to it.
            if ((propertyRelations.IsEmpty() == false && output != null && output.Any() == true && (current = root = GetUniqueObject(output, propertyRelations, values) as T) != null)==false)
            {
                Append(output, current = root = new T());
            }
        }

        foreach (PropertyRelation relation in propertyRelations)
        {
            // Every tree node below the root gets a type from GetPropertyType, so a missing one is
            // rejected.
            if (relation.ValueType.HasValue==false) throw new NotImplementedException();

            switch (relation.ValueType.Value)
            {
                case EntityProjectorProperty.Unsupported:
                    break;

                case EntityProjectorProperty.Value:
                    object value = GetValueDataRow(root, current, relation.FieldReference, values, relation.Property.PropertyType);
                    // A null result leaves the property unchanged and is not counted, so a later
                    // row without data does not clear an earlier value.
                    if (value == null) continue;
                    relation.Property.SetValue(current, value);
                    count++;

                    break;

                case EntityProjectorProperty.Object:
                    // Function mappings get the root and the whole row, and their result is set as
                    // is.
                    if (relation.FieldReference is Func<T, Dictionary<iMetaDataField, object>, object> function)
                    {
                        relation.Property.SetValue(current, function(root, values));
                        count++;
                        break;
                    }
                    // get for property a unique value if property is a value type

                    if (GetValueTypeValue(relation, root, current, values) is object valueTypeValue)
                    {
                        relation.Property.SetValue(current, valueTypeValue);
                        count++;
                        break;
                    }

                    // Without children there is nothing to fill in a nested object.
                    if (relation.Children.IsEmpty() == true) continue;

                    bool sc = false;
                    // An existing nested object is filled in place; a new one needs a public
                    // parameterless constructor for Activator.
                    object child = relation.Property.GetValue(current);

                    if (child == null)
                    {
                        child = Activator.CreateInstance(relation.Property.PropertyType);
                        sc = true;
                    }

                    // The new child is attached only if the recursive merge set something, so a
                    // row with no data for it leaves the property null rather than holding an
                    // empty object.
                    if (MergeRecord<T>(output, root, child, depth + 1, relation.Children, values) == true)
                    {
                        if (sc == true) relation.Property.SetValue(current, child);
                        count++;
                    }
                    break;

                case EntityProjectorProperty.ValueList:
                    Type valueType = GetListValueType(relation);
                    // The raw row value is read without conversion here; it is converted to the
                    // element type only when appended.
                    object listValue = GetValueDataRow(relation.FieldReference, values);
                    if (listValue == null) continue;

                    // An array cannot grow, so its items are merged in a list that replaces it.
                    bool isArray = relation.Property.PropertyType.IsArray;
                    bool lvc = isArray;
                    // ArrayAsList always returns a list, so for arrays the null check below never
                    // applies, and the array is rebuilt whenever a value is added.
                    object valueList = isArray ? ArrayAsList(relation.Property.PropertyType, relation.Property.GetValue(current)) : relation.Property.GetValue(current);

                    // For list types, a missing collection is created here but assigned only after
                    // a value was actually added.
                    if (valueList == null)
                    {
                        valueList = Activator.CreateInstance(relation.Property.PropertyType);
                        lvc = true;
                    }

                    // Duplicates are skipped by Equals, e.g. three joined rows carrying tag "red"
                    // leave one "red" in the list, and a skipped duplicate is not counted.
                    if (AppendUnique(valueList as IEnumerable, ConvertValue.ConvertTo(valueType, listValue)) == true)
                    {
                        if (lvc == true) relation.Property.SetValue(current, isArray ? ListAsArray(relation.Property.PropertyType, (IList)valueList) : valueList);
                        count++;
                    }

                    break;

                case EntityProjectorProperty.ObjectList:
                    // Items of an object list are matched by their unique child relations, so
                    // repeated rows update one item.
                    Type itemType = GetListValueType(relation);
                    bool isObjectArray = relation.Property.PropertyType.IsArray;
                    object objectList = isObjectArray ? ArrayAsList(relation.Property.PropertyType, relation.Property.GetValue(current)) : relation.Property.GetValue(current);
                    bool addToOutput = isObjectArray;
                    if (objectList == null)
                    {
                        objectList = Activator.CreateInstance(relation.Property.PropertyType);
                        addToOutput = true;
                    }
                    object item = null;
                    IEnumerable<PropertyRelation> uniqProperties = relation.Children?.Where(c => c.Unique == true);
                    if (uniqProperties != null && uniqProperties.Any() == true)
                    {
                        // With unique children, the row's values pick an existing item; more than
                        // one match throws from GetUniqueObject.
                        item = GetUniqueObject((IEnumerable<object>)objectList, uniqProperties, values);
                    }
                    // A list with no child relations is skipped here, before any item is created.
                    if (relation.Children.IsEmpty() == true) continue;
                    bool lc = false;
                    if (item == null)
                    {
                        item = Activator.CreateInstance(itemType);
                        lc = true;
                    }

                    // The new item is appended, and a new list or rebuilt array assigned, only
                    // when the row filled something in it. With RequiresUniqueKeyForActivation,
                    // this drops items whose key is absent from the row.
                    if (MergeRecord(output, root, item, depth + 1, relation.Children, values) == true)
                    {
                        if (lc == true) Append(objectList as IEnumerable, item);
                        if (addToOutput == true) relation.Property.SetValue(current, isObjectArray ? ListAsArray(relation.Property.PropertyType, (IList)objectList) : objectList);
                        count++;
                    }

                    break;

                default:
                    throw new NotImplementedException();
            }
        }

        return count > 0;
    }

    /// <summary>
    /// Copies the items of an array, if there is one, into a new list of its element type.
    /// </summary>
    protected virtual IList ArrayAsList(Type arrayType, object array)
    {
        // A null array yields an empty list.
        IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(arrayType.GetElementType()));
        if (array is IEnumerable items)
            foreach (object item in items) list.Add(item);
        return list;
    }

    /// <summary>
    /// Builds a new array of the element type sized to the list, e.g. a list of three items gives a
    /// length-3 array.
    /// </summary>
    protected virtual Array ListAsArray(Type arrayType, IList list)
    {
        Array array = Array.CreateInstance(arrayType.GetElementType(), list.Count);
        list.CopyTo(array, 0);
        return array;
    }

    /// <summary>
    /// Adds value unless an existing item Equals it, and returns whether it was added. Collections
    /// that are not IList are added to through a public Add found by reflection on generic types;
    /// any other collection throws NotImplementedException.
    /// </summary>
    public virtual bool AppendUnique(IEnumerable source, object value)
    {
        foreach (var c in source)
        {
            if (c != null && c.Equals(value) == true) return false;
        }

        if (source is IList list)
        {
            list.Add(value);
            return true;
        }
        else
        {
            MethodInfo mc;
            if ((mc = TypeIsGenericWithAdd(source)) != null)
            {
                mc.Invoke(source, new object[] { value });
                return true;
            }
        }

        throw new NotImplementedException();
    }

    protected virtual ConcurrentDictionary<Type, MethodInfo> cacheTypeWithAdd
    {
        get { return new ConcurrentDictionary<Type, MethodInfo>(); }
    }

    /// <summary>
    /// Returns the public method named Add of a generic collection type, or null for non-generic
    /// types.
    /// </summary>
    protected virtual MethodInfo TypeIsGenericWithAdd(IEnumerable source)
    {
        return cacheTypeWithAdd.GetOrAdd(source.GetType(),
                    (type) =>
                            {
                                if (type.IsGenericType == true)
                                {
                                    MethodInfo mc = type.GetMethod("Add");
                                    if (mc != null) return mc;
                                }
                                return null;
                            });
    }

    /// <summary>
    /// Both Append overloads support only IList targets and throw NotImplementedException
    /// otherwise; no duplicate check is made.
    /// </summary>
    public virtual void Append(IEnumerable source, object value)
    {
        if (source is IList list)
        {
            list.Add(value);
            return;
        }

        throw new NotImplementedException();
    }

    public virtual void Append(IEnumerable<T> source, object value)
    {
        if (source is IList list)
        {
            list.Add(value);
            return;
        }

        throw new NotImplementedException();
    }

    /// <summary>
    /// Finds the single object in output whose unique Value-typed properties all equal the row's
    /// values, converted to each property's type. For example, earlier roots with Id 1 and 2 and a
    /// row with Id 2 return the second root. No match, or no unique Value relations, gives null so
    /// the caller creates a new object; several matches throw EntityProjectorUniqueValueException.
    /// </summary>
    public virtual object GetUniqueObject(IEnumerable<object> output, IEnumerable<PropertyRelation> propertyRelations, Dictionary<iMetaDataField, object> values)
    {
        object o = null;

        IEnumerable<PropertyRelation> uniqueRelations = propertyRelations.Where((r) =>  (r.Unique == true && r.ValueType == EntityProjectorProperty.Value));

        if (uniqueRelations.Any() == true)
        {
            IEnumerable<object> objs = new List<object>(output);
            int unique = 0;
            foreach (PropertyRelation field in uniqueRelations)
            {
                object value = GetValueDataRow(field.FieldReference, values, field.Property.PropertyType);

                // Each pass narrows the candidates further, so every unique key must match. A null
                // row value matches nothing, because the comparison starts from the object's value
                // and a null there yields false.
                objs = objs.Where((m) => 
                {
                    return (field.Property.GetValue(m)?.Equals(value) ?? false);
                });

                unique++;
            }

            if (unique==0)
            {
                o = null;
            }
            else
            {
                // Count runs the chained filters once over the copied candidates.
                switch (objs.Count())
                {
                    case 0:
                        o = null;
                        break;

                    case 1:
                        o = objs.First();
                        break;

                    default:
                        throw new EntityProjectorUniqueValueException(output, propertyRelations, values, uniqueRelations, objs);
                }
            }
        }

        return o;
    }

    /// <summary>
    /// The element type comes from the attribute's EnumerableType when set, then from the first
    /// generic argument, then from a rank-1 array; anything else throws.
    /// </summary>
    public virtual Type GetListValueType(PropertyRelation relation)
    {
        EntityProjectorAttribute entityProjectorAttribute = relation.Property.GetCustomAttribute<EntityProjectorAttribute>();

        Type propertyType = relation.Property.PropertyType;
        if (entityProjectorAttribute?.EnumerableType != null) return entityProjectorAttribute.EnumerableType;

        if (propertyType.IsGenericType == true) return propertyType.GenericTypeArguments[0];

        if (propertyType.IsArray == true && propertyType.GetArrayRank() == 1)
        {
            return propertyType.GetElementType();
        }

        throw new NotImplementedException();
    }

    /// <summary>
    /// A function reference is invoked with the root and the row, and its result is converted; all
    /// other references go to the plain field lookup.
    /// </summary>
    protected virtual object GetValueDataRow(T parent, object current, object field, Dictionary<iMetaDataField, object> values, Type outputType)
    {
        if (field != null)
        {
            if (field is Func<T, Dictionary<iMetaDataField, object>, object> dh)
            {
                return ConvertValue.ConvertTo(outputType, dh(parent, values));
            }
        }

        return GetValueDataRow(field, values, outputType);
    }

    protected virtual object GetValueDataRow(object field, Dictionary<iMetaDataField, object> values, Type outputType)
    {
        return ConvertValue.ConvertTo(outputType, GetValueDataRow(field, values));
    }

    /// <summary>
    /// Resolves a field reference to a raw row value. Lists of fields are tried in order and give
    /// the first value that is neither null nor DBNull, which is how Priority ordering from
    /// FillFromModel takes effect. A single field returns its value as stored, DBNull included, and
    /// a string matches a key by Name or StrongName. Anything else, including a function, gives
    /// null.
    /// </summary>
    protected virtual object GetValueDataRow(object field, Dictionary<iMetaDataField, object> values)
    {
        if (field is List<iEntityField>)
        {
            foreach (iEntityField entityField in field as List<iEntityField>)
            {
                // Keys are matched with == by a linear scan rather than a dictionary lookup.
                iMetaDataField imdf = values.Keys.FirstOrDefault(m => m == entityField.Field);
                if (imdf != null)
                {
                    object v = values[imdf];
                    if (v != null && v != DBNull.Value)
                        return v;
                }
            }
        }
        else
        if (field is List<iMetaDataField>)
        {
            foreach (iMetaDataField imdf in field as List<iMetaDataField>)
            {
                iMetaDataField imdfp = values.Keys.FirstOrDefault(m => m == imdf);
                if (imdfp != null)
                {
                    object v = values[imdfp];
                    if (v != null && v != DBNull.Value)
                        return v;
                }
            }
        }
        else if (field is iEntityField)
        {
            
            iMetaDataField imdf = values.Keys.FirstOrDefault(m => m == (field as iEntityField).Field);
            if (imdf != null)
            {
                return values[imdf];
            }
        }
        else if (field is iMetaDataField)
        {
            iMetaDataField imdf = values.Keys.FirstOrDefault(m => m == (field as iMetaDataField));
            if (imdf != null)
            {
                return values[imdf];
            }
        }
        else if (field is String)
        {
            iMetaDataField imdf = values.Keys.FirstOrDefault(m => m.Name == (field as String) || m.StrongName == (field as String));
            if (imdf != null)
            {
                return values[imdf];
            }
        }

        return null;
    }

    #endregion Data Merge
}
