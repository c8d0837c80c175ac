/*
 * Wraps a list of containers and answers queries over all their entities: lookup by name,
 * inheritance walks along each entity's BaseName, key choice, reference listing and flattening of
 * inherited members. Entities is rebuilt from Containers on each read, and name lookups go through
 * GetRootEntities, which clones every entity, so parent walks and FlattenEntity work on clones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using evvidor.Radarc.DSLs.Domain.MEF;
using EdmxLibrary.DataObjects;
using System.ComponentModel.Composition;

namespace evvidor.RadarcLite.EdmxMEF
{
    [Serializable()]
    public class EdmxRoot : IParticipantMEF
    {
        private List<Container> containers;
        /// <summary>
        /// Created lazily on first read, so a null passed to the constructor or setter shows up as
        /// an empty list.
        /// </summary>
        public List<Container> Containers { get { if (containers == null) containers = new List<Container>(); return containers; } set { containers = value; } }

        public EdmxRoot(List<Container> containers)
        {
            Containers = containers;
        }

        public List<EntityMEF> Entities
        {
            get
            {
                // Builds new EntityMEF wrappers on every read, so IsFederated and GetRootEntities
                // each pay for a full pass.
                return Containers.SelectMany(c => c.Entities.Select(e => new EntityMEF(e))).ToList();
            }
        }

        public string ElementName()
        {
            return "Root";
        }

        public string ElementType()
        {
            return "EdmxRoot";
        }

        public bool IsRoot()
        {
            return true;
        }

        public bool IsFederated
        {
            get
            {
                return Entities.Exists(e => e.Entity.IsFederationRoot);
            }
        }

        public List<Entity> GetRootEntities()
        {
            List<Entity> list = new List<Entity>();
            foreach (EntityMEF ev in this.Entities)
            {
                list.Add(ev.Entity.Clone() as Entity);
            }
            return list;
        }

        /// <summary>
        /// Returns the topmost ancestor, or the entity itself when it has no parent; for C based on
        /// B based on A, the recursive call on B already returns A, so the loop then stops.
        /// </summary>
        public Entity GetParentEntity(Entity child)
        {
            Entity entityParent = child;
            while (entityParent.EntityHasParent())
            {
                entityParent = GetParentEntity(GetEntityByName(entityParent.BaseName));
            }
            return entityParent;
        }
        public Entity GetFirstParentEntity(Entity child)
        {
            if (child.EntityHasParent())
                return GetEntityByName(child.BaseName);
            else
                return null;
        }
        /// <summary>
        /// Matches only direct children by comparing BaseName with the parent's Name, and does not
        /// clone them.
        /// </summary>
        public List<Entity> GetSubclasses(Entity parent)
        {
            List<Entity> result = new List<Entity>();
            foreach (Entity child in this.Entities.Select(e => e.Entity))
            {
                if (child.BaseName == parent.Name)
                {
                    result.Add(child);
                }
            }
            return result;
        }

        /// <summary>
        /// Searches freshly cloned entities and returns the first whose Name matches, or null when
        /// none does.
        /// </summary>
        public Entity GetEntityByName(string entityName)
        {
            Entity e = null;
            try
            {
                e = GetRootEntities().Find(x => x.Name == entityName);
            }
            catch (Exception exception)
            {
                throw exception;
            }
            return e;
        }

        /// <summary>
        /// Yields lazily, one reference per NavigationType name: the first met across entities in
        /// container order wins and later ones with that name are skipped.
        /// </summary>
        public IEnumerable<Reference> GetAllSingleReferences()
        {
            List<string> dependenciesList = new List<string>();
            foreach (Entity e in GetRootEntities())
            {
                foreach (Reference r in e.SingleReferences)
                {
                    if (dependenciesList.Contains(r.NavigationType.Name)) continue;
                    dependenciesList.Add(r.NavigationType.Name);
                    yield return r;
                }
            }
        }

        public IEnumerable<Reference> GetAllMultipleReferences()
        {
            List<string> dependenciesList = new List<string>();
            foreach (Entity e in GetRootEntities())
            {
                foreach (Reference r in e.MultipleReferences)
                {
                    if (dependenciesList.Contains(r.NavigationType.Name)) continue;
                    dependenciesList.Add(r.NavigationType.Name);
                    yield return r;
                }
            }
        }
        public IEnumerable<Reference> GetAllReferences()
        {
            // Union merges with Reference's own equality, so the per-name filtering holds within
            // single or multiple references but not between them.
            return this.GetAllSingleReferences().Union(this.GetAllMultipleReferences());
        }

        /// <summary>
        /// Takes the first reference in the destination entity that shares this navigation type
        /// name but has a different Name; null when none does.
        /// </summary>
        public Reference GetInverseReference(Reference reference)
        {
            Reference result = null;
            try
            {
                Entity destinationEntity = GetEntityByName(reference.DstDataType.EntityName);
                foreach (Reference entityReference in destinationEntity.GetAllReferences())
                    if (entityReference.NavigationType.Name == reference.NavigationType.Name && entityReference.Name != reference.Name)
                    {
                        result = entityReference; break;
                    }

            }
            catch (Exception exception)
            {
                throw exception;
            }
            return result;
        }

        public bool HasNavigationProperties(Entity e)
        {
            return e.SingleReferences.Count + e.MultipleReferences.Count > 0;
        }

        public bool HasDetails(Entity e)
        {
            return e.MultipleReferences.Count > 0;
        }

        /// <summary>
        /// A derived entity takes the key of its topmost ancestor from GetParentEntity; only a
        /// parentless entity uses its own first Int16, Int32 or Int64 key, and First throws when
        /// there is none.
        /// </summary>
        public Scalar GetEntityKey(Entity e)
        {
            Scalar result = null;
            if (e.EntityHasParent())
            {
                Entity entityParent = GetParentEntity(e);
                result = GetEntityKey(entityParent);                
            }
            if (result == null)
            {
                result = e.Keys.First(x => IsNumeric(x));
            }
            return result;
        }

        public Scalar GetEntityKeyByName(string entityName)
        {
            Entity e = GetEntityByName(entityName);
            Scalar result = null;
            if (e.EntityHasParent())
            {
                Entity entityParent = GetParentEntity(e);
                result = GetEntityKey(entityParent);                
            }
            if (result == null)
            {
                result = e.Keys.First(x => IsNumeric(x));
            }
            return result;
        }        
    
        /// <summary>
        /// Returns a clone holding its own keys, scalars and references first, then its flattened
        /// parent's; for C based on B based on A the order is C's, B's, A's. A parentless entity
        /// comes back uncloned.
        /// </summary>
        public Entity FlattenEntity(Entity e)
        {
            if (!e.EntityHasParent()) return e;
            var parent = GetFirstParentEntity(e);
            e = e.Clone() as Entity;
            parent = FlattenEntity(parent);            
            
            parent.Keys.ForEach(x=>e.Keys.Add(x));
            parent.Scalars.ForEach(x => e.Scalars.Add(x));
            parent.SingleReferences.ForEach(x => e.SingleReferences.Add(x));
            parent.MultipleReferences.ForEach(x => e.MultipleReferences.Add(x));
            return e; 
        }

        /// <summary>
        /// Matches on the type name alone, so Byte or Decimal count as non-numeric.
        /// </summary>
        public bool IsNumeric(Scalar scalar)
        {
            return new string[] { "Int16", "Int32", "Int64" }.Contains(scalar.ScalarType.Name);
        }
    }
}
