/*
 * An error from a data provider that can carry the SQL involved. Built from a ProviderResult, it
 * takes its message and inner exception from result.Ex and its SQL from the result. A null result
 * or a null Ex leaves the framework's default message and no inner exception.
 */
using System;

namespace QuaraNo.Orm
{
	public class ProviderException : Exception
	{

		public ProviderException()
			: base()
		{ }

		/// <summary>
		/// ex must not be null, since its Message is read.
		/// </summary>
		public ProviderException(Exception ex)
			: base(ex.Message, ex)
		{ }

		public ProviderException(string message)
			: base(message)
		{ }

		public ProviderException(ProviderResult result)
			: base((result != null) ? (result.Ex != null ? result.Ex.Message : null) : null, (result != null) ? result.Ex : null)
		{
			this.Sql = result?.Sql;
		}

		public virtual string Sql { get; set; }

	}

}
