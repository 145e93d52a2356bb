/*
 * Exception types raised by the ORM. All but one derive from OrmException, so one catch can handle
 * them. Most add only a type to catch, while some build their message from a field, table or type
 * name.
 */
using System;


#pragma warning disable CS1591
namespace QuaraNo.Orm.Exceptions
{
	public class ArgumentNotAMetaDataField : OrmException
	{

	}
	
	public class CantConnectToDatabaseException : OrmException
	{
		public CantConnectToDatabaseException()
		{
		}
		public CantConnectToDatabaseException(string message):base(message)
		{
		}
		public CantConnectToDatabaseException(string message,System.Exception innerException):base(message,innerException)
		{
		}
	}
	
	public class DuplicateEntryException : OrmException
	{

	}

	public class EmptyFieldNameException : OrmException
	{

	}
	
	public class FieldMissingException : OrmException
	{

	}
	
	public class FieldNotInCollectionException : OrmException
	{
		public FieldNotInCollectionException()
		{
		}
		public FieldNotInCollectionException(string field):base(string.Format("Field '{0}' is not part of collection",field))
		{
		}
		/// <summary>
		/// The message uses the field's StrongName rather than its Name.
		/// </summary>
		public FieldNotInCollectionException(iMetaDataField field) : base(string.Format("Field '{0}' is not part of collection", field.StrongName))
		{
		}
	}
	
	public class FieldTypeNotIComparableException : OrmException
	{
		/// <summary>
		/// The message names both the field's StrongName and its FieldType.
		/// </summary>
		public FieldTypeNotIComparableException(iMetaDataField imdf):base(string.Format("Fieldvalue with metadata {0} and type {1} is not IComparable",imdf.StrongName,imdf.FieldType))
		{
		}
	}
	
	public class FieldTypesDontMatchException : OrmException
	{

	}
	
	public class InvalidFieldTypeException : OrmException
	{
		/// <summary>
		/// FieldName and FieldType are set only by the constructors that take them; otherwise they
		/// stay null.
		/// </summary>
		public string FieldName { get; private set; }
		public Type FieldType { get; private set; }
		public InvalidFieldTypeException()
		{
		}
		public InvalidFieldTypeException(Type fieldType) : base(string.Format("Invalid fieldtype {0}", fieldType))
		{
			this.FieldType = fieldType;
		}
		public InvalidFieldTypeException(string fieldName, Type fieldType) : base(string.Format("Invalid fieldtype {0} for datacolumn {1}", fieldType,fieldName))
		{
			this.FieldName = fieldName;
			this.FieldType = fieldType;
		}
	}

	public class MaxNrOfRowsExceeded : OrmException
	{

	}
	
	public class MissingTableException : OrmException
	{

	}
	
	public class MissingTableNameException : OrmException
	{

	}
	
	public class NoFieldsDefinedInCollectionException : OrmException
	{

	}

	/// <summary>
	/// This one derives from System.Exception directly, so a catch on OrmException does not catch
	/// it.
	/// </summary>
	public class OrmDataTypeNotImplementedException : System.Exception
	{
		public OrmDataTypeNotImplementedException()
		{

		}
		public OrmDataTypeNotImplementedException(string DataType):base(DataType+" is not implemented")
		{

		}
	}

	public class OrmFieldNameNotAllowedException : OrmException
	{
		public OrmFieldNameNotAllowedException()
		{

		}
		public OrmFieldNameNotAllowedException(string name):base("Fieldname "+name+" contains invalid characters")
		{
			
		}
		/// <summary>
		/// This message uses field.Name, not StrongName.
		/// </summary>
		public OrmFieldNameNotAllowedException(iMetaDataField field) : base("Fieldname " + field.Name + " contains invalid characters")
		{

		}
	}
	
	public class OrmNotAllowedToUpdateSchemaException : OrmException
	{

	}
	
	public class ProviderFunctionNotImplemented : OrmException
	{

	}
	
	public class ProviderNotFoundException : OrmException
	{

	}
	
	public class TableAlreadySetException : OrmException
	{

	}
	
	public class TableDoesNotExistsException : OrmException
	{
		public TableDoesNotExistsException()
		{
		}
		public TableDoesNotExistsException(string tablename) : base(string.Format("Table doesnt exist {0}",tablename))
		{
		}
	}
	
	public class UnknownConditionTypeException : OrmException
	{

	}

}
