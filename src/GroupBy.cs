/*
 * Collects the ordered entries a query is grouped by, where each entry holds either a metadata
 * field or a sequence of clause objects. The Add overloads append entries without checking for
 * duplicates, Contains looks only at field entries, and Clone copies every entry into a new
 * instance.
 */
namespace QuaraNo.Orm;

using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Holds the fields and clauses a query is grouped by
/// </summary>
public class GroupBy
{
    protected List<Grouping> _groupby = new List<Grouping>();

    protected bool _UseStrongFieldNames = true;

    public GroupBy()
    {
    }

    public virtual void Add(iMetaDataField o) => this._groupby.Add(new Grouping { field = o });

    public virtual void Add(Entities.EntityField o) => this._groupby.Add(new Grouping { field = o.Field });

    public virtual void Add(IEnumerable<object> clauses) => this._groupby.Add(new Grouping { clauses = clauses });
    public virtual void Add(Grouping grouping) => this._groupby.Add(grouping);

    /// <summary>
    /// Returns a new list, so adding to or removing from it leaves this instance unchanged; the
    /// Grouping objects themselves are shared with it.
    /// </summary>
    public List<Grouping> ToList() => new List<Grouping>(this._groupby);

    public bool Contains(iMetaDataField field)
    {
        return this._groupby?.Where(g => g.field != null).Select(g => g.field).Contains(field) ?? false;
    }

    public bool UseStrongFieldNames => this._UseStrongFieldNames;

    public void Clear()
    {
        this._groupby.Clear();
    }

    public int Count => this._groupby.Count;

    public Grouping this[int index] => this._groupby[index];

    public GroupBy Clone()
    {
        var result = new GroupBy();
        foreach(var o in this._groupby)
        {
            // Fields are shared by reference, while clause sequences are copied into new lists so
            // the clone's clauses are independent; a sequence that IsEmpty reports as empty
            // becomes null in the copy.
            result.Add(new Grouping
            {
                field = o.field,
                clauses = !o.clauses.IsEmpty() ? new List<object>(o.clauses) : null
            });
        }

        return result;
    }

    public class Grouping
    {
        public iMetaDataField? field;
        public IEnumerable<object>? clauses;

        public Grouping Clone()
        {
            var result = new Grouping()
                            {
                                field = this.field,
                                clauses = !this.clauses.IsEmpty() ? new List<object>(this.clauses) : null
                            };
            return result;
        }
    }
}
