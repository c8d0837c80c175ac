// Replacement of the EDMX reader library's data objects, which can't be had here: only the
// members that the EDMX processor calls. EdmxHelper fills them from the file.
using System;
using System.Collections.Generic;

namespace EdmxLibrary.DataObjects
{
    /// <summary>
    /// One Schema of a file's conceptual model.
    /// </summary>
    [Serializable]
    public class Container
    {
        public List<Entity> Entities { get; set; } = new List<Entity>();

        public List<Structure> Structures { get; set; } = new List<Structure>();
    }

    /// <summary>
    /// A ComplexType.
    /// </summary>
    [Serializable]
    public class Structure
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// An EntityType: its key properties apart from the other ones, and its navigation properties
    /// split by the multiplicity of their destination end.
    /// </summary>
    [Serializable]
    public class Entity : ICloneable
    {
        public string Name { get; set; }

        /// <summary>
        /// The base type's name without its namespace; empty when there is none.
        /// </summary>
        public string BaseName { get; set; } = "";

        public List<Scalar> Keys { get; set; } = new List<Scalar>();

        public List<Scalar> Scalars { get; set; } = new List<Scalar>();

        public List<Reference> SingleReferences { get; set; } = new List<Reference>();

        public List<Reference> MultipleReferences { get; set; } = new List<Reference>();

        public bool IsFederated { get; set; }

        public bool IsFederationRoot { get; set; }

        public bool ShowItemsInHomeUI { get; set; }

        public bool EntityHasParent()
        {
            return !string.IsNullOrEmpty(BaseName);
        }

        public List<Reference> GetAllReferences()
        {
            List<Reference> references = new List<Reference>(SingleReferences);
            references.AddRange(MultipleReferences);
            return references;
        }

        /// <summary>
        /// The same values in new lists that hold the same items, so members can be added to the
        /// clone without changing this entity.
        /// </summary>
        public object Clone()
        {
            Entity clone = (Entity)MemberwiseClone();
            clone.Keys = new List<Scalar>(Keys);
            clone.Scalars = new List<Scalar>(Scalars);
            clone.SingleReferences = new List<Reference>(SingleReferences);
            clone.MultipleReferences = new List<Reference>(MultipleReferences);
            return clone;
        }
    }

    /// <summary>
    /// A Property of an entity.
    /// </summary>
    [Serializable]
    public class Scalar
    {
        public string Name { get; set; }

        public ScalarType ScalarType { get; set; }
    }

    [Serializable]
    public class ScalarType
    {
        /// <summary>
        /// The type without its namespace, e.g. "Int32".
        /// </summary>
        public string Name { get; set; }
    }

    /// <summary>
    /// A NavigationProperty, with the association ends it goes from and to.
    /// </summary>
    [Serializable]
    public class Reference
    {
        public string Name { get; set; }

        public NavigationType NavigationType { get; set; }

        public ReferenceEnd SrcDataType { get; set; }

        public ReferenceEnd DstDataType { get; set; }
    }

    [Serializable]
    public class NavigationType
    {
        /// <summary>
        /// The association's name.
        /// </summary>
        public string Name { get; set; }
    }

    /// <summary>
    /// An End of an association.
    /// </summary>
    [Serializable]
    public class ReferenceEnd
    {
        public string EntityName { get; set; }

        public Multiplicity Multiplicity { get; set; }
    }

    public enum Multiplicity
    {
        ONE,
        ZERO_OR_ONE,
        MANY
    }
}
