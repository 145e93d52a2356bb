/*
 * Holds one typed column value together with its metadata field, and converts every assigned value
 * to the field's type. It tracks a null flag, a dirty flag and the last clean value. Writes from
 * the constructors, isNull and SetValueAsType all go through the Value setter. That setter applies
 * an optional value function from the metadata, then ConvertToType, and decides whether the field
 * became dirty. Comparison wraps the other operand in a FieldValue of the same metadata, so it is
 * converted the same way before the values are compared.
 */
using System;
using System.Collections;
using System.Globalization;
using QuaraNo.Orm.Exceptions;
using QuaraNo.Common;

namespace QuaraNo.Orm
{
	public class FieldValue 
	{
		internal bool ValueFromDatasource;

        #region Constructors..

            protected iMetaDataField _MetaDataField        = null;
            protected bool           _isDirty              = false;
            /// <summary>
            /// Each set made while the field is clean copies the current value here first, so after
            /// a change this holds the value from before that change.
            /// </summary>
            protected object         _value_old            = null;
            protected object         _value_new            = null;
            public FieldValue(iMetaDataField Field) : this(Field, null) { }
            /// <summary>
            /// A new field starts null, and Value reads null whenever this flag is set, whatever
            /// _value_new holds.
            /// </summary>
            protected bool _isNull = true;

            public FieldValue(iMetaDataField Field, object val) 
            {
                if(Field == null)
                    throw new MissingFieldException();

                _MetaDataField  = Field;    
                // A FieldValue passed as the value is unwrapped so only its raw value is stored.
                // ResetDirty afterwards makes the initial value count as clean, e.g. new
                // FieldValue(f, 5) is not dirty.
                Value           = val != null && val is FieldValue ? ((FieldValue)val).Value : val;
                ResetDirty();
            }
            public FieldValue(FieldValue val) : this(val.MetaData, val.Value) { }
            /// <summary>
            /// Builds a standalone metadata field of the given type, so the value is converted to
            /// fieldtype without belonging to any table.
            /// </summary>
            public FieldValue(Type  fieldtype, object val) : this(new MetaDataField("dummy",fieldtype), val){ }
        #endregion

        #region Dirty Bit Methods..
            public virtual void SetDirty()            { _isDirty = true;   }
            public virtual void SetDirty(bool value)  { _isDirty = value;  }
        #endregion
        #region Properties..
            public virtual string Name
            {
                get { return MetaData.Name;  }
            }
            public virtual iMetaDataField MetaData
            {
                get { return _MetaDataField;  }
            }
            public virtual iMetaDataTable MetaDataTable
            {
                get { return _MetaDataField.Parent;  }
            }
            public virtual bool isNull
            {
                get { return _isNull;          }
                // Clears the value through the Value setter with null, which marks the field dirty
                // only when it held a value.
                set { Value = null;            }
            }
            public virtual bool IsDirty
            {
                get 
                {
                    return _isDirty;
                }
                set 
                { 
                    _isDirty = value;
                }
            }
            public virtual object Value 
            {
                get
                {
                    if (_isNull) return null;
                    return _value_new;
                }
                set
                {
                    object new_value = value;
                    if (_MetaDataField != null
                        &&
                        _MetaDataField is iMetaDataFieldValueFunction)
                    {
                        // A metadata field that implements iMetaDataFieldValueFunction may rewrite
                        // the incoming value before conversion.
                        new_value = ((iMetaDataFieldValueFunction)_MetaDataField).Function(new_value);
                    }

                    // The old value is refreshed only while clean, so after several changes
                    // _value_old still holds the value from before the first one.
                    if (!_isDirty)
                        _value_old = _value_new;

                    // Expressions are stored unconverted and always count as a change. The exact
                    // type check means subclasses of FieldValueExpression take the conversion path
                    // instead.
                    if (new_value != null && new_value.GetType() == typeof(FieldValueExpression))
                    {
                        _value_new = new_value;
                        _isNull = false;
                        _isDirty = true;
                        return;
                    }
                    // Null, DBNull and anything ConvertToType turns into null, such as an empty
                    // string or DateTime.MinValue, make the field null. The third test also
                    // replaces new_value with its converted form. Dirty is raised only when a
                    // value was present before.
                    if ( new_value == null
                         || new_value == DBNull.Value
                         || (new_value = FieldValue.ConvertToType(MetaData, new_value)) == null)
                    {
                        if (!_isNull)
                        {
                            _isDirty     = true;
                            _value_new = null;
                        }
                        _isNull  = true;
                        return;
                    }

                    _value_new    = new_value;
                    _isNull  = false;
                    // Example: loaded with 5 and clean, assigning 5 keeps IsDirty false because
                    // the int matches the field type and Equals the old 5, while assigning 7 sets
                    // it.
                    if (!_value_new.Equals(_value_old))
                        _isDirty = true;
                }
            }

            public virtual object SafeValue
            {
                get
                {
                    // Runs the current value, null included, through ConvertValue.ConvertTo with
                    // the field type on every read.
                    return Common.ConvertValue.ConvertTo(MetaData.FieldType, Value);
                }
            }
        #endregion

        #region Value converts and comparing..

                public virtual T As<T>()
                {
                    return ConvertValue.To<T>(Value);
                }
                public virtual void ResetDirty()
                {
                    _isDirty    = false;
                }
                public virtual void Clear()
                {
                    _value_old  = null;
                    _value_new  = null;
                    _isDirty    = false;
                    _isNull     = true;
                }
                public virtual bool Equal(object val)
                {
					return Compare(val) == 0;
                }
				public virtual int Compare(object val)
				{
					// Wrapping the operand with this field's metadata converts it exactly as an
					// assignment would, so the type check in Compare(FieldValue) sees equal types.
					FieldValue fa = new FieldValue(this.MetaData, val);
	                return Compare(fa);
				}
				public virtual int Compare(FieldValue compareValue)
				{
                    // Both fields must share the exact FieldType and be IComparable, otherwise
                    // this throws. Equal and Compare(object) therefore throw for non-comparable
                    // fields rather than returning a result.
                    if (this.MetaData.FieldType != compareValue.MetaData.FieldType)
						throw new FieldTypesDontMatchException();

                    if (!this.MetaData.IsIComparable)
                        throw new FieldTypeNotIComparableException(this.MetaData);

                    if (this.isNull && compareValue.isNull)
                        return 0;

                    // Null orders after any value: null compared with 3 gives 1, and 3 compared
                    // with null gives -1.
                    if (this.isNull && !compareValue.isNull)
						return 1;

                    if (!this.isNull && compareValue.isNull)
						return -1;

					// CaseInsensitiveComparer ignores case for strings using the current culture,
					// so "abc" and "ABC" compare as 0. Other values use their IComparable.
					CaseInsensitiveComparer comp = new CaseInsensitiveComparer();

					return comp.Compare(Value, compareValue.Value);
				}
				public override string ToString()
				{
					return ConvertValue.To<string>(_value_new);
				}
				public virtual string ToString(CultureInfo culture, string format)
				{
					return string.Format(culture, format, ConvertValue.To<string>(_value_new));
				}
				public virtual bool SetValueAsType(object o)
				{
					return SetValueAsType(o, CultureInfo.CurrentCulture);
				}


				public virtual bool SetValueAsType(object o, CultureInfo ci)
				{
					// The value is converted with the given culture first. Null and DBNull then
					// clear the field, and anything else goes through the Value setter, where a
					// value already of the field type is kept as is. Returns true whenever no
					// exception is thrown.
					object convertedvalue = FieldValue.ConvertToType(MetaData, o, ci);

					if (o == null || o == DBNull.Value)
					{
						isNull = true;
						return true;
					}
                    Value = convertedvalue;

					return true;
				}

                public static object ConvertToType(iMetaDataField imdf, object val)
				{
					return ConvertToType(imdf, val, CultureInfo.CurrentCulture);
				}

				public static object ConvertToType(iMetaDataField imdf, object val, CultureInfo ci)
                {
                    // The checks run in order: null and DBNull give null, a metadata field passes
                    // through untouched, a FieldValue is unwrapped recursively, and a value
                    // already of the field type is returned unchanged.
                    if (val == null || val == DBNull.Value)
                    {
                        return null;
                    }
                    if (val is iMetaDataField)
                        return val;

                    if (val.GetType() == typeof(FieldValue))
                    {
                        return ConvertToType(imdf,((FieldValue)val).Value, ci);
                    }

                    if (val.GetType() == imdf.FieldType)
                        return val ;

                    // An empty string means null even for object fields, because this test comes
                    // before the object pass-through.
                    if (val is string && ((string)val).Length == 0)
                    {
                        return null;
                    }

                    if (imdf.FieldType == typeof(object))
                    {
                        return val;
                    }

                    object t = Common.ConvertValue.ConvertTo(imdf.FieldType, val);
                    // DateTime.MinValue after conversion is treated as no value and returns null.
                    if (t is DateTime && (DateTime)t == DateTime.MinValue)
                    {
                        return null;
                    }
                    return t;
				}

        #endregion
    }
}
