/*
 * Builds one metadata table per T from attributes on T's EntityField properties, then fills those
 * properties with EntityField instances. The static constructor calls InitFields, which reads the
 * table name from EntityTableAttribute, turns each EntityFieldDescriptionAttribute into a metadata
 * field and adds those fields to a new table. It then publishes the table through the inherited
 * CurrentTable, assigns the properties, and finally builds indexes from EntityFieldIndexAttribute.
 * Index building reads the already assigned properties, so this order must be kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using QuaraNo.Common;
using QuaraNo.Orm.Entities;

namespace QuaraNo.Orm.Entities;

/// <summary>
/// Class for describing a database table.
/// </summary>
/// <typeparam name="T">The type which contains the table decsription.</typeparam>
public abstract class EntityFieldsBase<T> : EntityFieldsBaseBase<T>, iEntityFields {

   /// <summary>
   /// Not thrown here; a missing table attribute raises a plain Exception instead.
   /// </summary>
   public class MissingEntityTableAttributeException : Exception {
      public MissingEntityTableAttributeException() {
      }
   }

   /// <summary>
   /// CurrentTable lives in the generic base class, so each closed T gets its own table.
   /// </summary>
   public static iMetaDataTable Table { get { return CurrentTable; } }


   /// <summary>
   /// Static constructor. Initializes the object by using reflection.
   /// </summary>
   static EntityFieldsBase() {
      InitFields();
   }

   static EntityTableAttribute GetEntityTableAttribute() {
      return typeof(T).GetTypeInfo().GetCustomAttributes(typeof(EntityTableAttribute), false).FirstOrDefault() as EntityTableAttribute;
   }

   static Dictionary<EntityFieldIndexAttribute, PropertyInfo> GetIndexAttributes() {

      Dictionary<EntityFieldIndexAttribute, PropertyInfo> retList = new Dictionary<EntityFieldIndexAttribute, PropertyInfo>();

      foreach (PropertyInfo pi in typeof(T).GetProperties()) {

         // Only properties typed exactly as EntityField are considered. Subclasses or
         // interface-typed properties are skipped.
         if (pi.PropertyType != typeof(EntityField)) {
            continue;
         }

         foreach (EntityFieldIndexAttribute ia in pi.GetCustomAttributes<EntityFieldIndexAttribute>(false)) {
            retList.Add(ia, pi);
         }
      }

      return retList;
   }

   static Dictionary<iMetaDataField, PropertyInfo> GetPropertiesWithMetaDataAttributes(iDBProvider provider) {
      Dictionary<iMetaDataField, PropertyInfo> retList = new Dictionary<iMetaDataField, PropertyInfo>();

      foreach (PropertyInfo pi in typeof(T).GetProperties()) {

         if (pi.PropertyType != typeof(EntityField)) {
            continue;
         }

         foreach (EntityFieldDescriptionAttribute fa in pi.GetCustomAttributes<EntityFieldDescriptionAttribute>(false)) {
            // InitFields passes a null provider here.
            iMetaDataField mf = fa.ToMetaDataField(provider);
            retList.Add(mf, pi);
         }
      }

      return retList;
   }


   protected static void InitFields() {
      // The lock and the Table check make every call after the first return immediately, so the
      // table is built once per T.
      lock (typeof(T)) {
         if (Table != null) {
            return;
         }

         EntityTableAttribute eta = GetEntityTableAttribute();

         if (eta == null) {
            throw new Exception("Missing EntityTableAttribute");
         }

         Dictionary<iMetaDataField, PropertyInfo> dict = GetPropertiesWithMetaDataAttributes(null);

         MetaDataTable mdt = new MetaDataTable(eta.TableName);


         foreach (var field in dict.Keys) {
            mdt.Add(field);
         }

         // Setting CurrentTable here is what makes later InitFields calls stop at the Table check.
         CurrentTable = mdt;

         foreach (KeyValuePair<iMetaDataField, PropertyInfo> keyValPair in dict) {
            // SetValue with a null target requires these properties to be static and settable.
            keyValPair.Value.SetValue(null, new EntityField(keyValPair.Key));
         }

         mdt.Indexes = new MetaDataIndexCollection();

         foreach (KeyValuePair<EntityFieldIndexAttribute, PropertyInfo> keyVal in GetIndexAttributes()) {
            // Each index starts as a plain Index. FullTextIndex takes precedence over Unique, so
            // an attribute with both set yields Fulltext.
            iMetaDataIndex index = new MetaDataIndex() { Name = keyVal.Key.Name, Type = eMetaDataIndexType.Index };

            if (keyVal.Key.FullTextIndex) {
               index.Type = eMetaDataIndexType.Fulltext;
            } else {
               if (keyVal.Key.Unique) {
                  index.Type = eMetaDataIndexType.Unique;
               }
            }

            // Reads back the value assigned above. A property with an index attribute but no
            // description attribute is still null and throws.
            EntityField attribField = keyVal.Value.GetValue(null) as EntityField;

            if (attribField is null) {
               throw new FieldDoesNotExistException();
            }

            index.List.Add(attribField.Field);

            if (keyVal.Key.AdditionalFields != null && keyVal.Key.AdditionalFields.Length > 0) {

               foreach (string s in keyVal.Key.AdditionalFields) {
                  // Additional fields are looked up by name in the new table. Names already in the
                  // list, including the main field, are not added twice.
                  iMetaDataField f = mdt[s];

                  if (f == null) {
                     throw new FieldDoesNotExistException();
                  }

                  if (!index.List.Contains(f)) {
                     index.List.Add(f);
                  }
               }
            }

            mdt.Indexes.Add(index);
         }
      }
   }
}
