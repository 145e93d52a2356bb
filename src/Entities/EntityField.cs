/*
 * Wraps one metadata field and overloads the comparison operators so that an expression such as
 * field == value or field > value produces a Condition object instead of a bool. The == and !=
 * operators choose the condition kind from the right operand. Null or DBNull gives a null test,
 * another field gives a field-to-field comparison, a generic List or an array gives IN or NOT IN,
 * and any other value gives plain equality. The ordering operators and % only unwrap a FieldValue
 * or route a metadata field, and pass everything else through unchanged. Alias, Aggregation and
 * Conversion return new metadata fields built around the wrapped one, leaving this instance
 * unchanged.
 */
using System;
using System.Reflection;
using QuaraNo.Orm.Entities;
namespace QuaraNo.Orm.Entities;

public class EntityField : iEntityField {

   /// <summary>
   /// The wrapped metadata field that every property, operator and helper reads. It is assigned
   /// only in the constructor.
   /// </summary>
   private iMetaDataField _field;

   public EntityField(iMetaDataField field) {
      _field = field;
   }

   public iMetaDataField Field {
      get { return _field; }
   }

   public iMetaDataField ToMetaDataField() {
      return _field;
   }

   public iMetaDataField Alias(string tableAlias) {
      // Wraps the field's parent table in an alias table named tableAlias, then returns that
      // wrapper's field with the same name.
      return new MetaDataAliasTable(tableAlias, _field.Parent)[_field.Name];
   }

   #region Overrides

   public override string ToString() {
      return _field.StrongName;
   }


   /// <summary>
   /// Because == and != build conditions instead of comparing instances, comparing two EntityField
   /// objects has to go through Equals, which stays the inherited object behaviour.
   /// </summary>
   public override bool Equals(object obj) {
      return base.Equals(obj);
   }

   public override int GetHashCode() {
      return base.GetHashCode();
   }

   #endregion

   public ulong MaxLength => Field.Length;

   public Type FieldType => Field.FieldType;

   /// <summary>
   /// Inverts the metadata flag, so a field marked NotNull reports false here.
   /// </summary>
   public bool NullAllowed => !Field.NotNull;

   public string Name => Field.Name;

   /// <summary>
   /// True only for a closed List&lt;T&gt;, for example List&lt;int&gt;. Other collections such as
   /// HashSet&lt;int&gt; fall through to a plain Equal condition, and arrays are caught by the
   /// separate array check.
   /// </summary>
   static bool IsList(Type otype) =>
         otype.GetTypeInfo().IsGenericType && otype.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>);

   #region Operators Override

   /// <summary>
   /// A null left operand throws, which is why null checks on an EntityField use `is null`, as this
   /// method does.
   /// </summary>
   public static Condition operator ==(EntityField refField, object o) {

      if (refField is null) {
         throw new NullReferenceException();
      }

      // A FieldValue is unwrapped before the checks, so a wrapped null still becomes IS NULL, a
      // wrapped list IN and a wrapped field a field comparison.
      if (o is FieldValue) {
         o = ((FieldValue)o).Value;
      }

      // Example: field == null and field == DBNull.Value both yield ConditionType.Null with no
      // value attached.
      if (o == null || o == DBNull.Value) {
         return new Condition(refField.Field, ConditionType.Null);
      }

      Type objectType = o.GetType();

      // A field on the right side is compared by its underlying metadata field, not passed along
      // as a value.
      if (o is EntityField) {
         return new ConditionFieldEqual(refField.Field, ((EntityField)o).Field);
      }

      if (o is iMetaDataField) {
         return new ConditionFieldEqual(refField.Field, o as iMetaDataField);
      }

      if (IsList(objectType)) {
         return new Condition(refField.Field, ConditionType.In, o);
      }

      // Example: field == new[] {1, 2, 3} yields an In condition carrying the array. A string is
      // never an array here, so it ends up in the Equal branch.
      if (objectType.IsArray && objectType != typeof(String)) {
         return new Condition(refField.Field, ConditionType.In, o);
      }

      return new Condition(refField.Field, ConditionType.Equal, o);
   }

   /// <summary>
   /// Mirrors == step for step with negated kinds: NotNull, the field comparison with an added
   /// false argument, NotIn and NotEqual.
   /// </summary>
   public static Condition operator !=(EntityField refField, object o) {

      if (refField is null) {
         throw new NullReferenceException();
      }

      if (o is FieldValue) {
         o = ((FieldValue)o).Value;
      }

      if (o == null || o == DBNull.Value) {
         return new Condition(refField.Field, ConditionType.NotNull);
      }

      Type objectType = o.GetType();

      if (o is EntityField) {
         // The extra false argument is the only difference from the field comparison built by ==.
         return new ConditionFieldEqual(refField.Field, false, ((EntityField)o).Field);
      }

      if (o is iMetaDataField) {
         return new ConditionFieldEqual(refField.Field, false, o as iMetaDataField);
      }

      if (IsList(objectType)) {
         return new Condition(refField.Field, ConditionType.NotIn, o);
      }

      if (objectType.IsArray && objectType != typeof(String)) {
         return new Condition(refField.Field, ConditionType.NotIn, o);
      }

      return new Condition(refField.Field, ConditionType.NotEqual, o);
   }


   /// <summary>
   /// Unlike == and !=, the ordering operators give null, lists and arrays no special handling, so
   /// such values go into the condition as they are.
   /// </summary>
   public static Condition operator >=(EntityField refField, object o) {

      if (refField is null) {
         throw new NullReferenceException();
      }

      if (o is iMetaDataField) {
         return new ConditionFieldEqual(refField.Field, ConditionType.GreaterOrEqual, o as iMetaDataField);
      }

      // The FieldValue check comes after the metadata-field check, so only the value inside the
      // FieldValue reaches the condition.
      if (o is FieldValue) {
         return new Condition(refField.Field, ConditionType.GreaterOrEqual, ((FieldValue)o).Value);
      }

      return new Condition(refField.Field, ConditionType.GreaterOrEqual, o);
   }

   public static Condition operator <=(EntityField refField, object o) {

      if (refField is null) {
         throw new NullReferenceException();
      }

      if (o is iMetaDataField) {
         return new ConditionFieldEqual(refField.Field, ConditionType.SmallerOrEqual, o as iMetaDataField);
      }

      if (o is FieldValue) {
         return new Condition(refField.Field, ConditionType.SmallerOrEqual, ((FieldValue)o).Value);
      }

      return new Condition(refField.Field, ConditionType.SmallerOrEqual, o);
   }

   public static Condition operator >(EntityField refField, object o) {

      if (refField is null) {
         throw new NullReferenceException();
      }

      if (o is iMetaDataField) {
         return new ConditionFieldEqual(refField.Field, ConditionType.Greater, o as iMetaDataField);
      }

      if (o is FieldValue) {
         return new Condition(refField.Field, ConditionType.Greater, ((FieldValue)o).Value);
      }

      return new Condition(refField.Field, ConditionType.Greater, o);
   }

   public static Condition operator <(EntityField refField, object o) {

      if (refField is null) {
         throw new NullReferenceException();
      }

      if (o is iMetaDataField) {
         return new ConditionFieldEqual(refField.Field, ConditionType.Smaller, o as iMetaDataField);
      }

      if (o is FieldValue) {
         return new Condition(refField.Field, ConditionType.Smaller, ((FieldValue)o).Value);
      }

      return new Condition(refField.Field, ConditionType.Smaller, o);
   }

   /// <summary>
   /// Maps % to a Like condition, and the operand is passed unchanged, so any pattern characters
   /// must already be in the value, as in field % "abc%".
   /// </summary>
   public static Condition operator %(EntityField refField, object o) {

      if (refField is null) {
         throw new NullReferenceException();
      }

      if (o is FieldValue) {
         return new Condition(refField.Field, ConditionType.Like, ((FieldValue)o).Value);
      }

      return new Condition(refField.Field, ConditionType.Like, o);
   }

   #endregion

   /// <summary>
   /// Builds a new wrapper around this field each time it is called. The overload below
   /// additionally attaches a condition to the aggregation.
   /// </summary>
   public iMetaDataField Aggregation(FieldAggregation aggregation) {
      return new MetaDataFieldWithAggregation() { Field = Field, Aggregation = aggregation };
   }

   public iMetaDataField Aggregation(FieldAggregation aggregation, ICondition condition) {
      return new MetaDataFieldWithAggregation() { Field = Field, Aggregation = aggregation, Condition = condition };
   }

   /// <summary>
   /// Returns a separate conversion wrapper around the same field.
   /// </summary>
   public iMetaDataField Conversion(FieldConversion conversion) {
      return new MetaDataFieldWithConversion() { Field = Field, Conversion = conversion };
   }
}
