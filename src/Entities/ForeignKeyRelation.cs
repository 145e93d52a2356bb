/*
 * Describes a relation between a local and a foreign entity field, with an optional name and
 * relation type. The constructors differ only in which of these are given, and all values are
 * fixed after construction.
 */
namespace QuaraNo.Orm.Entities;

public class ForeignKeyRelation : EntityRelation
{   
    public ForeignKeyRelation(iEntityField Local, iEntityField Foreign)
    {
        LocalKey = Local;
        ForeignKey = Foreign;
        // Constructors without an explicit type store EntityRelationType.Unspecified, so every
        // constructor sets RelationType; Name stays null unless passed.
        RelationType = EntityRelationType.Unspecified;
    }

    public ForeignKeyRelation(string Name, iEntityField Local, iEntityField Foreign)
    {
        this.Name = Name;
        LocalKey = Local;
        ForeignKey = Foreign;
        RelationType = EntityRelationType.Unspecified;
    }


    public ForeignKeyRelation(iEntityField Local, EntityRelationType RelationType, iEntityField Foreign)
    {
        LocalKey = Local;
        ForeignKey = Foreign;
        this.RelationType = RelationType;
    }

    public ForeignKeyRelation(string Name, iEntityField Local, EntityRelationType RelationType, iEntityField Foreign)
    {
        this.Name = Name;
        LocalKey = Local;
        ForeignKey = Foreign;
        this.RelationType = RelationType;
    }

    public string? Name {get;private set;}
    public iEntityField LocalKey {get;private set;}
    public iEntityField ForeignKey {get;private set;}
    public EntityRelationType? RelationType {get;private set;}
    
    
}
