/*
 * Exception for field names with invalid characters; its message comes from a bare name or from a
 * metadata field's Name.
 */
namespace QuaraNo.Orm
{
    public class OrmFieldNameNotAllowedException : OrmException
    {

          public OrmFieldNameNotAllowedException()
         {
         }

          public OrmFieldNameNotAllowedException(string name) : base($"Fieldname {name} contains invalid characters") {

         }

          /// <summary>
          /// Reads field.Name while building the message, so a null field throws before this
          /// exception exists.
          /// </summary>
          public OrmFieldNameNotAllowedException(iMetaDataField field) : base($"Fieldname {field.Name} contains invalid characters") {

         }
    }
}
