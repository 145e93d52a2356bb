using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace QuaraNo.Orm.Entities
{
    /// <summary>
    /// ORM provides its own Entity-Relation concept in runtime links entities based upon the database tables.
    /// </summary>
    public interface IEntityRelationalModel
    {
        /// <summary>
        /// Relations that start at this node.
        /// </summary>
        List<IEntityRelationalModelNode> Relations { get; set; }
        /// <summary>
        /// Deletes the entity through the relation model, using the given helper.
        /// </summary>
        public void Delete(EntityHelper entityHelper, iEntity entity);
    }

    /// <summary>
    /// One relation step between a source and a destination field.
    /// </summary>
    public interface IEntityRelationalModelNode : IEntityRelationalModel
    {
        /// <summary>
        /// Field the relation starts from.
        /// </summary>
        iEntityField Source { get; set; }

        /// <summary>
        /// Field the relation points to.
        /// </summary>
        iEntityField Destination { get; set; }

        /// <summary>
        /// Extra condition applied to the relation.
        /// </summary>
        ICondition Condition { get; set;  }

        /// <summary>
        /// Gets the entities on the other side of this relation.
        /// </summary>
        List<iEntity> GetEntities(EntityHelper entityHelper, Query query);
    }
}
