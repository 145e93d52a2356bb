namespace QuaraNo.Orm.Entities
{
    /// <summary>
    /// 
    /// Description: Contains the entity relation description for one one single direction of the relation
    /// 
    /// </summary>
    public interface EntityRelation
    {
        /// <summary>
        /// Name of the relation.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Key on this side of the relation.
        /// </summary>
        public iEntityField LocalKey { get;  }
        /// <summary>
        /// Key on the other side of the relation.
        /// </summary>
        public iEntityField ForeignKey { get;  }
        /// <summary>
        /// Kind of relation; null when it is not set.
        /// </summary>
        public EntityRelationType? RelationType { get;  }
    }

    /// <summary>
    /// Kind of link between the local and foreign keys.
    /// </summary>
    public enum EntityRelationType
    {
        Unspecified,

        /// <summary>
        /// No other table has more than one record always exact one
        /// </summary>
        OneToOne,

        /// <summary>
        /// The Local Key(this) can exists more than one time in the foreign table
        /// </summary>
        OneToMany,

        /// <summary>
        /// The local table key entry can only exists one time in the foreign table. The foreign table has also rows which does not contain the local table.
        /// </summary>
        ManyToOne,

        /// <summary>
        /// The Key of the local table can occur mutliple times in the foreign table
        /// </summary>
        ManyToMany,

        /// <summary>
        /// The Key relates to the key itself. Useful for path finding in connected clusters
        /// </summary>
        SelfReferencing,

        /// <summary>
        /// one entry in origin can have zero or one entries in the destination
        /// </summary>
        OneToZeroOrOne,

        /// <summary>
        /// one entry in origin can have zero or many entries in the destination
        /// </summary>
        OneToZeroOrMany
    }
}
