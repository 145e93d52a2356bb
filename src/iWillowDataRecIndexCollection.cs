/*
 * Data collection with a count and record access by index.
 */
using System;

namespace QuaraNo.Orm
{
    public interface iWillowDataRecIndexCollection : iWillowDataCollection
    {
        int Count { get; }
        FieldValueCollection GetRecord(int Index);
    }
}
