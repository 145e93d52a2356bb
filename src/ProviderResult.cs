namespace QuaraNo.Orm;

using System;
using QuaraNo.Common;

/// <summary>
/// Provides a little extended result to better support collection returning methods accross all database providers.
/// </summary>
public class ProviderResult : ResultBase, IDisposable
{
    /// <summary>
    /// Returns a collection of the result - useful in dynamics queries
    /// </summary>
    public iWillowDataCollection? Collection;

    /// <summary>
    /// Equality is overridden only to go with the bool operators below; it keeps the base
    /// behaviour.
    /// </summary>
    public override bool Equals(object? value) => base.Equals(value);

    public override int GetHashCode() => base.GetHashCode();

    /// <summary>
    /// Compares a ProviderResult with a specified value for equality
    /// </summary>
    /// <param name="result">The result to compare with the <paramref name="value"/> parameter.</param>
    /// <param name="value">The value to compare with the <paramref name="result"/> parameter.</param>
    /// <returns></returns>
    public static bool operator ==(ProviderResult result, bool value) => result.OK == value;
    
    /// <summary>
    /// Compares a ProviderResult with a specified value for inequality
    /// </summary>
    /// <param name="result">The result to compare with the <paramref name="value"/> parameter.</param>
    /// <param name="value">The value to compare with the <paramref name="result"/> parameter.</param>
    /// <returns></returns>
    public static bool operator !=(ProviderResult result, bool value) => !(result.OK == value);

    /// <summary>
    /// Some methods indentify the actual sql, if they do thats here
    /// </summary>
    public string Sql = string.Empty;

    public ProviderResult() { }

    public ProviderResult(bool result)
    {
        this.OK = result;
    }

    public override string ToString() => string.Format("Result={0}, Error={1}, Exception={2}", this.OK, this.Error, this.Ex != null ? this.Ex.GetType().ToString() : "");

    /// <summary>
    /// Disposing only drops the reference to the collection; the collection itself is not disposed.
    /// </summary>
    public void Dispose() => this.Collection = null;

    public int AffectedRows { get; set; }
}
