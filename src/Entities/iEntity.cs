using QuaraNo.Common;
namespace QuaraNo.Orm.Entities
{

    /// <summary>
    /// 
    /// This is the base interface for all entity classes
    /// 
    /// </summary>
    public interface iEntity
    {
        /// <summary>
        /// Table metadata this entity maps to.
        /// </summary>
        iMetaDataTable MetaDataTable { get; }

        /// <summary>
        /// Returns the value from the given meta data field
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        object this[iMetaDataField field] { get; }

        /// <summary>
        /// Creates a copy FieldValueCollection of this entity
        /// </summary>
        /// <returns></returns>
        FieldValueCollection GetFieldValueCollection();

        /// <summary>
        /// With dirtyFieldsOnly true, only changed fields are included, so a save writes only
        /// those.
        /// </summary>
        FieldValueCollection GetFieldValueCollection(bool dirtyFieldsOnly);

        /// <summary>
        /// Sets the given meta field to the given value
        /// 
        /// Setting the field to the same value again does not retrigger the field dirty mode an function callings are also skiped.
        /// </summary>
        /// <param name="field">MetaDataField to be set. </param>
        /// <param name="value">Value must be compatible with the field. No translation is done!</param>
        /// <returns></returns>
        bool SetValue(iMetaDataField field, object value);

        /// <summary>
        /// Loads values from a record into the entity.
        /// </summary>
        void SetValues(iWillowDataCollectionRecord record);

        /// <summary>
        /// Loads values keyed by metadata field into the entity.
        /// </summary>
        void SetValues(Dictionary<iMetaDataField, object> values);

        /// <summary>
        /// True for an entity that has not yet been saved.
        /// </summary>
        public bool IsNew { get; }

        /// <summary>
        /// True when any field changed since the last fetch or save.
        /// </summary>
        public bool IsDirty { get; }

        /// <summary>
        /// True when the entity maps to a row that exists.
        /// </summary>
        public bool IsExisting { get; }

        /// <summary>
        /// Resets the field dirty state of all fields in the collection.
        /// 
        /// Should be called after the entity was saved.
        /// </summary>
        void ResetDirty();
    }
}
